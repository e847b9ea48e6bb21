/*
 * Declares a two-member enum, Alpha and Numeric, with no logic of its own.
 */
namespace TestStepLib
{
    public enum ComboType
    {
        Alpha,
        Numeric
    }
}
