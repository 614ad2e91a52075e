// Stands in for the Azure Search SDK models: query parameters, results and index batches.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.Search.Models
{
    public enum SearchMode { Any, All }

    public enum QueryType { Simple, Full }

    public class SearchParameters
    {
        public SearchMode SearchMode { get; set; }
        public QueryType QueryType { get; set; }
        public IList<string> Select { get; set; }
        public bool IncludeTotalResultCount { get; set; }
        public string Filter { get; set; }
        public int? Top { get; set; }
        public int? Skip { get; set; }
        public IList<string> SearchFields { get; set; }
        public IList<string> OrderBy { get; set; }
    }

    public class SearchContinuationToken
    {
        internal SearchContinuationToken(string searchText, SearchParameters parameters, int skip)
        {
            SearchText = searchText;
            Parameters = parameters;
            Skip = skip;
        }

        internal string SearchText { get; }
        internal SearchParameters Parameters { get; }
        internal int Skip { get; }
    }

    public class SearchResult<T>
    {
        public T Document { get; set; }
        public double Score { get; set; }
    }

    public class FacetResult
    {
        public long? Count { get; set; }
        public object Value { get; set; }
    }

    public class DocumentSearchResult<T>
    {
        public IList<SearchResult<T>> Results { get; set; } = new List<SearchResult<T>>();
        public long? Count { get; set; }
        public SearchContinuationToken ContinuationToken { get; set; }
        public IDictionary<string, IList<FacetResult>> Facets { get; set; }
    }

    public class IndexingResult
    {
        public string Key { get; set; }
        public bool Succeeded { get; set; }
        public int StatusCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class DocumentIndexResult
    {
        public IList<IndexingResult> Results { get; set; } = new List<IndexingResult>();
    }

    public enum IndexActionType { Upload, Merge, MergeOrUpload, Delete }

    public class IndexAction
    {
        public IndexActionType ActionType { get; set; }
        public JObject Document { get; set; }
    }

    public class IndexBatch
    {
        public IList<IndexAction> Actions { get; } = new List<IndexAction>();

        public static IndexBatch Delete(string keyName, IEnumerable<string> keyValues)
        {
            var batch = new IndexBatch();
            foreach (var key in keyValues)
                batch.Actions.Add(new IndexAction { ActionType = IndexActionType.Delete, Document = new JObject { [keyName] = key } });
            return batch;
        }

        public static IndexBatch MergeOrUpload<T>(IEnumerable<T> documents)
        {
            var batch = new IndexBatch();
            foreach (var document in documents)
                batch.Actions.Add(new IndexAction { ActionType = IndexActionType.MergeOrUpload, Document = JObject.FromObject(document) });
            return batch;
        }
    }
}
