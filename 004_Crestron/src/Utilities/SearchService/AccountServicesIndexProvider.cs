/*
 * Gives read, count and delete access to the account services index, with results shaped as
 * IndexedAccountServicesInfo. Every method calls SearchServiceHelper with the inherited
 * SearchIndexClient and Log. Count, delete and query each log and rethrow their failures,
 * including the null-criteria check. Writes are refused.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.SearchService
{
    public class AccountServicesIndexProvider : SourceSearchIndexProviderBase, ISerachIndexDataProvider<IndexedAccountServicesData>
    {
        public AccountServicesIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig)
            : base(log, searchServiceConfig)
        {
        }

        public override string IndexKey
        {
            get { return "id"; }
        }

        /// <summary>
        /// Writes to this index are not supported here; the method always throws
        /// NotSupportedException.
        /// </summary>
        public Task AddOrUpdate(List<JObject> documents)
        {
            throw new NotSupportedException();
        }

        public async Task<long> Count(IndexSearchCriteria searchCriteria)
        {

            try
            {
                if (searchCriteria == null) throw new Exception(
                    "param cannot be null in AccountServicesIndexProvider method: QueryIndex");
                // The null check and this SelectFields change sit inside the try, so a null
                // criteria is logged before it is rethrown. The key passed to the helper is the
                // literal "Id".
                searchCriteria.SelectFields.Add(this.IndexKey);
                var result =
                    await SearchServiceHelper.Count<IndexedAccountServicesInfo>(searchCriteria, SearchIndexClient,
                        Log, "Id");
                return result.TotalSearchCount.Value;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
                throw;
            }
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

        public async Task<IndexedAccountServicesData> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception(
                    "param cannot be null in AccountServicesIndexProvider method: QueryIndex");

                var result = await SearchServiceHelper.SearchResult<IndexedAccountServicesInfo>(searchCriteria, SearchIndexClient, Log);
                // A missing count or null Results throws here, because IndexedAccountServicesData
                // copies the list with ToList. The count is cast from long to int.
                var resultView = new IndexedAccountServicesData((int)result.TotalSearchCount.Value, result.Results);

                return resultView;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
                throw;
            }
        }
    }
}
