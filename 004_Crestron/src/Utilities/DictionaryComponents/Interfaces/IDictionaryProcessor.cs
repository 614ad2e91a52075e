/*
 * Declares higher-level operations over dictionary documents: reading them by filter, adding,
 * updating with retry settings, and soft or hard deletion. The add and update methods return the
 * resulting Dictionary<TKey, TValue>, while the deletions report success as a bool.
 * AddNewDocuments and UpdateModifiedDocuments also receive the keys that are already stored.
 */
using Crestron.Utilities.DictionaryComponents.Filter;
using Crestron.Utilities.DictionaryComponents.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents.Interfaces
{
    public interface IDictionaryProcessor
    {
        List<TDocument> GetDocuments<TKey, TValue, TDocument>(DictionaryFilterCriteria filters) where TDocument : DictionaryModelBase<TKey, TValue>;
        List<TKey> GetDocumentsKeys<TKey>(DictionaryFilterCriteria filters);
        Task<Dictionary<TKey, TValue>> AddDocuments<TKey, TValue, TDocument>(List<TDocument> documents, string collectionName) where TDocument : DictionaryModelBase<TKey, TValue>;
        Task<Dictionary<TKey, TValue>> AddNewDocuments<TKey, TValue, TDocument>(List<TDocument> documents, List<TKey> existingItemsKeys, string collectionName) where TDocument : DictionaryModelBase<TKey, TValue>;
        /// <summary>
        /// retryCount and retryInterval have no defaults and must be supplied; removePasswords
        /// defaults to false and is offered only on this update path.
        /// </summary>
        Task<Dictionary<TKey, TValue>> UpdateModifiedDocuments<TKey, TValue, TDocument>(List<TDocument> documents, List<TKey> existingItemKeys, DictionaryFilterCriteria filters, int retryCount, int retryInterval, bool removePasswords = false) where TDocument : DictionaryModelBase<TKey, TValue>;
        /// <summary>
        /// Takes its own filter over existing documents instead of a list of existing keys.
        /// </summary>
        Task<Dictionary<TKey, TValue>> UpdateDocuments<TKey, TValue, TDocument>(List<TDocument> documents, DictionaryFilterCriteria existingDocsFilters, int retryCount, int retryInterval) where TDocument : DictionaryModelBase<TKey, TValue>;
        /// <summary>
        /// Takes the entries to remove along with a filter, but no partition key or collection
        /// name.
        /// </summary>
        Task<bool> SoftDeleteDocuments<TKey, TValue, TDocument>(List<TDocument> deleteEntries, DictionaryFilterCriteria filterCriteria) where TDocument : DictionaryModelBase<TKey, TValue>;
        Task<bool> DeleteAll<TKey, TValue, TDocument>(string partitionKey, DictionaryFilterCriteria filterCriteria) where TDocument : DictionaryModelBase<TKey, TValue>;
        /// <summary>
        /// Needs both the deleted keys and the existing documents, plus an explicit partition key
        /// and collection name.
        /// </summary>
        Task<bool> DeleteDocuments<TKey, TValue, TDocument>(List<TKey> deletedKeys, List<TDocument> existingDocs, string partitionKey, string collectionName) where TDocument : DictionaryModelBase<TKey, TValue>;
    }
}
