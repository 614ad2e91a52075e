/*
 * Stores per-cid dictionary data as DeviceDocumentModel documents in two collections, one for
 * device entries and one for outstanding entries, using the inherited document helpers for reads
 * and writes. The get methods build a cid filter for one collection and reshape the returned
 * documents into dictionaries keyed by each model's key. The update paths first take out deleted
 * keys, meaning keys whose value is null or has all properties null, and send them to delete or
 * soft-delete helpers. They then remove those keys from the caller's dictionary, read the existing
 * keys, build documents from what remains, and pass them to the update-modified and add-new
 * helpers. Callers should expect their input dictionaries (and, in the forced-delete path, the
 * deleted key list) to be changed in place.
 */
using Crestron.Utilities.DictionaryComponents.Helpers;
using Crestron.Utilities.DictionaryComponents.Extensions;
using Crestron.Utilities.DictionaryComponents.Models;
using Crestron.Utilities.DictionaryComponents.Filter;
using microservice_configManagerLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents
{
    public class DeviceDictionaryProcessor : DictionaryProcessorBase
    {
        /// <summary>
        /// Collection names used in filter building; the device collection holds entries as
        /// reported, the outstanding collection holds pending changes including entries flagged as
        /// deleted.
        /// </summary>
        private string DeviceEntriesCollection = "DeviceEntries"; 
        private string OutstandingEntriesCollection = "OutstandingEntries";  
        /// <summary>
        /// Static, so shared by every instance; these two values go both to the base constructor
        /// and to each UpdateModifiedDocuments call below.
        /// </summary>
        private static int retryCount = 3;
        private static int retryInterval = 3;
        public DeviceDictionaryProcessor(IConfigManager config, ILog log) : base(config, log, retryCount, retryInterval) { }
      #region "Device Dictionary get operations"
        /// <summary>
        /// A null or empty cid throws a plain Exception before any query. Because the documents go
        /// through ToDictionary, two documents with the same model key make it throw
        /// ArgumentException.
        /// </summary>
        public Dictionary<TKey, TValue> GetDeviceData<TKey, TValue>(string cid)
        {
            if (string.IsNullOrEmpty(cid))
            {
                throw new Exception("Invalid arguments Cid:" + cid);
            }
            DictionaryFilterCriteria filters = FilterCriteriaBuilder.BuildForAllDocuments<TValue>(cid, DeviceEntriesCollection);
             return GetDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(filters).ToDictionary(x => x.Model.Key, x=>x.Model.Value);        
        }
        /// <summary>
        /// Same shape as GetDeviceData but reads the outstanding collection, so it returns pending
        /// values rather than device values.
        /// </summary>
        public Dictionary<TKey, TValue> GetOutstandingData<TKey, TValue>(string cid)
        {
            if (string.IsNullOrEmpty(cid))
            {
                throw new Exception("One or more Invalid arguments Cid:" + cid);
            }
            DictionaryFilterCriteria filters = FilterCriteriaBuilder.BuildForAllDocuments<TValue>(cid, OutstandingEntriesCollection);
            return GetDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(filters).ToDictionary(x => x.Model.Key, x => x.Model.Value);
        }
        /// <summary>
        /// Maps each outstanding key to its document id as a string instead of to its value, so a
        /// caller can address individual outstanding documents; TValue is only used to build the
        /// filter.
        /// </summary>
        public Dictionary<TKey, string> GetOutstandingDataId<TKey, TValue>(string cid)
        {
            if (string.IsNullOrEmpty(cid))
            {
                throw new Exception("One or more Invalid arguments Cid:" + cid);
            }
            DictionaryFilterCriteria filters = FilterCriteriaBuilder.BuildForAllDocuments<TValue>(cid, OutstandingEntriesCollection);
            return GetDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(filters).ToDictionary(x => x.Model.Key, x => x.id.ToString());
        }
        #endregion

        #region "Device Dictionary Update operations"

        /// <summary>
        /// Applies caller changes to the outstanding collection only. A null or empty dictionary
        /// does nothing, the cid is not checked, and the result is always true, so failures show up
        /// only as exceptions from the awaited helpers.
        /// </summary>
        public async Task<bool> ProcessUpdates<TKey, TValue>(Dictionary<TKey, TValue> updatedValues, string cid, bool forceDelete = false, bool forceUpdate = false, bool removePasswords = false)
        {

            // update outstanding entries
            if (updatedValues != null && updatedValues.Count() > 0)

            {
                // Keys with null or all-null values mean delete; they are handled here and then
                // taken out of updatedValues at the end of this block.
                List<TKey> deletedKeys = GetDeletedKeys(updatedValues);
                if (deletedKeys != null && deletedKeys.Count() > 0)
                {
                    DictionaryFilterCriteria deletedDocsfilter = FilterCriteriaBuilder
                      .Build<TKey, TValue>(cid, deletedKeys, OutstandingEntriesCollection);
                    // The outstanding documents that already exist for the deleted keys; keys with
                    // no document here are handled by AddDeletedDocuments.
                    List<DeviceDocumentModel<TKey, TValue>> deleteEntries = GetDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(deletedDocsfilter);

                    if (forceDelete)
                    {
                        // With forceDelete, the list is narrowed and keys that exist only in the
                        // outstanding collection are removed from updatedValues and from
                        // deletedKeys itself, so the later steps never see them.
                        deleteEntries = await HandleOfflineOutstandingUpdates<TKey, TValue>(updatedValues, cid, deletedKeys, deleteEntries);
                    }

                    await SoftDeleteDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(deleteEntries, deletedDocsfilter);

                    // Must run before the removal below, because it reads the values of deleted
                    // keys that have no outstanding document yet out of updatedValues.
                    await AddDeletedDocuments(deleteEntries, updatedValues, cid, deletedKeys);

                    // Deleted keys leave the dictionary so the update and add steps below do not
                    // write them back as normal entries.
                    await deletedKeys.ForEachAsync(key => updatedValues.Remove(key));
                }           

                DictionaryFilterCriteria existingDocKeysfilter = FilterCriteriaBuilder
                    .BuildForAllDocsKeys<TValue>(cid, OutstandingEntriesCollection);

                // Read after the delete steps, so documents just added for deleted keys are part
                // of this key list.
                List<TKey> existingDocsKeys = GetDocumentsKeys<TKey>(existingDocKeysfilter);


                List<DeviceDocumentModel<TKey, TValue>> updatedDocuments = BuildDocuments(updatedValues, cid);
                DictionaryFilterCriteria existingDocsfilter = FilterCriteriaBuilder.BuildForAllDocuments<TValue>(cid, OutstandingEntriesCollection);
                // forceUpdate picks the variant without merging; otherwise UpdateModifiedDocuments
                // is used with the same arguments.
                if (forceUpdate)
                {
                     await UpdateModifiedDocumentsWithoutMerge<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(updatedDocuments, existingDocsKeys, existingDocsfilter, retryCount, retryInterval, removePasswords);
                }
                else
                {
                    await UpdateModifiedDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(updatedDocuments, existingDocsKeys, existingDocsfilter,retryCount, retryInterval, removePasswords);
                }
                // Gets the same documents and the same key snapshot as the update call, both read
                // before either write.
                await AddNewDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(updatedDocuments, existingDocsKeys, OutstandingEntriesCollection);

            }
      
            return true;
        }

        /// <summary>
        /// Handles the outstanding entries when bourgogne goes offline
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="updatedValues"></param>
        /// <param name="cid"></param>
        /// <param name="deletedKeys"></param>
        /// <param name="deleteEntries"></param>
        /// <returns></returns>
        private async Task<List<DeviceDocumentModel<TKey, TValue>>> HandleOfflineOutstandingUpdates<TKey, TValue>(Dictionary<TKey, TValue> updatedValues, string cid, List<TKey> deletedKeys, List<DeviceDocumentModel<TKey, TValue>> deleteEntries)
        {
            // Example: deletedKeys {A, B}, outstanding documents for A and B, device collection
            // holds only B. A is deleted from the outstanding collection, deleteEntries becomes
            // [B], and A leaves updatedValues and deletedKeys. Only B then goes on to the soft
            // delete.
            try
            {
                // Looks up the same deleted keys in the device collection to see which of them the
                // device still has.
                DictionaryFilterCriteria availableDocsfilter = FilterCriteriaBuilder
                          .Build<TKey, TValue>(cid, deletedKeys, DeviceEntriesCollection);
                List<DeviceDocumentModel<TKey, TValue>> availableFilteredEntries = GetDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(availableDocsfilter);

                // this will tell us the keys that are deleted only in outstanding collection and not in device entries
                var deletePendingDocs = deleteEntries.Where(x => !availableFilteredEntries.Any(y => y.Model.Key.Equals(x.Model.Key))).ToList();
                if (deletePendingDocs!=null && deletePendingDocs.Count>0)
                { 
                    List<TKey> keys = deletePendingDocs.Select(item => item.Model.Key).ToList();
                    await DeleteOutstandingDocuments<TKey, TValue,DeviceDocumentModel<TKey,TValue>>(cid, keys);
                    // Keeps only entries whose key still exists in the device collection; these
                    // are the ones the caller soft-deletes next.
                    deleteEntries = deleteEntries.Where(x => availableFilteredEntries.Any(y => y.Model.Key.Equals(x.Model.Key))).ToList();
                    await keys.ForEachAsync(item => updatedValues.Remove(item));
                    // Changes the caller's list in place, which the caller relies on when it calls
                    // AddDeletedDocuments.
                    deletedKeys.RemoveAll(item => keys.Contains(item));
                }
            }
            catch(Exception e)
            {
                // Exception is handled so dont propogate
            }
            // If anything above throws, the exception is swallowed and the list is returned as it
            // stood, so the caller goes on with the soft delete.
            return deleteEntries;
        }


        /// <summary>
        /// Adds deleted documents to be tracked  
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="deletedDocuments"></param>
        /// <param name="updatedDocs"></param>
        /// <param name="cid"></param>
        /// <param name="deletedKeys"></param>
        /// <returns></returns>
        private async Task AddDeletedDocuments<TKey, TValue>(List<DeviceDocumentModel<TKey, TValue>> deletedDocuments, Dictionary<TKey, TValue> updatedDocs,string cid, List<TKey> deletedKeys)
        {
            // if item is already deleted, that means we have already updated the outstanding collection
            List<TKey> deletedDocsKeys = deletedDocuments.Where(x => deletedKeys.Contains(x.Model.Key)).Select(y => y.Model.Key).ToList();

            // Get a list of keys that are not already deleted in outstanding collection, as device collection
            // could be in sync with outstanding collection
            IEnumerable<TKey> updateEntries = deletedKeys.Where(entry => !deletedDocsKeys.Contains(entry));
            
            // Get the list of keys that aren't available in outstanding collection
            
            IEnumerable<KeyValuePair<TKey,TValue>> newEntries = updatedDocs.Where(entry => updateEntries.Contains(entry.Key));
            // Example: deletedKeys {A, B}, deletedDocuments holds A. deletedDocsKeys is [A],
            // updateEntries is [B], and newEntries is B's entry from updatedDocs, so only B gets a
            // new document.
            if (newEntries!=null && newEntries.Any())
            {
                List<DeviceDocumentModel<TKey, TValue>> deleteDocuments = BuildDocuments(newEntries.ToDictionary(x => x.Key, x => x.Value), cid);
                // BuildDocuments sets IsDeleted to false, so this must run after it to flag both
                // the wrapper and, when not null, the value as deleted.
                deleteDocuments.ForEach(x => { x.IsDeleted = true; x.Model.Value?.SetProperty(nameof(DeviceDocumentModel<TKey,TValue>.IsDeleted), true); });
                // No existing-key list is passed here, unlike the update paths.
                await AddNewDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(deleteDocuments, null, OutstandingEntriesCollection);
            }
        }

        /// <summary>
        /// Process a device dictionary partial payload.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="deviceData"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        public async Task<bool> ProcessPartialPayload<TKey, TValue>(Dictionary<TKey, TValue> deviceData, string cid, bool removePasswords=false)
        {
            // A null dictionary does nothing and returns true. An empty one clears the cid's
            // device entries and pending deletes through DeleteAll.
            if (deviceData != null)
            {
                if (deviceData.Count() == 0)
                    await DeleteAll<TKey, TValue>(cid);
                else
                {
                    //Remove deleted items
                    List<TKey> deletedKeys = GetDeletedKeys(deviceData);
                    if (deletedKeys != null && deletedKeys.Count() > 0)
                    {
                        // Deleted keys come out of deviceData first so they are not built into
                        // documents below.
                        await deletedKeys.ForEachAsync(key => deviceData.Remove(key));
                        await DeleteDeviceDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(cid, deletedKeys);
                        // Also clears pending-delete documents in the outstanding collection for
                        // the same keys, since the device has now reported them deleted.
                        await DeletePendingDeletes<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(cid, deletedKeys);

                    }

                    DictionaryFilterCriteria docsKeysfilter = FilterCriteriaBuilder
                     .BuildForAllDocsKeys<TValue>(cid, DeviceEntriesCollection);

                    // Read after the deletes, so keys removed above are not treated as existing.
                    List<TKey> existingDocs = GetDocumentsKeys<TKey>(docsKeysfilter);

                    List<DeviceDocumentModel<TKey, TValue>> documents = BuildDocuments(deviceData, cid);
                    DictionaryFilterCriteria existingDocsFilter = FilterCriteriaBuilder.BuildForAllDocuments<TValue>(cid, DeviceEntriesCollection);
                    await UpdateModifiedDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(documents, existingDocs, existingDocsFilter,retryCount, retryInterval, removePasswords);
                    // Writes to the device collection, using the same key snapshot as the update
                    // call.
                    await AddNewDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(documents, existingDocs, DeviceEntriesCollection);
                }
            }
            return true;
        }

        /// <summary>
        /// Processes a device dictionary full payload.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="deviceEntries"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        public async Task<bool> ProcessFullPayload<TKey, TValue>(Dictionary<TKey, TValue> deviceEntries, string cid)
        {
            // Replaces the cid's device data outright. A null input does nothing, and an empty one
            // goes through DeleteAll, which also clears pending deletes.
            if (deviceEntries != null)
            {
                if (deviceEntries.Count() == 0)
                {
                    await DeleteAll<TKey,TValue>(cid);
                }
                else
                {
                    DictionaryFilterCriteria existingDocsFilter = FilterCriteriaBuilder.BuildForAllDocuments<TValue>(cid, DeviceEntriesCollection);
                    // Every device document for the cid is deleted first, so the AddDocuments call
                    // below needs no existing-key check.
                    await DeleteAll<TKey, TValue,DeviceDocumentModel<TKey,TValue>>(cid, existingDocsFilter);
                    List<TKey> deletedKeys = GetDeletedKeys(deviceEntries);
                    if (deletedKeys != null && deletedKeys.Count() > 0)
                    {
                        // Deleted keys are dropped from the payload and only their pending deletes
                        // in the outstanding collection are cleared; the device documents are
                        // already gone.
                        await deletedKeys.ForEachAsync(key => deviceEntries.Remove(key));
                        await DeletePendingDeletes<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(cid, deletedKeys);
                    }

                    await AddDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(BuildDocuments(deviceEntries, cid), DeviceEntriesCollection);
                }
            }
            return true;
        }

        /// <summary>
        /// Update documents where document id is key itself and not autogenerate
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="deviceEntries"></param>
        /// <param name="cid"></param>
        /// <param name="collectionName"></param>
        /// <returns></returns>
        public async Task<bool> UpdateDocuments<TKey, TValue>(Dictionary<TKey, TValue> deviceEntries, string cid, string collectionName)
        {
            // Works on any collection the caller names. Deleted keys are not filtered out and no
            // AddNewDocuments call follows. Any exception becomes a false result instead of
            // propagating.
            try
            {
                DictionaryFilterCriteria docsKeysfilter = FilterCriteriaBuilder
                    .BuildForAllDocsKeys<TValue>(cid, collectionName);
                List<TKey> existingDocs = GetDocumentsKeys<TKey>(docsKeysfilter);

                List<DeviceDocumentModel<TKey, TValue>> documents = BuildDocuments(deviceEntries, cid);
                DictionaryFilterCriteria existingDocsFilter = FilterCriteriaBuilder.BuildForAllDocuments<TValue>(cid, collectionName);
                // removePasswords is always false on this path.
                await UpdateModifiedDocuments<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(documents, existingDocs, existingDocsFilter, retryCount, retryInterval, false);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        #endregion

        #region "private methods"

        /// <summary>
        /// Build the docuemnts to be added to the database collection.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="deviceData"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        private List<DeviceDocumentModel<TKey, TValue>> BuildDocuments<TKey, TValue>(Dictionary<TKey, TValue> deviceData, string cid)
        {
            // Sized to the input count; a null dictionary throws here.
            var docsToEnter = new List<DeviceDocumentModel<TKey, TValue>>(deviceData.Count);
            foreach (KeyValuePair<TKey, TValue> entry in deviceData)
            {
                // Asks SetProperty to set IsDeleted on the value object itself, so the stored
                // value and the wrapper agree; null values are skipped.
                entry.Value?.SetProperty(nameof(DeviceDocumentModel<TKey, TValue>.IsDeleted), false);
                docsToEnter.Add(new DeviceDocumentModel<TKey, TValue>()
                {
                    Model = new KeyValuePair<TKey, TValue>(entry.Key, entry.Value),
                    cid = cid,
                    IsDeleted = false,
                    PropertyType = typeof(TValue).Name,
                });
            }

            return docsToEnter;
        }

        /// <summary>
        /// Get keys which are having values a null or having all deleted items combined
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionaryEntries"></param>
        /// <returns></returns>
        private List<TKey> GetDeletedKeys<TKey, TValue>(Dictionary<TKey, TValue> dictionaryEntries)
        {
            // Example: {A: null, B: object with all properties null, C: object with one property
            // set} gives [A, B]. The dictionary itself is not changed here.
            return dictionaryEntries.Where(item => (item.Value == null || item.Value.AreAllPropertiesNull())).Select(item => item.Key).ToList();
        }


        /// <summary>
        /// Deletes the device items 
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="cid"></param>
        /// <returns></returns>
        private async Task DeleteAll<TKey, TValue>(string cid)
        {
            // Two passes for the cid: every document in the device collection, then the
            // pending-delete documents found by BuildForPendingDeletes.
            DictionaryFilterCriteria existingDocsFilter = FilterCriteriaBuilder.BuildForAllDocuments<TValue>(cid, DeviceEntriesCollection);
            await DeleteAll<TKey,TValue,DeviceDocumentModel<TKey,TValue>>(cid, existingDocsFilter);
            DictionaryFilterCriteria pendingDeleteDocsFilter = FilterCriteriaBuilder.BuildForPendingDeletes<TValue>(cid);
            await DeleteAll<TKey, TValue, DeviceDocumentModel<TKey, TValue>>(cid, pendingDeleteDocsFilter);
        }

        /// <summary>
        /// Deletes device items
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="cid"></param>
        /// <param name="deletedKeys"></param>
        /// <returns></returns>
        private async Task DeleteDeviceDocuments<TKey, TValue, TDocument>(string cid, List<TKey> deletedKeys) where TDocument : DeviceDocumentModel<TKey, TValue>
        {
            // Loads all device documents for the cid and passes them with the keys to
            // DeleteDocuments, which is given the device collection name.
            DictionaryFilterCriteria existingDocsFilter = FilterCriteriaBuilder.BuildForAllDocuments<TValue>(cid, DeviceEntriesCollection);
            List<TDocument> existingItems = GetDocuments<TKey, TValue, TDocument>(existingDocsFilter);
            await DeleteDocuments<TKey, TValue, TDocument>(deletedKeys, existingItems, cid, DeviceEntriesCollection);
        }

        /// <summary>
        /// Deletes outstanding items
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="cid"></param>
        /// <param name="deletedKeys"></param>
        /// <returns></returns>
        private async Task DeletePendingDeletes<TKey, TValue,TDocument>(string cid, List<TKey> deletedKeys) where TDocument : DeviceDocumentModel<TKey, TValue>
        {
            // Same pattern as DeleteDeviceDocuments, but the candidates are the pending-delete
            // documents and the target is the outstanding collection.
            DictionaryFilterCriteria PendingDeleteDocsFilter = FilterCriteriaBuilder.BuildForPendingDeletes<TValue>(cid);
            List<TDocument> pendingDeleteDocs = GetDocuments<TKey, TValue, TDocument>(PendingDeleteDocsFilter);
            await DeleteDocuments<TKey, TValue, TDocument>(deletedKeys, pendingDeleteDocs, cid, OutstandingEntriesCollection);
        }

        /// <summary>
        /// Deletes items in outstanding collection that are also deleted in device entries when bourgogne
        /// operates in offline mode
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="cid"></param>
        /// <param name="deletedKeys"></param>
        /// <returns></returns>
        private async Task DeleteOutstandingDocuments<TKey, TValue, TDocument>(string cid, List<TKey> deletedKeys) where TDocument : DeviceDocumentModel<TKey, TValue>
        {
            // Candidates are every outstanding document for the cid, not only pending deletes, so
            // normal outstanding entries with these keys are included.
            DictionaryFilterCriteria existingDocsFilter = FilterCriteriaBuilder.BuildForAllDocuments<TValue>(cid, OutstandingEntriesCollection);
            List<TDocument> existingItems = GetDocuments<TKey, TValue, TDocument>(existingDocsFilter);
            await DeleteDocuments<TKey, TValue, TDocument>(deletedKeys, existingItems, cid, OutstandingEntriesCollection);
        }

        #endregion "private methods"
    }
}
