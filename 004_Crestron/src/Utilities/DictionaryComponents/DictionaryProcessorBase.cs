/*
 * Exposes add, update, soft-delete and hard-delete operations over documents whose model is a
 * key/value pair, routing every storage call through one data provider built in the constructor.
 * The add and update variants use a caller-supplied list of existing keys to split incoming
 * documents into new ones and ones to update. Each update loops over items one at a time: it
 * narrows the caller's filter to a single key, reads the stored document, merges or replaces its
 * value, and writes it back with UpdateIfNotModified inside Retry.Do. The filter objects passed in
 * are modified in place, because their QueryFields list gains a key clause.
 */
using static Crestron.Component.Models.DeviceOperation;
using Crestron.Utilities.DictionaryComponents.Adapters;
using Crestron.Utilities.DictionaryComponents.Filter;
using Crestron.Utilities.DictionaryComponents.Interfaces;
using Crestron.Utilities.DictionaryComponents.Extensions;
using Crestron.Utilities.DictionaryComponents.Models;
using Crestron.Utilities.DeviceDBOperations.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities.DeviceDBOperations;

namespace Crestron.Utilities.DictionaryComponents
{
    public class DictionaryProcessorBase : IDictionaryProcessor
    {
        protected ILog log;
        protected microservice_configManagerLib.IConfigManager configManager;

        int _retryCount, _retryInterval;

        IDataProvider dataProvider;

        /// <summary>
        /// Reads "DocumentDBDatabaseName" from AppSettings and falls back to "device". The
        /// constructor calls it, so an override runs before a derived constructor body and must not
        /// depend on fields that body sets.
        /// </summary>
        protected virtual string DatabaseName
        {
            get
            {
                if (configManager.AppSettings.ContainsKey("DocumentDBDatabaseName"))
                {
                    return configManager["DocumentDBDatabaseName"];
                }
                else
                    return "device";
            }
        }

        /// <summary>
        /// Gives subclasses the same provider instance the public methods use.
        /// </summary>
        protected IDataProvider DataProvider
        {
            get { return this.dataProvider; }
        }

        public DictionaryProcessorBase(microservice_configManagerLib.IConfigManager config,ILog log, int retryCount, int retryInterval)
        {
            this.configManager = config;
            this.log = log;
            // Has to run after configManager is assigned, because DatabaseName reads it.
            this.dataProvider = DataAdapter.DataProvider(this.DatabaseName, config, log);
            _retryCount = retryCount;
            _retryInterval = retryInterval;
        }

        /// <summary>
        /// Materializes the provider's results so callers get a concrete list.
        /// </summary>
        public List<TDocument> GetDocuments<TKey, TValue, TDocument>(DictionaryFilterCriteria filters) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            return this.dataProvider.GetDocuments<TKey, TValue, TDocument>(filters).ToList();
        }

        public List<TKey> GetDocumentsKeys<TKey>(DictionaryFilterCriteria filters)
        {
            return this.dataProvider.GetDocumentsKeys<TKey>(filters).ToList();
        }

        /// <summary>
        /// Returns null, not an empty dictionary, when documents is null or empty or the create
        /// call yields nothing. ToDictionary throws if two created models share a key.
        /// </summary>
        public async Task<Dictionary<TKey, TValue>> AddDocuments<TKey, TValue, TDocument>(List<TDocument> documents, string dbCollection) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            List<IDictionaryModel<TKey, TValue>> models = new List<IDictionaryModel<TKey, TValue>>();
            if (documents != null && documents.Count() > 0)
            {
                models.AddRange(await this.dataProvider.Create<TKey, TValue, TDocument>(documents, dbCollection));
            }

            if (models != null && models.Count() > 0)
                return models.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            else
                return null;
        }

        /// <summary>
        /// Creates only the documents whose key is absent from existingItemsKeys. For example,
        /// documents keyed A, B, C with existing keys [B] creates A and C. With a null or empty key
        /// list, every document is created.
        /// </summary>
        public async Task<Dictionary<TKey, TValue>> AddNewDocuments<TKey, TValue, TDocument>(List<TDocument> documents, List<TKey> existingItemsKeys, string dbCollection) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            List<IDictionaryModel<TKey, TValue>> models = new List<IDictionaryModel<TKey, TValue>>();
            List<TDocument> newDocuments = this.GetNewItems<TKey, TValue, TDocument>(documents, existingItemsKeys);
            if (newDocuments != null && newDocuments.Count() > 0)
            {
                models.AddRange(await this.dataProvider.Create<TKey, TValue, TDocument>(newDocuments, dbCollection));
            }

            if (models != null && models.Count() > 0)
                return models.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            else
                return null;
        }

        /// <summary>
        /// Processes the documents one after another and returns an empty dictionary, not null,
        /// when there is nothing to update. Adding a result whose key is already in updatedEntries
        /// throws, so the incoming list must not repeat a key.
        /// </summary>
        public async Task<Dictionary<TKey, TValue>> UpdateDocuments<TKey, TValue, TDocument>(List<TDocument> updatedDocuments, DictionaryFilterCriteria existingDocsfilters, int retryCount, int retryInterval) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            Dictionary<TKey, TValue> updatedEntries = new Dictionary<TKey, TValue>();
            var keyPath = "Model.Key";
            if (updatedDocuments != null && updatedDocuments.Count() > 0)
            {
                foreach (var updatedItem in updatedDocuments)
                {
                    // Clears any Model.Key clause left by the previous item, so the lookup below
                    // starts from the caller's base filter plus this item's key.
                    if (existingDocsfilters.QueryFields.Exists(x => x.Field == keyPath))
                        existingDocsfilters.QueryFields.RemoveAll(x => x.Field == keyPath);

                    var result = await Retry.Do<TDocument>(retryCount, TimeSpan.FromSeconds(retryInterval), log, async () =>
                    {
                        // The key is wrapped by QuoteKey before it becomes the value of an
                        // equality clause.
                        existingDocsfilters.QueryFields.Add(new QueryField(keyPath, QuoteKey(updatedItem.Model.Key), new OperatorMapping { Condition = Operator.Equal }));

                        //get existing doc from db to update 
                        var dbDocument = dataProvider.GetDocument<TKey, TValue, TDocument>(existingDocsfilters);

                        // Overlays the incoming value on the stored one with SetPartial, so fields
                        // the incoming value leaves out keep their stored contents. The final
                        // argument is the removePasswords flag used by the sibling method, fixed
                        // to false here.
                        var updatedValue = DocumentMerge.Merge<TValue>(dbDocument.Model.Value, updatedItem.Model.Value, "", OperationEnum.SetPartial, log, false);

                        //set IsDeleted = false if the device is existing on server but previously deleted
                        updatedValue?.SetProperty("IsDeleted", false);

                        // The stored document keeps its other properties; only its Model pair is
                        // rebuilt with the incoming key and the merged value.
                        dbDocument.Model = new KeyValuePair<TKey, TValue>(updatedItem.Model.Key, updatedValue);

                        return await dataProvider.UpdateIfNotModified<TKey, TValue, TDocument>(dbDocument, existingDocsfilters.DbCollection);
                    });

                    updatedEntries.Add(result.Model.Key, result.Model.Value);
                }
            }

            return updatedEntries;
        }

        /// <summary>
        /// Only incoming documents whose key is in existingItemKeys are updated. If that list is
        /// null or empty, GetUpdatedItems returns null, nothing is written, and an empty dictionary
        /// is returned. Unlike UpdateDocuments, this path does not reset IsDeleted on the merged
        /// value.
        /// </summary>
        public async Task<Dictionary<TKey, TValue>> UpdateModifiedDocuments<TKey, TValue, TDocument>(List<TDocument> deviceDocuments, List<TKey> existingItemKeys, DictionaryFilterCriteria existingDocsfilters, int retryCount, int retryInterval, bool removePasswords = false) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            Dictionary<TKey, TValue> updatedEntries = new Dictionary<TKey, TValue>();
            var keyPath = "Model.Key";

            Dictionary<TKey, TValue> updatedItems = this.GetUpdatedItems<TKey, TValue, TDocument>(deviceDocuments, existingItemKeys);
            if (updatedItems != null && updatedItems.Count() > 0)
            {
                foreach (var updatedItem in updatedItems)
                {
                    // Drops the previous item's key clause before this item's key is added.
                    if (existingDocsfilters.QueryFields.Exists(x => x.Field == keyPath))
                        existingDocsfilters.QueryFields.RemoveAll(x => x.Field == keyPath);

                    var result = await Retry.Do<TDocument>(retryCount, TimeSpan.FromSeconds(retryInterval), log, async () =>
                    {
                        //compose query expression
                        existingDocsfilters.QueryFields.Add(new QueryField(keyPath, QuoteKey(updatedItem.Key), new OperatorMapping { Condition = Operator.Equal }));

                        //get existing doc from db to update 
                        var dbDocument = dataProvider.GetDocument<TKey, TValue, TDocument>(existingDocsfilters);

                        // Passes removePasswords through to the merge, so any password handling
                        // happens while the two values are combined.
                        var updatedValue = DocumentMerge.Merge<TValue>(dbDocument.Model.Value, updatedItem.Value , "", OperationEnum.SetPartial, log, removePasswords);

                        dbDocument.Model = new KeyValuePair<TKey, TValue>(updatedItem.Key, updatedValue);

                        return await dataProvider.UpdateIfNotModified<TKey, TValue, TDocument>(dbDocument, existingDocsfilters.DbCollection);
                    });

                    updatedEntries.Add(result.Model.Key, result.Model.Value);
                }
            }

            return updatedEntries;
        }

        /// <summary>
        /// Selects documents the same way as UpdateModifiedDocuments, but the stored value is
        /// replaced wholesale instead of merged. Fields present only in the database are therefore
        /// lost.
        /// </summary>
        public async Task<Dictionary<TKey, TValue>> UpdateModifiedDocumentsWithoutMerge<TKey, TValue, TDocument>(List<TDocument> deviceDocuments, List<TKey> existingItemKeys, DictionaryFilterCriteria existingDocsfilters, int retryCount, int retryInterval, bool removePasswords) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            Dictionary<TKey, TValue> updatedEntries = new Dictionary<TKey, TValue>();
            var keyPath = "Model.Key";

            Dictionary<TKey, TValue> updatedItems = this.GetUpdatedItems<TKey, TValue, TDocument>(deviceDocuments, existingItemKeys);

            if (updatedItems != null && updatedItems.Count() > 0)
            {
                foreach (var updatedItem in updatedItems)
                {
                    if (existingDocsfilters.QueryFields.Exists(x => x.Field == keyPath))
                        existingDocsfilters.QueryFields.RemoveAll(x => x.Field == keyPath);

                    var result = await Retry.Do<TDocument>(retryCount, TimeSpan.FromSeconds(retryInterval), log, async () =>
                    {
                        existingDocsfilters.QueryFields.Add(new QueryField(keyPath, QuoteKey(updatedItem.Key), new OperatorMapping { Condition = Operator.Equal }));

                        //get existing doc from db to update 
                        var dbDocument = dataProvider.GetDocument<TKey, TValue, TDocument>(existingDocsfilters);

                        // The incoming value is used as is; the stored document is read only to
                        // keep its non-model properties for the write.
                        var updatedValue = updatedItem.Value;

                        dbDocument.Model = new KeyValuePair<TKey, TValue>(updatedItem.Key, updatedValue);

                        //remove password
                        if (removePasswords)
                            dbDocument = MaskPasswordFields.MaskPassword(dbDocument, log);

                        return await dataProvider.UpdateIfNotModified<TKey, TValue, TDocument>(dbDocument, existingDocsfilters.DbCollection);
                    });

                    updatedEntries.Add(result.Model.Key, result.Model.Value);
                }
            }


            return updatedEntries;
        }

        /// <summary>
        /// Sets the document-level flag and the value's IsDeleted property on every entry in memory
        /// first, then writes each entry without a retry. It returns true whether or not the list
        /// was empty.
        /// </summary>
        public async Task<bool> SoftDeleteDocuments<TKey, TValue, TDocument>(List<TDocument>deleteEntries, DictionaryFilterCriteria deletedDocsFilter) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            if (deleteEntries != null && deleteEntries.Count() > 0)
            {
                deleteEntries.ForEach(x =>
                {
                    x.IsDeleted = true;
                    x.Model.Value?.SetProperty("IsDeleted", true);
                });

                await deleteEntries.ForEachAsync(async (x) =>
                {
                    await dataProvider.UpdateIfNotModified<TKey, TValue, TDocument>(x, deletedDocsFilter.DbCollection);
                });
            }

            return true;
        }

        /// <summary>
        /// Reads every document that matches filterCriteria, then deletes them by id within
        /// partitionKey. It returns true even when nothing matched.
        /// </summary>
        public async Task<bool> DeleteAll<TKey, TValue, TDocument>(string partitionKey, DictionaryFilterCriteria filterCriteria) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            List<TDocument> deleteEntries = this.dataProvider.GetDocuments<TKey, TValue, TDocument>(filterCriteria);
            if (deleteEntries != null && deleteEntries.Count() > 0)
                await this.dataProvider.Delete(deleteEntries.Select(x => x.id.ToString()).ToList(), partitionKey, filterCriteria.DbCollection);
            return true;
        }

        /// <summary>
        /// Deletes by the ids already held in existingDocs rather than querying the database. For
        /// example, existing A(id 1) and B(id 2) with deletedKeys [B] deletes only id 2. Keys with
        /// no matching document are ignored.
        /// </summary>
        public async Task<bool> DeleteDocuments<TKey, TValue, TDocument>(List<TKey> deletedKeys, List<TDocument> existingDocs, string partitionKey,string collectionName) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            if (existingDocs != null && existingDocs.Count() > 0)
            {
                List<TDocument> deleteEntries = existingDocs.Where(item => deletedKeys.Contains(item.Model.Key)).ToList();
                if (deleteEntries != null && deleteEntries.Count() > 0)
                {
                    List<string> deleteIds = deleteEntries.Select(x => x.id.ToString()).ToList();
                    await this.dataProvider.Delete(deleteIds, partitionKey, collectionName);
                }
            }
            return true;
        }

        /// <summary>
        /// When there are no existing keys, this returns the caller's list instance itself rather
        /// than a filtered copy.
        /// </summary>
        private List<TDocument> GetNewItems<TKey, TValue, TDocument>(List<TDocument> documents, List<TKey> existingDocumentsKeys) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            //get documents from request that dosen't have update
            List<TDocument> newDocuments;
            if (existingDocumentsKeys != null && existingDocumentsKeys.Count() > 0)
                newDocuments = documents.Where(x => !existingDocumentsKeys.Contains(x.Model.Key)).ToList();
            else
                newDocuments = documents;

            return newDocuments;
        }

        /// <summary>
        /// For example, entries keyed A and B with existing keys [B] yield {B: value}. It returns
        /// null rather than an empty dictionary when existingEntryKeys is null or empty, and
        /// ToDictionary throws if two matching entries share a key.
        /// </summary>
        private Dictionary<TKey, TValue> GetUpdatedItems<TKey, TValue, TDocument>(List<TDocument> deviceEntries, List<TKey> existingEntryKeys) where TDocument : DictionaryModelBase<TKey, TValue>
        {
            Dictionary<TKey, TValue> updatedItems = null;
            if (existingEntryKeys != null && existingEntryKeys.Count() > 0)
                updatedItems = deviceEntries.Where(x => existingEntryKeys.Contains(x.Model.Key)).ToDictionary(x => x.Model.Key, x => x.Model.Value);
            return updatedItems;
        }

        /// <summary>
        /// Wraps the key's text in single quotes for use as a query literal, and a null key becomes
        /// ''.
        /// </summary>
        private static string QuoteKey<TKey>(TKey key)
        {
            string text = key == null ? string.Empty : key.ToString();
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again. For example, a'b\c becomes a'b\\c and then a\'b\\c,
            // giving 'a\'b\\c'. With the order reversed it would become a\\'b\\c.
            return "'" + text.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
        }
    }
}
