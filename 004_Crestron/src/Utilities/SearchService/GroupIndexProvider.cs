/*
 * Queries, counts and deletes group documents in an Azure Search index through
 * SearchServiceHelper, using the client and Log from SourceSearchIndexProviderBase. QueryIndex
 * converts typed IndexedGroupInfo hits and their total into an IndexedGroupsData, Count requests a
 * total with only the key field selected, and DeleteIndex removes documents by key. Each of these
 * three logs exceptions and rethrows them.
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
    public class GroupIndexProvider : SourceSearchIndexProviderBase, ISerachIndexDataProvider<IndexedGroupsData>
    {
        
        public GroupIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig):base(log,searchServiceConfig)
        {

        }

        public Task AddOrUpdate(List<JObject> documents)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Deletes by key through the helper and returns its boolean result.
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

        public async Task<IndexedGroupsData> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception($"param cannot be null in GroupsIndexProvider method: QueryIndex");

                var result = await SearchServiceHelper.SearchResult<IndexedGroupInfo>(searchCriteria,SearchIndexClient, this.Log);

                // The total hit count is cast to int for the IndexedGroupsData constructor,
                // together with the result list.
                var resultView = new IndexedGroupsData((int)result.TotalSearchCount, result.Results);

                return resultView;
            }
            catch (Exception e)
            {
                Log.WriteException(e);
                throw;
            }
        }

        /// <summary>
        /// Unlike most sibling providers, Count here is wrapped in try/catch, so its failures are
        /// logged before being rethrown.
        /// </summary>
        public async Task<long> Count(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception($"param cannot be null in GroupsIndexProvider method: QueryIndex");

                // Adds the key field to the caller's SelectFields list, so the criteria object is
                // changed by this call.
                searchCriteria.SelectFields.Add(IndexKey);
                var result = await SearchServiceHelper.Count<IndexedGroupInfo>(searchCriteria, this.SearchIndexClient, this.Log, IndexKey);
                return result.TotalSearchCount.Value;
            }
            catch (Exception e)
            {
                Log.WriteException(e);
                throw;
            }
        }

        /// <summary>
        /// Document key field name passed to the helper when counting.
        /// </summary>
        public override string IndexKey => "Id";
    }
}
