/*
 * Serves the log file search index with add-or-update, delete, query and count, each through
 * SearchServiceHelper with the inherited SearchIndexClient and Log. All four methods wrap their
 * work in try blocks that log and rethrow. Query results become IndexedLogFileInfoData, and counts
 * come back as the index's total.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.SearchService
{
    public class LogFileIndexProvider : SourceSearchIndexProviderBase, ISerachIndexDataProvider<IndexedLogFileInfoData>
    {
        public LogFileIndexProvider(ILog log, SearchServiceConfigBase searchServiceConfig)
            : base(log, searchServiceConfig)
        {
        }

        public override string IndexKey
        {
            get { return "Id"; }
        }

        /// <summary>
        /// No null or empty check is made on documents here; whatever reaches the helper decides
        /// how such input is handled.
        /// </summary>
        public async Task AddOrUpdate(List<JObject> documents)
        {
            try
            {
                await SearchServiceHelper.AddOrUpdateIndex(documents, SearchIndexClient, Log);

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

        public async Task<IndexedLogFileInfoData> QueryIndex(IndexSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null) throw new Exception(
                    "param cannot be null in LogFileIndexProvider method: QueryIndex");

                var result = await SearchServiceHelper.SearchResult<IndexedLogFileInfo>(searchCriteria, SearchIndexClient, Log);
                // A null result or a missing count throws here and is logged; the long total is
                // narrowed to int for the data object.
                var resultView = new IndexedLogFileInfoData((int)result.TotalSearchCount.Value, result.Results);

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

            try
            {
                if (searchCriteria == null) throw new Exception("param cannot be null in GroupsIndexProvider method: QueryIndex");
                // This appends "Id" to the caller's SelectFields, so counting the same criteria
                // twice adds the key twice.
                searchCriteria.SelectFields.Add(this.IndexKey);
                var result = await SearchServiceHelper.Count<IndexedLogFileInfo>(searchCriteria, SearchIndexClient, Log, "Id");
                return result.TotalSearchCount.Value;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
                throw;
            }
        }
        
    }
}
