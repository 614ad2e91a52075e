/*
 * Queries, counts and deletes device info documents in an Azure Search index through
 * SearchServiceHelper, using the client and Log of SourceSearchIndexProviderBase. Hits are read as
 * untyped JObject documents rather than a model class and wrapped with their total in a
 * PublicApiIndexedDeviceInfoData. Its key field is lowercase "id", unlike the sibling providers.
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
    public class PublicAPIDeviceInfoIndexProvider : SourceSearchIndexProviderBase,ISerachIndexDataProvider<PublicApiIndexedDeviceInfoData>
    {
        
        public PublicAPIDeviceInfoIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig):base(log,searchServiceConfig)
        {

        }

        public Task AddOrUpdate(List<JObject> documents)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the total number of matches; failures are logged and rethrown.
        /// </summary>
        public async Task<long> Count(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception($"param cannot be null in GroupsIndexProvider method: QueryIndex");

                // Modifies the caller's criteria by adding the key field to its selection list.
                searchCriteria.SelectFields.Add(IndexKey);
                // Counts with hits read as JObject, passing IndexKey so the helper knows the key
                // field.
                var result = await SearchServiceHelper.Count<JObject>(searchCriteria, this.SearchIndexClient, this.Log, IndexKey);
                return result.TotalSearchCount.Value;
            }
            catch (Exception e)
            {

                this.Log.WriteException(e);
                throw;
            }
        }

        /// <summary>
        /// No try/catch here, so delete failures propagate without being logged.
        /// </summary>
        public async Task<bool> DeleteIndex(List<string> ids)
        {
            var result = await SearchServiceHelper.DeleteIndexByIds(ids,SearchIndexClient, this.Log);
            return result;
        }

        public async Task<PublicApiIndexedDeviceInfoData> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception($"param cannot be null in GroupsIndexProvider method: QueryIndex");

                var result = await SearchServiceHelper.SearchResult<JObject>(searchCriteria,SearchIndexClient, this.Log);

                // The total is cast to int and paired with the JObject result list.
                PublicApiIndexedDeviceInfoData resultView = new PublicApiIndexedDeviceInfoData((int)result.TotalSearchCount, result.Results);

                return resultView;
            }
            catch (Exception e)
            {
                Log.WriteException(e);
                throw;
            }
        }

        /// <summary>
        /// Lowercase key name used by Count for this index.
        /// </summary>
        public override string IndexKey => "id";
    }
}
