/*
 * Holds a list of typed results and an optional long total count.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.SearchService
{
    public interface IIndexSearchResult<T> where T : class
    {
        List<T> Results { get; set; }
        long? TotalSearchCount { get; set; }
    }
}
