/*
 * Repeats the six Component MinAlertLevel values with the same numbering, 0 to 5.
 */
namespace Crestron.Utilities.SearchService
{
    public enum MinAlertLevel
    {
        None,
        Notice,
        Warning,
        Error,
        Critical,
        Inherit
    }
}
