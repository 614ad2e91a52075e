/*
 * A generic page of results plus an optional total count.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.SearchService
{
    public class IndexSearchResult<T> : IIndexSearchResult<T>
    where T : class
    {
        public List<T> Results { get; set; }

        public long? TotalSearchCount { get; set; }
    }
}
