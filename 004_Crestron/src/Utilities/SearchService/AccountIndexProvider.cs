/*
 * Gives read and delete access to the account search index, with results shaped as
 * IndexedAccountInfo. Query and delete go through SearchServiceHelper with the inherited client
 * and log, and they log and rethrow any failure. Count has no try block, so its failures reach the
 * caller without being logged. Adding or updating documents is refused outright.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.SearchService
{
    public class AccountIndexProvider : SourceSearchIndexProviderBase, ISerachIndexDataProvider<IndexedAccountsData>
    {
        public AccountIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig)
            : base(log, searchServiceConfig)
        {
        }

        public override string IndexKey
        {
            get { return "Id"; }
        }

        /// <summary>
        /// This index takes no writes here, so every call throws NotSupportedException.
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

        public async Task<IndexedAccountsData> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception(
                    "param cannot be null in AccountIndexProvider method: QueryIndex");

                var result = await SearchServiceHelper.SearchResult<IndexedAccountInfo>(searchCriteria, SearchIndexClient, Log);
                // No null guard here, so a null result or a missing count throws inside the try
                // and is logged. The long count is narrowed to int for IndexedAccountsData.
                var resultView = new IndexedAccountsData((int)result.TotalSearchCount.Value, result.Results);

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
            // This changes the caller's criteria object by adding "Id" to its SelectFields, and it
            // throws if SelectFields was set to null.
            searchCriteria.SelectFields.Add(IndexKey);
            var result = await SearchServiceHelper.Count<IndexedAccountInfo>(searchCriteria, SearchIndexClient, Log, IndexKey);
            return result.TotalSearchCount.Value;
        }
    }
}
