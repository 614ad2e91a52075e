/*
 * Serves a search index of per-user group access and alert-level records. It offers add-or-update,
 * delete by ids, a paged query and a count. Each method passes its input to SearchServiceHelper
 * together with the SearchIndexClient and Log from SourceSearchIndexProviderBase, and returns
 * either an AllUserAccessResponse or a plain number. Failures in delete and query are logged and
 * rethrown with their stack trace kept.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities.SearchService
{
    public class AccessAlertStatusViewIndexProvider : SourceSearchIndexProviderBase, ISerachIndexDataProvider<AllUserAccessResponse>
    {
        public AccessAlertStatusViewIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig)
            : base(log, searchServiceConfig)
        {
        }

        /// <summary>
        /// The lowercase "id" matches the id property of AccessAlertUserRoleModel, and Count sends
        /// it to the helper as the key field.
        /// </summary>
        public override string IndexKey
        {
            get { return "id"; }
        }

        public async Task AddOrUpdate(List<JObject> documents)
        {
            // A null or empty list is rejected before the helper is called; DeleteIndex makes no
            // such check on its ids.
            if (documents == null || documents.Count == 0)
                throw new ArgumentNullException("Documents parameter for add/Update cannot be null or 0 count");

            await SearchServiceHelper.AddOrUpdateIndex(documents, SearchIndexClient, Log);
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

        public async Task<AllUserAccessResponse> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception(
                    "param cannot be null in DeviceStatusViewIndexProvider method: QueryIndex");
               
                var result = await SearchServiceHelper.SearchResult<AccessAlertUserRoleModel>(searchCriteria, SearchIndexClient, Log);

                var resultView = new AllUserAccessResponse(); 
                // A null helper result gives an empty response with default TotalRecords and
                // UserRoles rather than an exception.
                if (result != null)
                {
                    resultView.TotalRecords = result.TotalSearchCount;
                    resultView.UserRoles = result.Results;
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
            // Adds the key to the caller's own SelectFields, so the change stays on that object
            // and is added again if it is counted twice; TotalSearchCount.Value throws if the
            // helper returns no count.
            searchCriteria.SelectFields.Add(this.IndexKey);
            var result = await SearchServiceHelper.Count<AccessAlertUserRoleModel>(searchCriteria, SearchIndexClient, Log, IndexKey);
            return result.TotalSearchCount.Value;
        }
    }
}
