using System.Threading.Tasks;
using Microsoft.Azure.Search;
using Microsoft.Azure.Search.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Crestron.Utilities.SearchService.HttpSearchClient;
using searchModels=Crestron.Utilities.SearchService.HttpSearchClient.Models;

namespace Crestron.Utilities.SearchService
{
    /// <summary>
    /// Helper class for search services.
    /// </summary>
    internal static class SearchServiceHelper
    {
        /// <summary>
        /// Iterates through a DocumentSearchResult object and adds its Results to the first DocumentSearchResult object.
        /// </summary>
        /// <typeparam name="T">Type of class that DocumentSearchResult T are of.</typeparam>
        /// <param name="first">The first DocumentSearchResult that will hold all document results from both DocumentSearchResults.</param>
        /// <param name="second">The second DocumentSearchResult that contains the Results to be given to the first DocumentSearchResult.</param>
        internal static void AddResults<T>(this Microsoft.Azure.Search.Models.DocumentSearchResult<T> first, Microsoft.Azure.Search.Models.DocumentSearchResult<T> second) where T : class
        {
            foreach (var result in second.Results) // Iterate through all current results
            {
                first.Results.Add(result); // Add the results to the result list that is going to be returned
            }
        }

        /// <summary>
        /// Continues a search operation for Azure Search.
        /// 
        /// A search operation returns a maximum of 1,000 results at a time. If the search results is greater than 
        /// 1,000 the search must be continued using the ContinuationToken.
        /// </summary>
        /// <typeparam name="T">Type of class that Documents are of.</typeparam>
        /// <param name="previousResults">The results of the search that have already been retrieved.</param>
        /// <param name="searchIndexClient">The Azure Search Index Client that is used to perform Azure Search operations.</param>
        /// <param name="continuationToken">The token that stores the details of the next set of information to retrieve.</param>
        /// <returns>Task ContinueSearch.</returns>
        internal static async Task ContinueSearch<T>(Microsoft.Azure.Search.Models.DocumentSearchResult<T> previousResults, Microsoft.Azure.Search.ISearchIndexClient searchIndexClient, SearchContinuationToken continuationToken) where T : class
        {
            // Each call fetches one more page and recurses once per page, so every page lands in
            // previousResults. Its own ContinuationToken is never updated; only the newest page's
            // token drives the next call.
            var results = await searchIndexClient.Documents.ContinueSearchAsync<T>(continuationToken); // Retrieve the next set of documents using search token.

            AddResults(previousResults, results); // Adds the next set of results to previous results.

            if (results.ContinuationToken != null) // Checks if there are more results to retrieve.
            {
                await ContinueSearch(previousResults, searchIndexClient, results.ContinuationToken); // Retrieves the next set of documents. Runs recursively until there are no more results.
            }
            else
            {
                return; // If there are no more results, return.
            }
        }


        /// <summary>
        /// Removes every document whose key field "Id" matches one of keyIds, in one batch. The key
        /// field name is fixed to "Id". Returns true once the retried call completes; any exception
        /// is rethrown with its original stack trace.
        /// </summary>
        internal static async Task<bool> DeleteIndexByIds(this List<string> keyIds, Microsoft.Azure.Search.ISearchIndexClient indexClient, ILog log)
        {
            try
            {
                    var batch = IndexBatch.Delete("Id", keyIds);
                    await RetrySearch.RetryDocumentOperationIfTemporaryServerDrop(() => indexClient.Documents.IndexAsync(batch), log);

                    return true;
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Deletes a document from the Azure Search Index using a HTTPWebRequest.
        /// 
        /// Azure SDK attempts to convert the Id to a proper type causing a long to be guid exception.
        /// Use of the HTTP request allows only a string to be passed in, thus not attempting conversion of the type, because we pass
        /// the type only.
        /// </summary>
        /// <param name="id">The id of the document in Azure Search to be deleted.</param>
        /// <returns>Task DeleteIndex.</returns>
        [Obsolete("This method no longer used")]
        internal static async Task<bool> DeleteIndex(this SearchServiceConfigBase searchServiceConfig, string id)
        {
            try
            {
                string postData = "{'value':[{'@search.action':'delete','Id':'" + id + "'}]}"; //Add the document to be deleted.
                
                byte[] data = Encoding.ASCII.GetBytes(postData); // Encode the data as ASCII to prepare for the HTTP request.

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(searchServiceConfig.SearchApiUrl); // Create the HTTP request object
                request.Method = "POST"; // POST method is required to delete a document.
                request.Headers["api-key"] = searchServiceConfig.SearchCredentials;
                request.ContentType = "application/json"; // Type of information being sent.
                request.ContentLength = data.Length; // The Length of the data being sent.

                using (var stream = request.GetRequestStream()) // Prepares the stream to be written to with the data that is being sent.
                {
                    stream.Write(data, 0, data.Length); // Writes the Data (Document) to be deleted to the stream.
                }

                // GetResponse throws WebException on an error status, which the catch below
                // rethrows.
                var responseEast = (HttpWebResponse)request.GetResponse(); // Sends the request to the server and returns the response.
                // This is the method's only await; the request and response above run
                // synchronously on the calling thread.
                await Task.Delay(1);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds a document to the Azure Search Index. 
        /// If the document already exists on the index, it will be overwritten.
        /// </summary>
        /// <param name="documents">List of documents to be added to the Azure Search Index</param>
        /// <param name="searchIndexClient">The Azure Search Index Client that is used to perform Azure Search operations.</param>
        /// <returns>Task AddOrUpdateIndex.</returns>
        internal static async Task AddOrUpdateIndex (this List<JObject> documents, Microsoft.Azure.Search.ISearchIndexClient searchIndexClient, ILog log)
        {
            // MergeOrUpload merges the given fields into an existing document with the same key,
            // or uploads a new one when none exists.
            var batch = IndexBatch.MergeOrUpload(documents);
            await RetrySearch.RetryDocumentOperationIfTemporaryServerDrop(() => searchIndexClient.Documents.IndexAsync(batch), log);
        }

        /// <summary>
        /// Returns only the total: no documents are asked for, and the IncludeTotalResultCount set
        /// in InternalSearchResult still fills TotalSearchCount. A null criteria is replaced with
        /// an empty one, which counts the whole index.
        /// </summary>
        internal static async Task<IndexSearchResult<T>> Count<T>(this IndexSearchCriteria searchCriteria, Microsoft.Azure.Search.ISearchIndexClient searchIndexClient, ILog log, string key = "Id") where T : class, new()
        {
            if (searchCriteria == null)
                searchCriteria = new IndexSearchCriteria();
            InternalIndexSearchCriteria criteria = new InternalIndexSearchCriteria(searchCriteria);

            // Paging in InternalSearchResult replaces this Top of 0 when PageNo and PageSize are
            // both positive.
            criteria.Top = 0;
            //return no documents since 0 set above; the caller's search fields are used as given
            IndexSearchResult<T> result = await InternalSearchResult<T>(criteria, searchIndexClient, log);
            return result;
        }

        /// <summary>
        /// Takes the search criteria, performs the search and returns the results.
        /// </summary>
        internal static async Task<IndexSearchResult<T>> SearchResult<T>(this IndexSearchCriteria searchCriteria, Microsoft.Azure.Search.ISearchIndexClient searchIndexClient, ILog log) where T: class, new ()
        {
            // Unlike Count, a null criteria is rejected here rather than replaced.
            if (searchCriteria == null) throw new Exception("param cannot be null in DeviceStatusViewIndexProvider method: QueryIndex");
            InternalIndexSearchCriteria criteria = new InternalIndexSearchCriteria(searchCriteria);
            IndexSearchResult<T> result = await InternalSearchResult<T>(criteria, searchIndexClient, log);           
            return result;
        }

        /// <summary>
        /// OData string literals escape a quote by doubling it, so O'Brien becomes O''Brien.
        /// Callers add the outer quotes. A null value stays null and formats as '' in the callers.
        /// </summary>
        private static string EscapeFilterValue(object value)
        {
            return value?.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Returns an unquoted UTC literal with seven fractional digits; for example, 14:30 at
        /// +02:00 becomes 12:30:00.0000000Z. A DateTime of Unspecified kind is taken as UTC.
        /// Strings are parsed with the invariant culture and read as UTC when they carry no offset.
        /// A null or unparsable value throws ArgumentException.
        /// </summary>
        private static string FormatDateFilterValue(object value)
        {
            DateTimeOffset date;
            if (value is DateTimeOffset)
                date = (DateTimeOffset)value;
            else if (value is DateTime)
                date = new DateTimeOffset(((DateTime)value).Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc) : (DateTime)value);
            else if (value == null || !DateTimeOffset.TryParse(value.ToString().Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date))
                throw new ArgumentException("Invalid date value in filter condition.");
            return date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Bools and numeric types go out unquoted; everything else is quoted and escaped.
        /// ToLowerInvariant turns an exponent form such as 1E+20 into 1e+20.
        /// </summary>
        private static string FormatNonStringFilterValue(object value)
        {
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal)
                return Convert.ToString(value, CultureInfo.InvariantCulture).ToLowerInvariant();
            return String.Format("'{0}'", EscapeFilterValue(value));
        }

        /// <summary>
        /// Folds a quoted list into the single literal that search.in expects: 'a','b' first
        /// becomes 'a,b', then loses its outer quotes, and is quoted again as 'a,b'. A plain a,b
        /// also comes out as 'a,b'. A null value throws NullReferenceException.
        /// </summary>
        private static string FormatInFilterValue(object value)
        {
            string list = value.ToString();
            if (list.Contains("','"))
            {
                list = list.Replace("','", ",");
            }
            if (list.Length >= 2 && list.StartsWith("'") && list.EndsWith("'"))
            {
                list = list.Substring(1, list.Length - 2);
            }
            return String.Format("'{0}'", EscapeFilterValue(list));
        }

        /// <summary>
        /// Builds SearchParameters from the criteria. A SessionId sends the query over REST;
        /// otherwise it goes through the SDK with retries. The defaults require all terms to match,
        /// use full Lucene syntax, return every field and ask for the total count.
        /// </summary>
        internal static async Task<IndexSearchResult<T>> InternalSearchResult<T>(InternalIndexSearchCriteria searchCriteria, Microsoft.Azure.Search.ISearchIndexClient searchIndexClient, ILog log) where T : class, new()
        {
            if (searchCriteria == null) throw new Exception("param cannot be null in DeviceStatusViewIndexProvider method: QueryIndex");
            string searchText = "";

            SearchParameters parameters = new SearchParameters
            {
                SearchMode = SearchMode.All,
                QueryType = QueryType.Full,
                Select = new List<String>() { "*" },
                IncludeTotalResultCount = true
            };


            //select
            if (searchCriteria.IndexSearchCriteria.SelectFields != null && searchCriteria.IndexSearchCriteria.SelectFields.Count > 0)
                parameters.Select = searchCriteria.IndexSearchCriteria.SelectFields;


            //search criteria
            if (!String.IsNullOrEmpty(searchCriteria.IndexSearchCriteria.SearchText))
            {
                searchText = searchCriteria.IndexSearchCriteria.SearchText;
                searchText = Regex.Escape(searchText); //Escape umlaut and symbols for regex to handle spaces

                //Escape &, or, quotes and less than symbols
                Regex rgx = new Regex("([&/<\"])");
                // Regex.Escape leaves & / < and " alone, so this pass escapes them afterwards.
                // Running it first would let Regex.Escape double the backslashes it adds. The /
                // must be escaped because it delimits the Lucene regex.
                searchText = rgx.Replace(searchText, "\\$1");

                searchText = "/.*" + searchText + ".*/";
            }

            //filters
            string filter = string.Empty;
            if (searchCriteria.IndexSearchCriteria.FieldConditions != null && searchCriteria.IndexSearchCriteria.FieldConditions.Count() > 0)
            {
                //Apply filter expression
                searchCriteria.IndexSearchCriteria.FieldConditions.ForEach(f =>
                {
                    string fieldName = f.FieldName;
                    Object value = f.FieldValue;
                    if (!String.IsNullOrEmpty(fieldName))
                    {
                        // Each condition with a FieldName is joined to the earlier ones with " and
                        // ". Conditions with an empty FieldName are skipped entirely.
                        filter = !String.IsNullOrEmpty(filter) ? filter + " and " : String.Empty;
                        switch (f.Condition)
                        {
                            case ConditionOperator.Equal:
                                if (value == null)
                                {
                                    filter = filter + " " + fieldName + " eq null";
                                }
                                else
                                {
                                    // Strings are quoted; bools and numbers go out unquoted, as
                                    // in Ne below.
                                    if (value is string)
                                    {
                                        filter += " " + fieldName + " eq " + String.Format("'{0}'", EscapeFilterValue(value));
                                    }
                                    else if (value is bool)
                                    {
                                        bool boolValue = (bool)Convert.ChangeType(value, typeof(bool));
                                        filter += " " + fieldName + " eq " + (boolValue ? "true" : "false");
                                    }
                                    else
                                        filter += " " + fieldName + " eq " + FormatNonStringFilterValue(value);

                                }
                                break;
                            case ConditionOperator.In:

                                // search.in takes the field, one quoted list and the delimiter.
                                // The ',' here must match how FormatInFilterValue joins the list.
                                filter += $" search.in({fieldName},{FormatInFilterValue(value)},',') ";
                                break;
                            case ConditionOperator.Ge:
                                // Ge and Le always quote the value; date fields use the Date
                                // operators, which write an unquoted literal.
                                filter = filter + " " + fieldName + " ge " + String.Format("'{0}'", EscapeFilterValue(value));
                                break;
                            case ConditionOperator.Le:
                                filter = filter + " " + fieldName + " le " + String.Format("'{0}'", EscapeFilterValue(value));
                                break;

                            case ConditionOperator.DateGE:
                                filter = filter + " " + fieldName + " ge " + FormatDateFilterValue(value);
                                break;
                            case ConditionOperator.DateLE:
                                filter = filter + " " + fieldName + " le " + FormatDateFilterValue(value);
                                break;
                            case ConditionOperator.DateGT:
                                filter = filter + " " + fieldName + " gt " + FormatDateFilterValue(value);
                                break;
                            case ConditionOperator.DateLT:
                                filter = filter + " " + fieldName + " lt " + FormatDateFilterValue(value);
                                break;
                            case ConditionOperator.Ne:
                                if (value == null)
                                {
                                    filter = filter + " " + fieldName + " ne null";
                                }
                                else if (!(value is string))
                                    filter = filter + " " + fieldName + " ne " + FormatNonStringFilterValue(value);
                                else
                                    filter = filter + " " + fieldName + " ne " + String.Format("'{0}'", EscapeFilterValue(value));
                                break;
                        }
                    }
                 });
            }
            if (!String.IsNullOrEmpty(filter))
                parameters.Filter = filter;

            //Take top results
            if (searchCriteria.Top.HasValue && searchCriteria.Top == 0)
                parameters.Top = 0;
            
            //Apply paging if applicable
            if (searchCriteria.IndexSearchCriteria.PageSize.HasValue && searchCriteria.IndexSearchCriteria.PageNo.HasValue && searchCriteria.IndexSearchCriteria.PageNo.Value > 0 && searchCriteria.IndexSearchCriteria.PageSize.Value > 0)
            {
                // Page numbers start at 1: PageNo 3 with PageSize 50 gives Skip 100 and Top 50.
                parameters.Top = searchCriteria.IndexSearchCriteria.PageSize.Value;
                parameters.Skip = (searchCriteria.IndexSearchCriteria.PageNo.Value - 1) * searchCriteria.IndexSearchCriteria.PageSize.Value;
            }

            //Set the search fields if applicable
            if (searchCriteria.IndexSearchCriteria.SearchFields != null && searchCriteria.IndexSearchCriteria.SearchFields.Count > 0)
            {
                parameters.SearchFields = searchCriteria.IndexSearchCriteria.SearchFields; // Azure Search only searches fields that are attributed as Searchable
                                                                                           // in the index. This allows us to specify only fields we are interested
                                                                                           // if not present it will search all Searchable fields (this can be specific properties to be performance securte).
            }

            //OrderBy
            if (searchCriteria.IndexSearchCriteria.SortCriteria != null && !String.IsNullOrEmpty(searchCriteria.IndexSearchCriteria.SortCriteria.FieldName))
            {
                // The direction's ToString() text is used as is, so it must be a word the service
                // accepts, such as asc or desc.
                parameters.OrderBy = new List<String>() { (searchCriteria.IndexSearchCriteria.SortCriteria.FieldName +
                    " " + searchCriteria.IndexSearchCriteria.SortCriteria.SortDirection.ToString())};
            }

            // A SessionId sends the query through SearchIndexDocuments, which puts it in the
            // request body. That path is not wrapped in RetrySearch and does not use log.
            if (!string.IsNullOrEmpty(searchCriteria.IndexSearchCriteria.SessionId))
            {
                return await GetHttpSearchResults<T>(searchIndexClient, searchText, parameters, searchCriteria);
            }
            return await GetSdkSearchResults<T>(searchIndexClient, searchText, parameters, log);
          

        }

        private static async Task<IndexSearchResult<T>> GetHttpSearchResults<T>(Microsoft.Azure.Search.ISearchIndexClient searchIndexClient, string searchText, SearchParameters parameters, InternalIndexSearchCriteria searchCriteria) where T : class, new()
        {
            // Reuses the SDK client's service name, index, API key and deserialization settings,
            // so both paths query the same index and read T the same way.
            var httpSearchClient = new SearchIndexDocuments<T>(searchIndexClient.SearchServiceName, searchIndexClient.IndexName, searchIndexClient.SearchCredentials.ApiKey, searchIndexClient.DeserializationSettings);
          var  httpSearchResult = await httpSearchClient.Search(searchText, parameters, searchCriteria.IndexSearchCriteria.SessionId);
            IndexSearchResult<T> resultView = new IndexSearchResult<T>
            {
                TotalSearchCount = httpSearchResult.Count,
                Results = httpSearchResult.Results.ToList()
            };
            return resultView;
        }

        private static async Task<IndexSearchResult<T>> GetSdkSearchResults<T>(Microsoft.Azure.Search.ISearchIndexClient searchIndexClient, string searchText, SearchParameters parameters, ILog log) where T : class, new()
        {
            // Only this first request goes through RetrySearch; ContinueSearch makes its follow-up
            // requests directly.
            DocumentSearchResult<T> result = await RetrySearch.RetryQueryIfTemporaryServerDrop(() => searchIndexClient.Documents.SearchAsync<T>(searchText, parameters), log);

            //Below snippet is used to countinue the search incase the result size gets more than 1000
            if (result.ContinuationToken != null)
            {
                await ContinueSearch(result, searchIndexClient, result.ContinuationToken);
            }

            // TotalSearchCount is 0 when the service returns no count.
            IndexSearchResult<T> resultView = new IndexSearchResult<T>
            {
                TotalSearchCount = result.Count.GetValueOrDefault(),
                Results = result.Results.Select(d => d.Document).ToList()
            };
            
            return resultView;
            
        }
    }
}
