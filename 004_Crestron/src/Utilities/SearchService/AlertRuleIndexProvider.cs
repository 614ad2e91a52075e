/*
 * Reads, counts and deletes alert rule documents in the search index, with results shaped as
 * IndexedAlertRuleData. Query and delete call SearchServiceHelper inside try blocks that log and
 * rethrow. Count validates its input without logging. The query result is copied into an
 * AlertRuleView, whose TotalSearchCount stays nullable, so no count is narrowed here. Add or
 * update is refused.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities.SearchService
{
    public class AlertRuleIndexProvider : SourceSearchIndexProviderBase, ISerachIndexDataProvider<AlertRuleView>
    {
        public AlertRuleIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig)
            : base(log, searchServiceConfig)
        {
        }


        public override string IndexKey
        {
            get { return "Id"; }
        }

        /// <summary>
        /// Alert rules are not written through this provider, so every call throws
        /// NotSupportedException.
        /// </summary>
        public Task AddOrUpdate(List<JObject> documents)
        {
            throw new NotSupportedException();
        }

        public async Task<bool> DeleteIndex(List<string> ids)
        {
            try
            {
                var result = await SearchServiceHelper.DeleteIndexByIds(ids, SearchIndexClient, Log);
                return result;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
                throw;
            }
        }

        public async Task<AlertRuleView> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception(
                    "param cannot be null in AlertRuleViewIndexProvider method: QueryIndex");

                var result = await SearchServiceHelper.SearchResult<IndexedAlertRuleData>(searchCriteria, SearchIndexClient, Log);

                var resultView = new AlertRuleView();
                // With a null helper result, the returned view keeps null AlertRules and a null
                // TotalSearchCount, and no exception is thrown.
                if (result != null)
                {
                    resultView.TotalSearchCount = result.TotalSearchCount;
                    resultView.AlertRules = result.Results;
                }

                return resultView;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
                throw;
            }
        }

        public async Task<long> Count(IndexSearchCriteria searchCriteria)
        {
            if (searchCriteria == null) throw new Exception("param cannot be null in GroupsIndexProvider method: QueryIndex");
            // The key "Id" is appended to the caller's SelectFields before counting, so the
            // criteria object stays changed after the call.
            searchCriteria.SelectFields.Add(this.IndexKey);
            var result = await SearchServiceHelper.Count<IndexedAlertRuleData>(searchCriteria, SearchIndexClient, Log, IndexKey);
            return result.TotalSearchCount.Value;
        }
    }
}
