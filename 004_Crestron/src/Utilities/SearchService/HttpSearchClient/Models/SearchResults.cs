/*
 * All hits gathered across pages, together with the total count the service reported.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.SearchService.HttpSearchClient.Models
{
    public class SearchResults<T>
    {
        public long Count { get; set; }
        public IList<T> Results { get; set; }
    }
}
