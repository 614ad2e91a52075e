/*
 * Defines the filter operators Equal, NotEqual and In, numbered 0 to 2.
 */
namespace Crestron.Utilities.DictionaryComponents.Filter
{
    public enum Operator
    {
        Equal,
        NotEqual,
        In
    }
}
