/*
 * Abstracts a document database: creating the database and its collections, querying a collection
 * as IQueryable, creating, upserting, updating and deleting single documents, and bulk import,
 * update and delete using CosmosDB BulkExecutor types.
 */
using Microsoft.Azure.CosmosDB.BulkExecutor.BulkUpdate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public interface IDocDB
    {
        Task CreateDatabaseIfNotExists();
        void CreateCollectionIfNotExists(string CollectionName, string[] IndexPaths, string[] PartitionKeyPaths);
        /// <summary>
        /// The query string takes parameters as params object[], so callers may pass none.
        /// </summary>
        IQueryable<T> Get<T>(string CollectionName, string Query, params object[] parameters);
        IQueryable<T> Get<T>(string CollectionName);
        Task<T> Create<T>(string CollectionName, T Document);
        Task<T> Upsert<T>(string CollectionName, T Document);
        Task<T> Update<T>(string DocumentId, string CollectionName, T Document);
        Task<T> UpdateIfNotModified<T>(string DocumentId, string CollectionName, T Document);
        Task<T> UpsertIfNotModified<T>(string CollectionName, T Document);
        /// <summary>
        /// PartitionKey defaults to null; DeleteWithNullPartition is a separate entry point.
        /// </summary>
        Task<bool> Delete(string DocumentId, string CollectionName, object PartitionKey = null);
        Task<bool> DeleteWithNullPartition(string DocumentId, string CollectionName);
        Task BulkImport(string collectionName, List<object> importItemsInBatch);
        Task BulkUpdate(string collectionName, List<UpdateItem> updateItemsInBatch);
        /// <summary>
        /// Each tuple holds two strings per deleted item.
        /// </summary>
        Task BulkDelete(string collectionName, List<Tuple<String, string>> deletedItemsInBatch);
    }

}
