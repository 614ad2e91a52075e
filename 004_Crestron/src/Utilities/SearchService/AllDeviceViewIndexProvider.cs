/*
 * Queries, counts and deletes device documents in an Azure Search index via SearchServiceHelper,
 * with the client and Log supplied by SourceSearchIndexProviderBase. QueryIndex reads hits as
 * AllDeviceModel and fills an AllDeviceView with the total and device list, handing back an empty
 * view when the helper returns null. Delete and query failures are logged and rethrown.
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
    public class AllDeviceViewIndexProvider : SourceSearchIndexProviderBase, ISerachIndexDataProvider<AllDeviceView>
    {
        public AllDeviceViewIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig) : base(log, searchServiceConfig)
        {

        }

        public Task AddOrUpdate(List<JObject> documents)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes by key through the helper; the helper's boolean is returned unchanged.
        /// </summary>
        public async Task<bool> DeleteIndex(List<string> ids)
        {
            try
            {
                bool result = await SearchServiceHelper.DeleteIndexByIds(ids, SearchIndexClient, this.Log);


                return result;
            }
            catch (Exception e)
            {

                this.Log.WriteException(e);
                throw;
            }
        }
        /// <summary>
        /// Rejects a null criteria object before any call to the search service.
        /// </summary>
        public async Task<AllDeviceView> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception($"param cannot be null in AllDeviceViewProvider method: QueryIndex");
                var result = await SearchServiceHelper.SearchResult<AllDeviceModel>(searchCriteria, SearchIndexClient, this.Log);

                // The view exists before the null check, so callers get an empty AllDeviceView
                // rather than null when there is no result.
                AllDeviceView resultView = new AllDeviceView();
                if (result != null)
                {
                    resultView.TotalSearchCount = result.TotalSearchCount;
                    resultView.Devices = result.Results;
                }
                return resultView;
            }
            catch (Exception e)
            {
                Log.WriteException(e);
                throw;
            }
        }

        /// <summary>
        /// Unlike QueryIndex, this method has no catch, so errors are not logged here.
        /// </summary>
        public async Task<long> Count(IndexSearchCriteria searchCriteria)
        {
            if (searchCriteria == null) throw new Exception($"param cannot be null in GroupsIndexProvider method: QueryIndex");

            // Adds the key field to the caller's selection list; the criteria object is modified
            // in place.
            searchCriteria.SelectFields.Add(IndexKey);
            var result = await SearchServiceHelper.Count<AllDeviceModel>(searchCriteria, this.SearchIndexClient, this.Log, IndexKey);
            return result.TotalSearchCount.Value;
        }

        /// <summary>
        /// Document key field name used when counting.
        /// </summary>
        public override string IndexKey => "Id";
    }
}
