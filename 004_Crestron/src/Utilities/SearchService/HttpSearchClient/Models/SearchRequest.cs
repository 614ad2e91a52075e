using Microsoft.Azure.Search.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Crestron.Utilities.SearchService.HttpSearchClient.Models
{
    public class SearchRequest
    {
        /// <summary>
        /// A value that specifies whether to fetch the total count of results. Default is false. Setting this value to true may have a performance impact. Note that the count returned is an approximation.
        /// </summary>
        [JsonProperty(PropertyName = "count")]
        public bool Count { get; set; }

        /// <summary>
        /// The list of facet expressions to apply to the search query.
        /// </summary>
        [JsonProperty(PropertyName = "facets")]
        public List<string> Facets { get; set; }

        /// <summary>
        /// The OData $filter expression to apply to the search query.
        /// </summary>
        [JsonProperty(PropertyName = "filter")]
        public string Filter { get; set; }

        /// <summary>
        /// The comma-separated list of field names to use for hit highlights.
        /// </summary>
        [JsonProperty(PropertyName = "highlight")]
        public string Highlight { get; set; }

        /// <summary>
        /// A string tag that is prepended to hit highlights. Must be set with highlightPostTag. Default is &lt;em&gt;.
        /// </summary>
        [JsonProperty(PropertyName = "highlightPreTag")]
        public string HighlightPreTag { get; set; }

        /// <summary>
        /// A string tag that is appended to hit highlights. Must be set with highlightPreTag. Default is &lt;/em&gt;.
        /// </summary>
        [JsonProperty(PropertyName = "highlightPostTag")]
        public string HighlightPostTag { get; set; }

        /// <summary>
        /// A number between 0 and 100 indicating the percentage of the index that must be covered by a search query in order for the query to be reported as a success.
        /// </summary>
        [JsonProperty(PropertyName = "minimumCoverage")]
        public double MinimumCoverage { get; set; }

        /// <summary>
        /// The comma-separated list of OData $orderby expressions by which to sort the results.
        /// </summary>
        [JsonProperty(PropertyName = "orderby")]
        public string Orderby { get; set; }

        /// <summary>
        /// A value that specifies the syntax of the search query. The default is 'simple'. Use 'full' if your query uses the Lucene query syntax.
        /// Possible values are 'simple', 'full'
        /// </summary>
        [JsonProperty(PropertyName = "queryType")]
        public string QueryType { get; set; }

        /// <summary>
        /// The list of parameter values to be used in scoring functions (for example, referencePointParameter) using the format name-values. For example, if the scoring profile defines a function with a parameter called 'mylocation' the parameter string would be "mylocation--122.2,44.8" (without the quotes).
        /// </summary>
        [JsonProperty(PropertyName = "scoringParameters")]
        public List<string> ScoringParameters { get; set; }

        /// <summary>
        /// The name of a scoring profile to evaluate match scores for matching documents in order to sort the results.
        /// </summary>
        [JsonProperty(PropertyName = "scoringProfile")]
        public string ScoringProfile { get; set; }

        /// <summary>
        /// A value that specifies whether we want to calculate scoring statistics (such as document frequency) globally for more consistent scoring, or locally, for lower latency. The default is 'local'. Use 'global' to aggregate scoring statistics globally before scoring. Using global scoring statistics can increase latency of search queries.
        /// Possible values are 'local', 'global'
        /// </summary>
        [JsonProperty(PropertyName = "scoringStatistics")]
        public string ScoringStatistics { get; set; }

        /// <summary>
        /// A full-text search query expression; Use "*" or omit this parameter to match all documents.
        /// </summary>
        [JsonProperty(PropertyName = "search")]
        public string Search { get; set; }

        /// <summary>
        /// The comma-separated list of field names to which to scope the full-text search. When using fielded search (fieldName:searchExpression) in a full Lucene query, the field names of each fielded search expression take precedence over any field names listed in this parameter.
        /// </summary>
        [JsonProperty(PropertyName = "searchFields")]
        public string SearchFields { get; set; }

        /// <summary>
        /// A value that specifies whether any or all of the search terms must be matched in order to count the document as a match.
        /// Possible values are 'any', 'all'
        /// </summary>
        [JsonProperty(PropertyName = "searchMode")]
        public string SearchMode { get; set; }

        /// <summary>
        /// The comma-separated list of fields to retrieve. If unspecified, all fields marked as retrievable in the schema are included.
        /// </summary>
        [JsonProperty(PropertyName = "select")]
        public string Select { get; set; }

        /// <summary>
        /// A value to be used to create a sticky session, which can help getting more consistent results. As long as the same sessionId is used, a best-effort attempt will be made to target the same replica set. Be wary that reusing the same sessionID values repeatedly can interfere with the load balancing of the requests across replicas and adversely affect the performance of the search service. The value used as sessionId cannot start with a '_' character.
        /// </summary>
        [JsonProperty(PropertyName = "sessionId")]
        public string SessionId { get; set; }

        /// <summary>
        /// The number of search results to skip.
        /// </summary>
        [JsonProperty(PropertyName = "skip")]
        public int? Skip { get; set; }

        /// <summary>
        /// The number of search results to retrieve.
        /// </summary>
        [JsonProperty(PropertyName = "top")]
        public int? Top { get; set; }
    }
}
