/*
 * Reads and deletes activity log documents in an Azure Search index via SearchServiceHelper,
 * relying on the client and Log that SourceSearchIndexProviderBase creates from the configuration.
 * QueryIndex turns the typed IndexedActivityLogInfo page and its total into an
 * IndexedActivityLogData, Count requests a total with only the key selected, and DeleteIndex drops
 * documents by key.
 */
using Crestron.Utilities.SearchService;
using Microsoft.Azure.Search;
using Microsoft.Rest.Azure;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.SearchService
{
    public class ActivityLogIndexProvider : SourceSearchIndexProviderBase, ISerachIndexDataProvider<IndexedActivityLogData>
    {
        
        public ActivityLogIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig):base(log,searchServiceConfig)
        {

        }

        public Task AddOrUpdate(List<JObject> documents)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Deletes by document key; any exception is logged and rethrown unchanged.
        /// </summary>
        public async Task<bool> DeleteIndex(List<string> ids)
        {
            try
            {
                bool result = await SearchServiceHelper.DeleteIndexByIds(ids,SearchIndexClient, this.Log);


                return result;
            }
            catch (Exception e)
            {

                this.Log.WriteException(e);
                throw;
            }
        }

        public async Task<IndexedActivityLogData> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception($"param cannot be null in AccountIndexProvider method: QueryIndex");

                var result = await SearchServiceHelper.SearchResult<IndexedActivityLogInfo>(searchCriteria,SearchIndexClient, this.Log);

               

                // The helper's total hit count is cast to int for the view constructor, alongside
                // the page of results.
                var resultView = new IndexedActivityLogData((int)result.TotalSearchCount, result.Results);

                return resultView;
            }
            catch (Exception e)
            {
                Log.WriteException(e);
                throw;
            }
        }


        /// <summary>
        /// Not wrapped in try/catch, so exceptions from the helper propagate unlogged.
        /// </summary>
        public async Task<long> Count(IndexSearchCriteria searchCriteria)
        {
            if (searchCriteria == null) throw new Exception($"param cannot be null in GroupsIndexProvider method: QueryIndex");

            // Adding IndexKey edits the caller's criteria; reusing the same object adds the key
            // again on each call.
            searchCriteria.SelectFields.Add(IndexKey);
            var result = await SearchServiceHelper.Count<IndexedActivityLogInfo>(searchCriteria, this.SearchIndexClient, this.Log, IndexKey);
            return result.TotalSearchCount.Value;
        }
        /// <summary>
        /// Document key field name used when counting.
        /// </summary>
        public override string IndexKey => "Id";
    }
}
