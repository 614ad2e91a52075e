/*
 * Abstracts a search index: query or count by IndexSearchCriteria, delete by a list of ids, and
 * add or update raw JObject documents.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities.SearchService
{
    public interface ISerachIndexDataProvider<TResult>
    {
        Task<TResult> QueryIndex(IndexSearchCriteria searchCriteria);
        Task<bool> DeleteIndex(List<string> ids);
        Task AddOrUpdate(List<JObject> documents);
        Task<long> Count(IndexSearchCriteria searchCriteria);
    }
}
