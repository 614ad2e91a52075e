/*
 * Shape of one page of a search REST reply: the @odata and @search keys map to count, coverage,
 * facets, the next-page request and the next link, and value holds the hits.
 */
using Microsoft.Azure.Search.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Crestron.Utilities.SearchService.HttpSearchClient.Models
{
    public class SearchResponse<T>
    {
        /// <summary>
        /// The private setter is still filled from JSON because the property carries JsonProperty.
        /// </summary>
        [JsonProperty(PropertyName = "@odata.count")]
        public long? Count { get; private set; }

        [JsonProperty(PropertyName = "@search.coverage")]
        public double? Coverage { get; set; }

        [JsonProperty(PropertyName = "@search.facets")]
        public IDictionary<string, IList<FacetResult>> Facets { get; set; }

        /// <summary>
        /// Internal, but the JsonProperty attribute lets Json.NET fill it; SearchIndexDocuments
        /// posts it as the body of the next page request.
        /// </summary>
        [JsonProperty(PropertyName = "@search.nextPageParameters")]
        internal SearchRequest NextPageParameters { get; set; }

        [JsonProperty(PropertyName = "@odata.nextLink")]
        public string NextLink { get; set; }

        [JsonProperty(PropertyName = "value")]
        public IList<T> Results { get; set; }
    }
}
