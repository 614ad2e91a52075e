// Stands in for the Azure Search SDK client: each (service, index) pair is an index held in this
// process. Queries support the full-syntax regular expression (/.../), an OData filter with
// eq, ne, gt, ge, lt, le, and, or, not and search.in, orderby, top, skip, select and the count.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Search.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.Search
{
    public class SearchCredentials
    {
        public SearchCredentials(string apiKey) { ApiKey = apiKey; }
        public string ApiKey { get; }
    }

    public interface IDocumentsOperations
    {
        Task<DocumentSearchResult<T>> SearchAsync<T>(string searchText, SearchParameters searchParameters = null) where T : class;
        Task<DocumentSearchResult<T>> ContinueSearchAsync<T>(SearchContinuationToken continuationToken) where T : class;
        Task<DocumentIndexResult> IndexAsync(IndexBatch batch);
    }

    public interface ISearchIndexClient
    {
        string SearchServiceName { get; }
        string IndexName { get; }
        SearchCredentials SearchCredentials { get; }
        JsonSerializerSettings DeserializationSettings { get; }
        bool UseHttpGetForQueries { get; set; }
        IDocumentsOperations Documents { get; }
    }

    public class SearchIndexClient : ISearchIndexClient
    {
        private static readonly Dictionary<string, InMemoryIndex> indexes = new Dictionary<string, InMemoryIndex>(StringComparer.OrdinalIgnoreCase);

        public SearchIndexClient(string searchServiceName, string indexName, SearchCredentials credentials)
        {
            SearchServiceName = searchServiceName;
            IndexName = indexName;
            SearchCredentials = credentials;
            lock (indexes)
            {
                var key = searchServiceName + "/" + indexName;
                if (!indexes.TryGetValue(key, out var index)) indexes[key] = index = new InMemoryIndex();
                Documents = index;
            }
        }

        public string SearchServiceName { get; }
        public string IndexName { get; }
        public SearchCredentials SearchCredentials { get; }
        public JsonSerializerSettings DeserializationSettings { get; } = new JsonSerializerSettings();
        public bool UseHttpGetForQueries { get; set; }
        public IDocumentsOperations Documents { get; }
    }

    internal sealed class InMemoryIndex : IDocumentsOperations
    {
        /// <summary>Largest page one query returns; the rest is reached with the continuation token.</summary>
        private const int PageSize = 1000;
        private readonly Dictionary<string, JObject> documents = new Dictionary<string, JObject>(StringComparer.Ordinal);

        private static string KeyOf(JObject document) => (string)(document["Id"] ?? document["id"]);

        public Task<DocumentIndexResult> IndexAsync(IndexBatch batch)
        {
            var result = new DocumentIndexResult();
            lock (documents)
            {
                foreach (var action in batch.Actions)
                {
                    var key = KeyOf(action.Document);
                    if (key == null)
                    {
                        result.Results.Add(new IndexingResult { Succeeded = false, StatusCode = 400, ErrorMessage = "Document has no key." });
                        continue;
                    }
                    if (action.ActionType == IndexActionType.Delete)
                        documents.Remove(key);
                    else if (documents.TryGetValue(key, out var existing) && action.ActionType != IndexActionType.Upload)
                        existing.Merge(action.Document, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    else
                        documents[key] = (JObject)action.Document.DeepClone();
                    result.Results.Add(new IndexingResult { Key = key, Succeeded = true, StatusCode = 200 });
                }
            }
            return Task.FromResult(result);
        }

        public Task<DocumentSearchResult<T>> SearchAsync<T>(string searchText, SearchParameters searchParameters = null) where T : class
            => Task.FromResult(Search<T>(searchText, searchParameters ?? new SearchParameters(), searchParameters?.Skip ?? 0));

        public Task<DocumentSearchResult<T>> ContinueSearchAsync<T>(SearchContinuationToken continuationToken) where T : class
            => Task.FromResult(Search<T>(continuationToken.SearchText, continuationToken.Parameters, continuationToken.Skip));

        private DocumentSearchResult<T> Search<T>(string searchText, SearchParameters parameters, int skip) where T : class
        {
            List<JObject> matches;
            lock (documents) matches = documents.Values.Select(d => (JObject)d.DeepClone()).ToList();

            var text = TextMatcher(searchText);
            if (text != null)
                matches = matches.Where(d => Fields(d, parameters.SearchFields).Any(v => text.IsMatch(v))).ToList();
            if (!string.IsNullOrWhiteSpace(parameters.Filter))
            {
                var filter = new FilterParser(parameters.Filter).Parse();
                matches = matches.Where(filter).ToList();
            }
            matches = Order(matches, parameters.OrderBy);

            int wanted = parameters.Top ?? int.MaxValue;
            int taken = skip - (parameters.Skip ?? 0);
            var page = matches.Skip(skip).Take(Math.Min(PageSize, Math.Max(0, wanted - taken))).ToList();
            var result = new DocumentSearchResult<T>
            {
                Count = parameters.IncludeTotalResultCount ? matches.Count : null,
                Results = page.Select(d => new SearchResult<T> { Document = Project(d, parameters.Select).ToObject<T>(), Score = 1 }).ToList()
            };
            if (page.Count == PageSize && skip + page.Count < matches.Count && taken + page.Count < wanted)
                result.ContinuationToken = new SearchContinuationToken(searchText, parameters, skip + page.Count);
            return result;
        }

        /// <summary>"/regex/" is matched case-insensitively over whole field values; "", "*" match everything.</summary>
        private static Regex TextMatcher(string searchText)
        {
            if (string.IsNullOrWhiteSpace(searchText) || searchText.Trim() == "*") return null;
            var text = searchText.Trim();
            if (text.Length > 1 && text.StartsWith("/") && text.EndsWith("/"))
                return new Regex("^(?:" + text.Substring(1, text.Length - 2) + ")$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return new Regex(".*" + Regex.Escape(text) + ".*", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private static IEnumerable<string> Fields(JObject document, IList<string> fields)
        {
            var tokens = fields == null || fields.Count == 0
                ? document.Descendants().OfType<JValue>()
                : fields.SelectMany(f => FilterParser.Value(document, f) is JToken t ? (t is JContainer c ? c.Descendants() : new[] { t }) : Enumerable.Empty<JToken>()).OfType<JValue>();
            return tokens.Where(v => v.Type == JTokenType.String).Select(v => (string)v);
        }

        private static List<JObject> Order(List<JObject> documents, IList<string> orderBy)
        {
            if (orderBy == null || orderBy.Count == 0) return documents;
            IOrderedEnumerable<JObject> ordered = null;
            foreach (var clause in orderBy)
            {
                var parts = clause.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var field = parts[0];
                bool descending = parts.Length > 1 && parts[1].StartsWith("desc", StringComparison.OrdinalIgnoreCase);
                Func<JObject, JToken> key = d => FilterParser.Value(d, field);
                var comparer = Comparer<JToken>.Create(FilterParser.Compare);
                ordered = ordered == null
                    ? (descending ? documents.OrderByDescending(key, comparer) : documents.OrderBy(key, comparer))
                    : (descending ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer));
            }
            return ordered.ToList();
        }

        private static JObject Project(JObject document, IList<string> select)
        {
            if (select == null || select.Count == 0 || select.Contains("*")) return document;
            var projected = new JObject();
            foreach (var field in select)
                if (document[field] != null) projected[field] = document[field];
            return projected;
        }
    }

    /// <summary>Reads an OData $filter into a predicate over documents.</summary>
    internal sealed class FilterParser
    {
        private readonly List<string> tokens;
        private int position;

        public FilterParser(string filter)
        {
            tokens = Regex.Matches(filter, @"'(?:[^']|'')*'|[(),]|[^\s(),]+").Cast<Match>().Select(m => m.Value).ToList();
        }

        public Func<JObject, bool> Parse()
        {
            var predicate = Or();
            if (position != tokens.Count) throw new FormatException("Unexpected '" + tokens[position] + "' in filter.");
            return predicate;
        }

        private string Peek => position < tokens.Count ? tokens[position] : null;

        private string Next()
        {
            if (position >= tokens.Count) throw new FormatException("Filter ends too early.");
            return tokens[position++];
        }

        private void Expect(string token)
        {
            if (Next() != token) throw new FormatException("Expected '" + token + "' in filter.");
        }

        private Func<JObject, bool> Or()
        {
            var left = And();
            while (string.Equals(Peek, "or", StringComparison.OrdinalIgnoreCase))
            {
                Next();
                var l = left; var r = And();
                left = d => l(d) || r(d);
            }
            return left;
        }

        private Func<JObject, bool> And()
        {
            var left = Unary();
            while (string.Equals(Peek, "and", StringComparison.OrdinalIgnoreCase))
            {
                Next();
                var l = left; var r = Unary();
                left = d => l(d) && r(d);
            }
            return left;
        }

        private Func<JObject, bool> Unary()
        {
            if (string.Equals(Peek, "not", StringComparison.OrdinalIgnoreCase))
            {
                Next();
                var inner = Unary();
                return d => !inner(d);
            }
            if (Peek == "(")
            {
                Next();
                var inner = Or();
                Expect(")");
                return inner;
            }
            if (string.Equals(Peek, "search.in", StringComparison.OrdinalIgnoreCase))
            {
                Next();
                Expect("(");
                var field = Next();
                Expect(",");
                var list = Literal(Next());
                var separators = ", ";
                if (Peek == ",")
                {
                    Next();
                    separators = (string)Literal(Next());
                }
                Expect(")");
                var values = new HashSet<string>(((string)list).Split(separators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()));
                return d => Value(d, field) is JValue v && v.Type != JTokenType.Null && values.Contains(v.ToString());
            }
            var name = Next();
            var op = Next().ToLowerInvariant();
            var literal = Literal(Next());
            Func<int, bool> test;
            switch (op)
            {
                case "eq": test = c => c == 0; break;
                case "ne": test = c => c != 0; break;
                case "gt": test = c => c > 0; break;
                case "ge": test = c => c >= 0; break;
                case "lt": test = c => c < 0; break;
                case "le": test = c => c <= 0; break;
                default: throw new FormatException("Unknown operator '" + op + "' in filter.");
            }
            return d =>
            {
                var value = Value(d, name) ?? JValue.CreateNull();
                bool isNull = value.Type == JTokenType.Null, wantsNull = literal.Type == JTokenType.Null;
                if (isNull || wantsNull)
                    return op == "eq" ? isNull && wantsNull : op == "ne" ? isNull != wantsNull : false;
                return test(Compare(value, literal));
            };
        }

        private static JToken Literal(string token)
        {
            if (token.StartsWith("'")) return new JValue(token.Substring(1, token.Length - 2).Replace("''", "'"));
            if (token == "null") return JValue.CreateNull();
            if (token == "true" || token == "false") return new JValue(token == "true");
            if (double.TryParse(token, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number)) return new JValue(number);
            if (DateTimeOffset.TryParse(token, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var date)) return new JValue(date);
            throw new FormatException("Cannot read '" + token + "' in filter.");
        }

        /// <summary>Field paths use '/' between levels.</summary>
        public static JToken Value(JObject document, string path)
        {
            JToken current = document;
            foreach (var part in path.Split('/'))
            {
                current = (current as JObject)?.Properties().FirstOrDefault(p => string.Equals(p.Name, part, StringComparison.OrdinalIgnoreCase))?.Value;
                if (current == null) return null;
            }
            return current;
        }

        /// <summary>Numbers by value, dates as instants, everything else by its text (ordinal).</summary>
        public static int Compare(JToken x, JToken y)
        {
            if (x == null || x.Type == JTokenType.Null) return y == null || y.Type == JTokenType.Null ? 0 : -1;
            if (y == null || y.Type == JTokenType.Null) return 1;
            if (IsNumber(x) && IsNumber(y)) return ((double)x).CompareTo((double)y);
            if (AsDate(x) is DateTimeOffset dx && AsDate(y) is DateTimeOffset dy) return dx.CompareTo(dy);
            if (x.Type == JTokenType.Boolean && y.Type == JTokenType.Boolean) return ((bool)x).CompareTo((bool)y);
            return string.CompareOrdinal(Text(x), Text(y));
        }

        private static bool IsNumber(JToken t) => t.Type == JTokenType.Integer || t.Type == JTokenType.Float;

        private static DateTimeOffset? AsDate(JToken t)
        {
            if (t.Type == JTokenType.Date) return t.ToObject<DateTimeOffset>();
            return null;
        }

        private static string Text(JToken t) => t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None).Trim('"');
    }
}
