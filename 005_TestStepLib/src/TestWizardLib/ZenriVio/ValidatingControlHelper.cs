/*
 * Delegate type for events carrying ValidatingControlEventArgs from a sender object.
 */
namespace TestStepLib
{
    public delegate void ValidatingControlEventHandler(object sender, ValidatingControlEventArgs e);
}
