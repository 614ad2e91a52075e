/*
 * Static wrappers over the DocDB held in DIResolver, so DIResolver.DocDB must be assigned before
 * any of these methods runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Crestron.Component.Models;

namespace Crestron.Utilities.DictionaryComponents.Helpers
{
    public class DictionaryEntries
    {
        public static List<T> GetEntries<T>(string collectionName, string query)
        {
            var retDocuments = DIResolver.DocDB.Get<T>(collectionName, query).AsEnumerable().ToList();
            return retDocuments;
        }
        public static T GetEntry<T>(string collection, string query)
        {
            // Returns the first result, or default(T) when the query matches nothing.
            var retDocument = DIResolver.DocDB.Get<T>(collection, query).AsEnumerable().FirstOrDefault();
            return retDocument;
        }

        public static async Task<T> UpsertEntryIfNotModified<T>(string collection, T entry)
        {
            var updatedDocument = await DIResolver.DocDB.UpsertIfNotModified<T>(collection, entry);
            return updatedDocument;
        }

        /// <summary>
        /// cid is passed in the same argument position where the provider passes its partition key.
        /// </summary>
        public static async Task<bool> DeleteEntry(string id,string collection, string cid = null)
        {
            var isDeleted = await DIResolver.DocDB.Delete(id, collection, cid);
            return isDeleted;
        }
        
        public static void SetEntryMetadata<T>(string cid, T newEntry) where T: DevicePropertyDocument
        {
            // PropertyType takes the compile-time name of T, so an entry passed as a base type is
            // stamped with the base type's name. FilterCriteriaBuilder filters match on these type
            // names.
            newEntry.cid = cid;
            newEntry.PropertyType = typeof(T).Name;
        }

    }
}
