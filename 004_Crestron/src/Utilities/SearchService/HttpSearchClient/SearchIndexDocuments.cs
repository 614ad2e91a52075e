/*
 * Runs a search against an Azure Search index through its REST endpoint and gathers every page
 * into one list. Search turns SDK SearchParameters into a JSON request body, and GetPage posts it
 * with the api-key header and deserializes the reply. While a reply carries a next link, its
 * next-page parameters and link drive the following request. The total count comes from the last
 * page read.
 */
using Microsoft.Azure.Search.Models;
using Microsoft.Rest.Serialization;
using Newtonsoft.Json;
using Crestron.Utilities.SearchService.HttpSearchClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using searchModels = Crestron.Utilities.SearchService.HttpSearchClient.Models;

namespace Crestron.Utilities.SearchService.HttpSearchClient
{
    public class SearchIndexDocuments<T>
    {
        public string _url;
        public string _apiKey;

        private JsonSerializerSettings _jsonSerializerSettings;
        private static HttpClient _httpClient;

        public SearchIndexDocuments(string searchServiceName, string indexName, string apiKey, JsonSerializerSettings jsonSerializerSettings)
        {
            // Search REST API version https://docs.microsoft.com/en-us/rest/api/searchservice/search-documents#uri-parameters
            // 2019-05-06+ Also required to specify the sessionId

            _url = "https://" + searchServiceName + ".search.windows.net/indexes/" + indexName + "/docs/search?api-version=2020-06-30";
            _apiKey = apiKey;
            _jsonSerializerSettings = jsonSerializerSettings;

            // The field is static per closed generic type, so each constructor call replaces the
            // client shared by every SearchIndexDocuments<T> of that T.
            SearchIndexDocuments<T>._httpClient = new HttpClient();
        }

        public async Task<searchModels.SearchResults<T>> Search(string searchText, SearchParameters searchParameters, string sessionId)
        {
            // OrderBy entries are joined by spaces and Select and SearchFields by commas. A
            // missing Skip becomes 0, and the enums are lower-cased, so SearchMode.All becomes all
            // and QueryType.Full becomes full. A null Select makes String.Join throw.
            var searchRequest = new searchModels.SearchRequest
            {
                Filter = searchParameters.Filter,
                Orderby = searchParameters.OrderBy == null ? string.Empty : String.Join(" ", searchParameters.OrderBy),
                Select = String.Join(", ", searchParameters.Select),
                Top = searchParameters.Top,
                Skip = searchParameters.Skip ?? 0,
                SearchFields = searchParameters.SearchFields == null ? "" : String.Join(", ", searchParameters.SearchFields),
                SearchMode = searchParameters.SearchMode.ToString().ToLower(),
                QueryType = searchParameters.QueryType.ToString().ToLower(),
                SessionId = sessionId,
                Search = searchText,
                Count = searchParameters.IncludeTotalResultCount
            };

            var results = new List<T>();

            string url = _url;
            SearchResponse<T> response;

            // The first pass posts to the base URL with the mapped request. Later passes take both
            // the body and the URL from the previous reply, and the loop ends on the first reply
            // without a next link.
            do
            {
                response = await GetPage(searchRequest, url);

                if (response == null)          // unauthorized/incorrect request
                {
                    break;
                }

                results.AddRange(response.Results);
                searchRequest = response.NextPageParameters;
                url = response.NextLink;
            } while (!string.IsNullOrEmpty(response.NextLink));

            // Count is taken from the last page fetched and is 0 when the service sent none, for
            // example when IncludeTotalResultCount was false.
            return new searchModels.SearchResults<T> { Results = results, Count = response.Count ?? 0 };
        }

        private async Task<SearchResponse<T>> GetPage(searchModels.SearchRequest searchRequest, string url)
        {
            //fixed to resolve errors/delay related to Time wait assemblies expires 
            var uri = new Uri(url);
            var servicePoint = ServicePointManager.FindServicePoint(new Uri(uri.Scheme + "://" + uri.Host));
            // Sets the lease for this scheme and host to 60,000 ms, so connections to the search
            // host are closed and reopened after one minute.
            servicePoint.ConnectionLeaseTimeout = 60 * 1000;
           
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Headers.Add("api-key", _apiKey);

                var serializeObject = Newtonsoft.Json.JsonConvert.SerializeObject(searchRequest);
                request.Content = new StringContent(serializeObject, Encoding.UTF8, "application/json");
                
                using (HttpResponseMessage response = await _httpClient.SendAsync(request))
                {
                    // A non-success status throws HttpRequestException here, and the exception
                    // propagates out of Search.
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        using (HttpContent content = response.Content)
                        {
                            var results = await content.ReadAsStringAsync();

                            // Uses the caller's serializer settings, which SearchServiceHelper
                            // takes from the index client's deserialization settings, so T is read
                            // the same way as through the SDK.
                            return SafeJsonConvert.DeserializeObject<SearchResponse<T>>(results, _jsonSerializerSettings);
                            
                        }
                    }
                }
            }
            return null;
        }
    }
}
