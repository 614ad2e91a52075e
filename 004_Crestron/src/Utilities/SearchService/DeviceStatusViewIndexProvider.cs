/*
 * Reads, writes, counts and deletes device status documents in an Azure Search index through
 * SearchServiceHelper, using the client and Log held by SourceSearchIndexProviderBase. AddOrUpdate
 * accepts raw JObject documents and hands them to the helper, QueryIndex maps DeviceStatusModel
 * hits into a DeviceStatusView that is empty when the helper returns null, and Count selects only
 * the key field to get a total.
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
    public class DeviceStatusViewIndexProvider : SourceSearchIndexProviderBase, ISerachIndexDataProvider<DeviceStatusView>
    {

        public DeviceStatusViewIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig) : base(log, searchServiceConfig)
        {

        }

        /// <summary>
        /// Sends the raw documents to the helper for upload; exceptions here are not caught or
        /// logged.
        /// </summary>
        public async Task AddOrUpdate(List<JObject> documents)
        {
            // A null or empty list is rejected with ArgumentNullException before any service call,
            // so an empty batch never reaches the helper.
            if (documents == null || documents.Count == 0) throw new ArgumentNullException("Documents parameter for add/Update cannot be null or 0 count");
            await SearchServiceHelper.AddOrUpdateIndex(documents,SearchIndexClient,this.Log);
        }
        /// <summary>
        /// Removes documents by key and returns the helper's result; failures are logged and
        /// rethrown.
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
        /// <summary>
        /// Throws for null criteria, then searches with hits read as DeviceStatusModel.
        /// </summary>
        public async Task<DeviceStatusView> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception($"param cannot be null in DeviceStatusViewIndexProvider method: QueryIndex");
                var result = await SearchServiceHelper.SearchResult<DeviceStatusModel>(searchCriteria, SearchIndexClient, this.Log);

                // Built first so a null helper result still returns a non-null, empty view.
                DeviceStatusView resultView = new DeviceStatusView();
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
        /// No catch block here, so errors reach the caller unlogged.
        /// </summary>
        public async Task<long> Count(IndexSearchCriteria searchCriteria)
        {
            if (searchCriteria == null) throw new Exception($"param cannot be null in GroupsIndexProvider method: QueryIndex");

            // Appends the key to the caller's SelectFields list, changing the criteria object
            // passed in.
            searchCriteria.SelectFields.Add(IndexKey);
            var result = await SearchServiceHelper.Count<DeviceStatusModel>(searchCriteria, this.SearchIndexClient, this.Log, IndexKey);
            return result.TotalSearchCount.Value;
        }

        /// <summary>
        /// Key field name used by Count.
        /// </summary>
        public override string IndexKey => "Id";
    }
}
