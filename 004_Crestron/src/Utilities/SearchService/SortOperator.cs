/*
 * Defines asc (0) and desc (1); the lowercase names match their ToString output.
 */
namespace Crestron.Utilities.SearchService
{
    public enum SortOperator
    {
        asc,
        desc
    }
}
