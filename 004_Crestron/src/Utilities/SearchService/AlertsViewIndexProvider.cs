/*
 * Queries, counts and deletes device alert documents in an Azure Search index through
 * SearchServiceHelper, using the client and Log provided by SourceSearchIndexProviderBase.
 * QueryIndex reads hits as AlertStausModel and copies them into a DeviceAlertView, returning an
 * empty view instead of failing when the helper returns null. Query and delete log exceptions and
 * rethrow them; Count does neither.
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
    public class AlertsViewIndexProvider : SourceSearchIndexProviderBase, ISerachIndexDataProvider<DeviceAlertView>
    {
        
        public AlertsViewIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig):base(log,searchServiceConfig)
        {

        }

        public Task AddOrUpdate(List<JObject> documents)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Removes documents by key through the helper and returns its success flag.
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

        public async Task<DeviceAlertView> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception($"param cannot be null in AlertsViewIndexProvider method: QueryIndex");

                var result = await SearchServiceHelper.SearchResult<AlertStausModel>(searchCriteria,SearchIndexClient, this.Log);

                // Created before the null check so a null helper result still yields a non-null,
                // empty view.
                DeviceAlertView resultView=new DeviceAlertView();
                if (result != null)
                {
                    // Total and alert list are copied straight from the helper's result without
                    // conversion.
                    resultView.TotalSearchCount = result.TotalSearchCount;
                    resultView.Alerts = result.Results;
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
        /// Returns only the total number of matches, not the documents.
        /// </summary>
        public async Task<long> Count(IndexSearchCriteria searchCriteria)
        {
            if (searchCriteria == null) throw new Exception($"param cannot be null in GroupsIndexProvider method: QueryIndex");

            // Selects just the key field for counting; this mutates the caller's SelectFields
            // list.
            searchCriteria.SelectFields.Add(IndexKey);
            var result = await SearchServiceHelper.Count<AlertStausModel>(searchCriteria, this.SearchIndexClient, this.Log, IndexKey);
            return result.TotalSearchCount.Value;
        }

        /// <summary>
        /// Key field name passed to the helper by Count.
        /// </summary>
        public override string IndexKey => "Id";
    }
}
