/*
 * Switches the active connection to the one identified by a tag.
 */
namespace ZenriVio.Framework
{
    public interface IConnection
    {
        void ChangeConnection(string connectionTag);
    }
}
