/*
 * Declares storage operations for dictionary documents, each generic over a key, a value and a
 * document type that derives from DictionaryModelBase<TKey, TValue>. Reads are selected by
 * DictionaryFilterCriteria, writes name a collection, and Delete takes a list of ids plus a
 * partition key.
 */
using Crestron.Utilities.DictionaryComponents.Filter;
using Crestron.Utilities.DictionaryComponents.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents.Interfaces
{
    public interface IDataProvider
    {
        TDocument GetDocument<TKey, TValue, TDocument>(DictionaryFilterCriteria filters) where TDocument : DictionaryModelBase<TKey, TValue>;
        List<TDocument> GetDocuments<TKey, TValue, TDocument>(DictionaryFilterCriteria filters) where TDocument : DictionaryModelBase<TKey, TValue>;
        /// <summary>
        /// Only TKey is generic here, so no document type constrains which keys are returned.
        /// </summary>
        List<TKey> GetDocumentsKeys<TKey>(DictionaryFilterCriteria filters);
        Dictionary<TKey, TValue> GetDocKeyValues<TKey, TValue, TDocument>(DictionaryFilterCriteria filters) where TDocument : DictionaryModelBase<TKey, TValue>;
        Task<List<TDocument>> Create<TKey, TValue, TDocument>(List<TDocument> documents, string collectionName) where TDocument : DictionaryModelBase<TKey, TValue>;
        Task<TDocument> UpsertIfNotModified<TKey, TValue, TDocument>(TDocument document, string collectionName) where TDocument : DictionaryModelBase<TKey, TValue>;
        Task<TDocument> UpdateIfNotModified<TKey, TValue, TDocument>(TDocument document, string collectionName) where TDocument : DictionaryModelBase<TKey, TValue>;
        /// <summary>
        /// Reports the outcome of the whole batch as a single bool.
        /// </summary>
        Task<bool> Delete(List<string> deleteIds, string partitionKey, string collectionName);
    }
}
