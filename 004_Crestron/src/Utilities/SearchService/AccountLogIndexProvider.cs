/*
 * Reads and deletes account log documents in one Azure Search index through SearchServiceHelper,
 * using the client and Log that SourceSearchIndexProviderBase builds from the constructor
 * arguments. QueryIndex maps typed IndexedAccountLogInfo hits and their total into an
 * IndexedAccountLogsData, Count asks for a total while selecting only the key field, and
 * DeleteIndex removes documents by key.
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
    public class AccountLogIndexProvider : SourceSearchIndexProviderBase, ISerachIndexDataProvider<IndexedAccountLogsData>
    {
        
        public AccountLogIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig):base(log,searchServiceConfig)
        {

        }

        public Task AddOrUpdate(List<JObject> documents)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Removes the documents whose keys are in ids and returns the helper's success flag as is.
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
                // Bare throw keeps the original stack trace after the exception has been logged.
                throw;
            }
        }

        public async Task<IndexedAccountLogsData> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception($"param cannot be null in AccountIndexProvider method: QueryIndex");

                var result = await SearchServiceHelper.SearchResult<IndexedAccountLogInfo>(searchCriteria,SearchIndexClient, this.Log);

               

                var resultView = new IndexedAccountLogsData((int)result.TotalSearchCount, result.Results);

                return resultView;
            }
            catch (Exception e)
            {
                Log.WriteException(e);
                throw;
            }
        }

        /// <summary>
        /// Count has no catch block, so its failures reach the caller without being logged here.
        /// </summary>
        public async Task<long> Count(IndexSearchCriteria searchCriteria)
        {
            if (searchCriteria == null) throw new Exception($"param cannot be null in GroupsIndexProvider method: QueryIndex");

            // Appends the key field to the caller's own SelectFields list, so the passed criteria
            // object is changed by this call.
            searchCriteria.SelectFields.Add(IndexKey);
            var result = await SearchServiceHelper.Count<IndexedAccountLogInfo>(searchCriteria, this.SearchIndexClient, this.Log, IndexKey);
            return result.TotalSearchCount.Value;
        }

        /// <summary>
        /// Key field name passed to the helper by Count.
        /// </summary>
        public override string IndexKey => "Id";
    }
}
