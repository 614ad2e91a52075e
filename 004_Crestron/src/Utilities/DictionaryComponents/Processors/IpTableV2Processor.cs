/*
 * Keeps an IP table component's entries in two document collections: one for entries reported by
 * the device and one for outstanding changes. Each entry is its own EntryObject document tagged
 * with cid and PropertyType, and is keyed in memory by IpId. Reads turn those documents into the
 * component's Entries dictionary and EntriesCurrentKeyList. Writes take component JSON, upsert
 * merged, replaced or new entries, then clear Entries before returning the component. A sent
 * EntriesCurrentKeyList is the full set of keys that should remain, so any stored key missing from
 * it is deleted on device writes or written as an IsDeleted tombstone on portal writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Component.Models;
using Crestron.Component;
using Crestron.Utilities.DictionaryComponents.Helpers;
using Crestron.Utilities.Models.ObjectComponents;
using Crestron.Utilities.DeviceDBOperations;
using Crestron.Utilities.Models.ObjectComponents.IpTableV2;
using Crestron.Utilities.DeviceDBOperations.Helpers;
using ConfigurationSettings = Crestron.Utilities.DictionaryComponents.Helpers.ConfigurationSettings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    /// <summary>
    /// Holds no instance fields, so every method works only from its arguments, the static retry
    /// settings and the database.
    /// </summary>
    public class IpTableV2Processor
    {
        /// <summary>
        /// Both values are read once, when the type is first used, and are shared by every Retry.Do
        /// call in the class; _retryInterval is in seconds because it is passed to
        /// TimeSpan.FromSeconds.
        /// </summary>
        private static int _retryCount = Convert.ToInt32(DIResolver.Config["OperationRetryCount"]);
        private static int _retryInterval = Convert.ToInt32(DIResolver.Config["OperationRetryInterval"]);
        public IpTableV2 BuildFromDatabase(string cid)
        {
            // Reads only the IpTableV2 property of the device document; if the device or that
            // property is missing, an empty IpTableV2 is used so the entries can still be
            // attached.
            IpTableV2 ipTableV2 = DIResolver.DocDB.Get<IpTableV2>("Devices", $"select value c.IpTableV2 from c where c.cid = '{EscapeQueryValue(cid)}'").AsEnumerable().FirstOrDefault() ?? new IpTableV2();

            string deviceEntriesQuery = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{nameof(EntryObject)}'";
            List<EntryObject> entries = DictionaryEntries.GetEntries<EntryObject>(ConfigurationSettings.DeviceEntriesCollection, query: deviceEntriesQuery);
            GenericDictionary<string, EntryObject> ipTableDictionaryEntries = new GenericDictionary<string, EntryObject>();
            foreach (EntryObject entry in entries)
            {
                // IpId is the dictionary key, so entries with a null or empty IpId are left out of
                // the table.
                if (!string.IsNullOrEmpty(entry.IpId)) ipTableDictionaryEntries.Add(key: entry.IpId, value: entry);
            }

            ipTableV2.Entries = ipTableDictionaryEntries;
            // Unlike the other readers here, this always sets a list, which is empty rather than
            // null when no entries were found.
            ipTableV2.EntriesCurrentKeyList = ipTableV2.Entries.Select(x => x.Key).ToList();
            return ipTableV2;
        }

        /// <summary>
        /// Builds Entries from documents the caller has already fetched, so no query runs;
        /// EntriesCurrentKeyList keeps its default here, unlike the device variant.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            IpTableV2 ipTableV2 = new IpTableV2();
            try
            {
                // GetEntriesFromDBNew returns null when no document qualifies, so Entries can be
                // null in the returned JSON.
                ipTableV2.Entries = GetEntriesFromDBNew(outstandingEntries);
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(zMessage: "Error while getting component IpTableV2 from outstandingupdates DB", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            return JObject.FromObject(ipTableV2);
        }

        /// <summary>
        /// Same as the outstanding variant but also fills EntriesCurrentKeyList from the dictionary
        /// keys.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            IpTableV2 ipTableV2 = new IpTableV2();
            try
            {
                ipTableV2.Entries = GetEntriesFromDBNew(deviceEntries);
                // Null rather than an empty list when no entries were found.
                ipTableV2.EntriesCurrentKeyList = ipTableV2.Entries != null && ipTableV2.Entries.Any() ? ipTableV2.Entries.Keys.ToList() : null;

            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(zMessage: "Error while getting component IpTableV2 from Device DB", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            return JObject.FromObject(ipTableV2);
        }


        /// <summary>
        /// Queries the outstanding collection for this cid and returns only Entries; the key list
        /// is not filled.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            IpTableV2 ipTableV2 = new IpTableV2();
            try
            {
                ipTableV2.Entries = GetEntriesFromDB(cid: cid, collectionName: ConfigurationSettings.OutstandingEntriesCollection);
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(zMessage: "Error while getting component IpTableV2 from outstandingupdates DB", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            return JObject.FromObject(ipTableV2);
        }

        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            IpTableV2 ipTableV2 = new IpTableV2();
            try
            {
                ipTableV2.Entries = GetEntriesFromDB(cid: cid, collectionName: ConfigurationSettings.DeviceEntriesCollection);
                // As in the prefetched variant, an empty or missing device collection gives a null
                // key list, not an empty one.
                ipTableV2.EntriesCurrentKeyList = ipTableV2.Entries != null && ipTableV2.Entries.Any() ? ipTableV2.Entries.Keys.ToList() : null;

            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(zMessage: "Error while getting component IpTableV2 from Device DB", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            return JObject.FromObject(ipTableV2);
        }

        /// <summary>
        /// Recomputes EntriesCurrentKeyList from whatever Entries the JSON carries and keeps
        /// Entries in the result. A null JObject or JSON null is returned unchanged; an empty
        /// Entries gives an empty list, and an absent Entries gives null.
        /// </summary>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            IpTableV2 ipTable = null;
            try
            {
                if (component == null || component.Type == JTokenType.Null) return component;
                ipTable = JsonConvert.DeserializeObject<IpTableV2>(component.ToString());
                ipTable.EntriesCurrentKeyList = ipTable.Entries != null ? ipTable.Entries.Keys.ToList() : null;

            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(zMessage: $"Error while SetEntriesCurrentKeys for component IpTableV2 {JsonConvert.SerializeObject(component)}");
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            return JObject.FromObject(ipTable);
        }

        /// <summary>
        /// Clears both Entries and EntriesCurrentKeyList and keeps the component's other
        /// properties; null or JSON-null input is returned unchanged.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component == null || component.Type == JTokenType.Null) return component;
            IpTableV2 ipTable = null;
            try
            {
                ipTable = JsonConvert.DeserializeObject<IpTableV2>(component.ToString());
                ipTable.Entries = null;
                ipTable.EntriesCurrentKeyList = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(zMessage: $"Error while RemoveDictionaryEntries from component IpTableV2 {component.ToString()}");
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            return ipTable != null ? JObject.FromObject(ipTable) : null;
        }

        /// <summary>
        /// Applies a portal edit. Entries are written to the outstanding collection through
        /// UpdateOutstandingEntriesInDB, and the returned component carries neither Entries nor a
        /// key list. removePasswords is passed on to the merge and to the tombstones.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            IpTableV2 updatedIpTableV2;
            try
            {
                updatedIpTableV2 = JsonConvert.DeserializeObject<IpTableV2>(updatedComponent.ToString());

                // No entry data was sent, so the input JObject is returned as it came and no
                // database call is made.
                if (updatedIpTableV2.Entries == null && updatedIpTableV2.EntriesCurrentKeyList == null) return updatedComponent;

                IpTableV2 outstandingIpTable = await UpdateOutstandingEntriesInDB(cid, updatedIpTableV2, removePasswords);
                // Both are cleared after the write, so the entry data lives only in the
                // outstanding collection.
                updatedIpTableV2.Entries = null;
                updatedIpTableV2.EntriesCurrentKeyList = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(zMessage: $"Error while updating component IpTableV2 from Portal : {updatedComponent.ToString()} from device", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }

            JObject response = updatedIpTableV2 != null ? JObject.FromObject(updatedIpTableV2) : null;
            return response;
        }

        /// <summary>
        /// Applies a partial device report. Known keys are merged, new keys are added, and, if a
        /// key list was sent, keys outside it are removed from both collections. Null or JSON-null
        /// input returns null without touching the database.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject ipTableJObject)
        {
            IpTableV2 updatedIpTableV2 = null;
            try
            {
                if (ipTableJObject != null && ipTableJObject.Type != JTokenType.Null)
                {
                    updatedIpTableV2 = JsonConvert.DeserializeObject<IpTableV2>(ipTableJObject.ToString());

                    if (updatedIpTableV2.EntriesCurrentKeyList != null || updatedIpTableV2.Entries != null)
                    {
                        await UpdateDeviceEntriesInDB(cid, updatedIpTableV2);
                    }
                    // Only Entries is cleared; the sent EntriesCurrentKeyList stays in the
                    // returned component, unlike the portal path, which clears both.
                    updatedIpTableV2.Entries = null;
                }
            }
            catch (Exception ex)
            {

                DIResolver.Log.Write(zMessage: $"Error while updating component IpTableV2 from Device: {ipTableJObject.ToString()} from device", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }

            JObject response = updatedIpTableV2 != null ? JObject.FromObject(updatedIpTableV2) : null;
            return response;
        }

        /// <summary>
        /// Ignores any Entries in the input and sets EntriesCurrentKeyList from what the device
        /// collection holds right now. Null input starts from an empty IpTableV2.
        /// </summary>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject ipTableJObject)
        {
            IpTableV2 updatedIpTableV2 = null;
            try
            {
                if (ipTableJObject != null && ipTableJObject.Type != JTokenType.Null)
                    updatedIpTableV2 = JsonConvert.DeserializeObject<IpTableV2>(ipTableJObject.ToString());
                else
                    updatedIpTableV2 = new IpTableV2();

                GenericDictionary<string, EntryObject> deviceEntries = GetEntriesFromDB(cid: cid, collectionName: ConfigurationSettings.DeviceEntriesCollection);
                // An empty device collection gives null here, not an empty list.
                updatedIpTableV2.EntriesCurrentKeyList = deviceEntries != null && deviceEntries.Any() ? deviceEntries.Keys.ToList() : null;
                updatedIpTableV2.Entries = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(zMessage: $"Error while updating component IpTableV2 from Device: {ipTableJObject.ToString()} from device", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }

            return updatedIpTableV2 != null ? JObject.FromObject(updatedIpTableV2) : null;
        }

        /// <summary>
        /// Treats the device report as the whole table. Null input deletes every device entry for
        /// the cid and returns null. Otherwise ReplaceDeviceEntriesInDB overwrites matching entries
        /// whole instead of merging them.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject ipTableJObject)
        {
            IpTableV2 updatedIpTableV2 = null;
            try
            {
                if (ipTableJObject == null || ipTableJObject.Type == JTokenType.Null)
                {
                    await DeleteAllEntriesFromDeviceDB(cid: cid);
                }
                else if (ipTableJObject != null && ipTableJObject.Type != JTokenType.Null)
                {
                    updatedIpTableV2 = ipTableJObject.ToObject<IpTableV2>();
                    // A replace needs both parts. For example, Entries {A} with a null key list
                    // still wipes all device entries instead of replacing A.
                    if (updatedIpTableV2.Entries == null || updatedIpTableV2.EntriesCurrentKeyList == null)
                        await DeleteAllEntriesFromDeviceDB(cid: cid);
                    else
                        await ReplaceDeviceEntriesInDB(cid, updatedIpTableV2);
                    // As in the partial path, the key list stays in the result and only Entries is
                    // cleared.
                    updatedIpTableV2.Entries = null;
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(zMessage: $"Error while updating Full component IpTableV2 from Device : {ipTableJObject.ToString()} from device", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }

            JObject response = updatedIpTableV2 != null ? JObject.FromObject(updatedIpTableV2) : null;
            return response;
        }

        /// <summary>
        /// Deletes every outstanding entry for the cid one document at a time, tombstones included.
        /// Returns true whenever no exception escapes, including when there was nothing to delete.
        /// </summary>
        public async Task<bool> DeleteOutstandinUpdatesEntries(string cid)
        {
            GenericDictionary<string, EntryObject> entries = GetEntriesFromDB(cid: cid, collectionName: ConfigurationSettings.OutstandingEntriesCollection);
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    if (entry.Value.id.ToString() != null) await DictionaryEntries.DeleteEntry(id: entry.Value.id.ToString(), collection: ConfigurationSettings.OutstandingEntriesCollection, cid: cid);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the device table as it was read before any write, not the written result.
        /// Incoming keys are matched against stored keys without regard to case.
        /// </summary>
        private async Task<IpTableV2> ReplaceDeviceEntriesInDB(string cid, IpTableV2 inputData)
        {
            IpTableV2 deviceIpTable = new IpTableV2();
            deviceIpTable.Entries = GetEntriesFromDB(cid: cid, collectionName: ConfigurationSettings.DeviceEntriesCollection);
            deviceIpTable.EntriesCurrentKeyList = deviceIpTable.Entries != null && deviceIpTable.Entries.Any() ? deviceIpTable.Entries.Keys.ToList() : null;
            List<EntryObject> updatedEntries = new List<EntryObject>();

            if (inputData.Entries != null && inputData.Entries.Any())
            {
                if (deviceIpTable.Entries != null && deviceIpTable.Entries.Any())
                {
                    // Stored keys are replaced and the remaining keys are created; the two filters
                    // use the same case-insensitive test, so each incoming key lands in exactly
                    // one pass.
                    var updatedEntriesKeys = inputData.Entries.Keys.Where(x => deviceIpTable.Entries.Keys.Contains(x, StringComparer.OrdinalIgnoreCase));
                    updatedEntries = await ReplaceExistingEntriesInDB(cid: cid, existingEntriesKeys: updatedEntriesKeys.ToList(), data: inputData, collection: ConfigurationSettings.DeviceEntriesCollection);

                    var newEntriesKeys = inputData.Entries.Keys.Where(x => !deviceIpTable.Entries.Keys.Contains(x, StringComparer.OrdinalIgnoreCase));
                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid: cid, newEntriesKeys: newEntriesKeys.ToList(), data: inputData, collectionName: ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                {
                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid: cid, newEntriesKeys: inputData.Entries.Keys.ToList(), data: inputData, collectionName: ConfigurationSettings.DeviceEntriesCollection));
                }
            }

            // A null key list means nothing is deleted; an empty list means every stored key is a
            // deletion candidate.
            if (inputData.EntriesCurrentKeyList != null)
            {
                List<EntryObject> deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceIpTable);
                updatedEntries.AddRange(deletedEntries);
            }

            return deviceIpTable;
        }

        /// <summary>
        /// Keeps only prefetched documents whose PropertyType is EntryObject, round-trips them
        /// through JSON to get typed entries, and keys them by IpId. Returns null for a null or
        /// empty list or when none match; if no match has an IpId, the result is an empty
        /// dictionary.
        /// </summary>
        GenericDictionary<string, EntryObject> GetEntriesFromDBNew(List<JObject> entries)
        {
            if (entries != null && entries.Count > 0)
            {
                // SelectToken is checked first because calling ToString on its null result, for a
                // document with no PropertyType, would throw.
                var Objs = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == nameof(EntryObject));
                if (Objs != null && Objs.Any())
                {
                    var entriesAsList = JsonConvert.DeserializeObject<List<EntryObject>>(JsonConvert.SerializeObject(Objs));
                    GenericDictionary<string, EntryObject> ipTableDictionaryEntries = new GenericDictionary<string, EntryObject>();
                    foreach (EntryObject entry in entriesAsList)
                    {
                        if (!string.IsNullOrEmpty(entry.IpId)) ipTableDictionaryEntries.Add(key: entry.IpId, value: entry);
                    }
                    return ipTableDictionaryEntries;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads all EntryObject documents for the cid from the given collection and returns null
        /// when none are found, so callers test for null before Any(). Entries without an IpId are
        /// skipped, which can leave an empty but non-null dictionary.
        /// </summary>
        private GenericDictionary<string, EntryObject> GetEntriesFromDB(string cid, string collectionName)
        {
            string query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{nameof(EntryObject)}'";
            List<EntryObject> entries = DictionaryEntries.GetEntries<EntryObject>(collectionName: collectionName, query: query);
            if (entries != null && entries.Any())
            {
                GenericDictionary<string, EntryObject> ipTableDictionaryEntries = new GenericDictionary<string, EntryObject>();
                foreach (EntryObject entry in entries)
                {
                    if (!string.IsNullOrEmpty(entry.IpId)) ipTableDictionaryEntries.Add(key: entry.IpId, value: entry);
                }
                return ipTableDictionaryEntries;
            }
            else return null;
        }

        /// <summary>
        /// Writes a portal edit into the outstanding collection. Keys already pending are merged,
        /// and other keys are added with an id borrowed from the device collection. If a key list
        /// was sent, keys dropped from it become tombstones. Returns the outstanding table read
        /// before the writes.
        /// </summary>
        private async Task<IpTableV2> UpdateOutstandingEntriesInDB(string cid, IpTableV2 inputData, bool removePasswords)
        {

            IpTableV2 outstandingIpTable = new IpTableV2();
            outstandingIpTable.Entries = GetEntriesFromDB(cid: cid, collectionName: ConfigurationSettings.OutstandingEntriesCollection);
            outstandingIpTable.EntriesCurrentKeyList = outstandingIpTable.Entries != null && outstandingIpTable.Entries.Any() ? outstandingIpTable.Entries.Select(x => x.Key).ToList() : null;
            List<EntryObject> updatedEntries = new List<EntryObject>();
            if (inputData.Entries != null && inputData.Entries.Any())
            {
                if (outstandingIpTable.Entries != null && outstandingIpTable.Entries.Any())
                {
                    // Pending keys are matched without regard to case; the complementary filter
                    // below picks up every key not matched here.
                    var updatedEntriesKeys = inputData.Entries.Keys.Where(x => outstandingIpTable.Entries.Keys.Contains(x, StringComparer.OrdinalIgnoreCase));
                    updatedEntries = await UpdateExistingEntries(cid: cid, existingEntriesKeys: updatedEntriesKeys.ToList(), data: inputData, collection: ConfigurationSettings.OutstandingEntriesCollection, removePasswords: removePasswords);

                    var newEntriesKeys = inputData.Entries.Keys.Where(x => !outstandingIpTable.Entries.Keys.Contains(x, StringComparer.OrdinalIgnoreCase));
                    updatedEntries.AddRange(await AddEntriesInOutstandingUpdatesDB(cid: cid, newEntriesKeys: newEntriesKeys.ToList(), data: inputData, collection: ConfigurationSettings.OutstandingEntriesCollection));
                }
                else
                {
                    var newEntriesKeys = inputData.Entries.Keys;
                    var newEntries = await AddEntriesInOutstandingUpdatesDB(cid: cid, newEntriesKeys: newEntriesKeys.ToList(), data: inputData, collection: ConfigurationSettings.OutstandingEntriesCollection);

                    updatedEntries.AddRange(newEntries);
                }
            }
            // UpdateDeletedEntriesInDB reads data.EntriesCurrentKeyList without a null check, so
            // it must only run under this guard.
            if (inputData.EntriesCurrentKeyList != null)
            {
                List<EntryObject> deletedEntries = await UpdateDeletedEntriesInDB(cid: cid, data: inputData, outstandingIpTableV2: outstandingIpTable, removePasswords: removePasswords);
                updatedEntries.AddRange(deletedEntries);
            }

            return outstandingIpTable;
        }

        /// <summary>
        /// Device counterpart of UpdateOutstandingEntriesInDB. It merges known keys, adds new keys
        /// to the device collection, and hard-deletes keys missing from a sent key list. Returns
        /// the device table read before the writes.
        /// </summary>
        private async Task<IpTableV2> UpdateDeviceEntriesInDB(string cid, IpTableV2 inputData)
        {
            IpTableV2 deviceIpTableV2 = new IpTableV2();
            deviceIpTableV2.Entries = GetEntriesFromDB(cid: cid, collectionName: ConfigurationSettings.DeviceEntriesCollection);
            deviceIpTableV2.EntriesCurrentKeyList = deviceIpTableV2.Entries != null && deviceIpTableV2.Entries.Any() ? deviceIpTableV2.Entries.Keys.ToList() : null;
            List<EntryObject> updatedEntries = new List<EntryObject>();

            if (inputData.Entries != null && inputData.Entries.Any())
            {
                if (deviceIpTableV2.Entries != null && deviceIpTableV2.Entries.Any())
                {
                    var updatedEntriesKeys = inputData.Entries.Keys.Where(x => deviceIpTableV2.Entries.Keys.Contains(x, StringComparer.OrdinalIgnoreCase));
                    // removePasswords takes its default of false here, unlike the portal path,
                    // which passes the caller's flag.
                    updatedEntries = await UpdateExistingEntries(cid, existingEntriesKeys: updatedEntriesKeys.ToList(), data: inputData, collection: ConfigurationSettings.DeviceEntriesCollection);

                    var newEntriesKeys = inputData.Entries.Keys.Where(x => !deviceIpTableV2.Entries.Keys.Contains(x, StringComparer.OrdinalIgnoreCase));
                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, newEntriesKeys: newEntriesKeys.ToList(), data: inputData, collectionName: ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                {
                    var newEntriesKeys = inputData.Entries.Keys;
                    var newEntries = await AddEntriesInDeviceDB(cid, newEntriesKeys: newEntriesKeys.ToList(), data: inputData, collectionName: ConfigurationSettings.DeviceEntriesCollection);

                    updatedEntries.AddRange(newEntries);
                }
            }
            if (inputData.EntriesCurrentKeyList != null)
            {
                List<EntryObject> deletedEntries = await DeleteEntriesInDB(cid: cid, data: inputData, deviceIpTableV2: deviceIpTableV2);
                // Removes from the local list any entry whose IpId came back as deleted, comparing
                // IpId with exact case.
                updatedEntries.RemoveAll(x => deletedEntries.Exists(d => d.IpId == x.IpId));
            }


            return deviceIpTableV2;

        }

        /// <summary>
        /// Removes every device-collection entry for the cid and returns those entries as they were
        /// read beforehand, or an empty list if there were none.
        /// </summary>
        private async Task<List<EntryObject>> DeleteAllEntriesFromDeviceDB(string cid)
        {
            List<EntryObject> deletedEntries = new List<EntryObject>();
            var deviceIpTableV2 = new IpTableV2();
            deviceIpTableV2.Entries = GetEntriesFromDB(cid: cid, collectionName: ConfigurationSettings.DeviceEntriesCollection);
            deviceIpTableV2.EntriesCurrentKeyList = deviceIpTableV2.Entries != null && deviceIpTableV2.Entries.Any() ? deviceIpTableV2.Entries.Keys.ToList() : null;
            if (deviceIpTableV2.EntriesCurrentKeyList != null && deviceIpTableV2.EntriesCurrentKeyList.Any())
            {
                // The same key list is passed both as the keys to delete and as the allowed keys,
                // so every stored key passes DeleteEntriesFromDB's membership check.
                await DeleteEntriesFromDB(cid, collection: ConfigurationSettings.DeviceEntriesCollection, deletedEntriesKeys: deviceIpTableV2.EntriesCurrentKeyList, ipTableCurrentKeys: deviceIpTableV2.EntriesCurrentKeyList);
            }
            if (deviceIpTableV2.Entries != null && deviceIpTableV2.Entries.Any())
            {
                foreach (var entry in deviceIpTableV2.Entries)
                {
                    deletedEntries.Add(entry.Value);
                }
            }
            return deletedEntries;
        }

        /// <summary>
        /// Finds the keys the device no longer reports and hard-deletes them. Candidates are every
        /// key in the device collection plus outstanding keys already marked IsDeleted. A candidate
        /// absent from data.EntriesCurrentKeyList (compared without case) is removed from each
        /// collection whose list holds it, so non-tombstone outstanding entries are never removed
        /// here.
        /// </summary>
        private async Task<List<EntryObject>> DeleteEntriesInDB(string cid, IpTableV2 data, IpTableV2 deviceIpTableV2)
        {
            List<string> deviceIpTableCurrentKeys = null;
            List<string> deletedEntriesKeys = null;
            List<EntryObject> deletedEntries = new List<EntryObject>();

            //outstanding ip table deleted entries
            IpTableV2 oustandingUpdatesIpTable = new IpTableV2();
            oustandingUpdatesIpTable.Entries = GetEntriesFromDB(cid: cid, collectionName: ConfigurationSettings.OutstandingEntriesCollection);
            // Only tombstones count from the outstanding side; the list is null when the
            // collection has no entries for the cid.
            List<string> outstandingIpTableDeletedKeys = oustandingUpdatesIpTable.Entries != null && oustandingUpdatesIpTable.Entries.Any() ? oustandingUpdatesIpTable.Entries.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList() : null;

            if (deviceIpTableV2.Entries != null) deviceIpTableCurrentKeys = deviceIpTableV2.Entries.Keys.ToList();

            //get all entries(device entries and oustanding udpates entries) current keys
            List<string> allEntriesCurrentKeys = GetUnionOfCurrentKeys(deviceIpTableCurrentKeys, outstandingIpTableDeletedKeys);

            // For example, device keys [A, B], outstanding tombstone [C] and sent list [A] give
            // the union [A, B, C] and the deleted keys [B, C].
            if (allEntriesCurrentKeys != null) deletedEntriesKeys = allEntriesCurrentKeys.ToList().Where(x => !data.EntriesCurrentKeyList.Contains(x, StringComparer.OrdinalIgnoreCase)).ToList();

            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // In that example B is deleted here because it is a device key; C is skipped
                // because DeleteEntriesFromDB acts only on keys in the list it is given.
                List<EntryObject> deletedEntriesInDeviceDB = await DeleteEntriesFromDB(cid, collection: ConfigurationSettings.DeviceEntriesCollection, deletedEntriesKeys: deletedEntriesKeys, ipTableCurrentKeys: deviceIpTableCurrentKeys);
                // The tombstone list limits this pass, so C is removed from the outstanding
                // collection, while B would be left there even if pending.
                List<EntryObject> deletedEntriesInOustandingDB = await DeleteEntriesFromDB(cid, collection: ConfigurationSettings.OutstandingEntriesCollection, deletedEntriesKeys: deletedEntriesKeys, ipTableCurrentKeys: outstandingIpTableDeletedKeys);
                deletedEntries.AddRange(deletedEntriesInDeviceDB);
                deletedEntries.AddRange(deletedEntriesInOustandingDB);
            }
            return deletedEntries;
        }

        /// <summary>
        /// Portal-side deletion. It unions the key list saved on the device document with the keys
        /// now in the outstanding collection, then removes the keys the portal sent. Each remaining
        /// key is recorded as an IsDeleted entry in the outstanding collection; nothing is removed.
        /// Returns only the entries this call marked or created.
        /// </summary>
        private static async Task<List<EntryObject>> UpdateDeletedEntriesInDB(string cid, IpTableV2 data, IpTableV2 outstandingIpTableV2, bool removePasswords)
        {
            List<string> deviceIpTableCurrentKeys = null;
            List<string> outstandingIpTableCurrentKeys = null;
            List<string> deletedEntriesKeys = null;
            List<EntryObject> deletedEntries = new List<EntryObject>();
            // The device side of the union comes from the key list stored on the device document,
            // not from the device entries collection that DeleteEntriesInDB uses.
            JObject device = DIResolver.DocDB.Get<JObject>("Devices", $"SELECT * FROM c where c.cid ='{EscapeQueryValue(cid)}'").ToList().FirstOrDefault();
            IpTableV2 deviceIpTableV2 = null;
            if (device != null && device.Type != JTokenType.Null)
                deviceIpTableV2 = JsonConvert.DeserializeObject<IpTableV2>(JsonConvert.SerializeObject(device["IpTableV2"]));
            if (deviceIpTableV2 != null && deviceIpTableV2.EntriesCurrentKeyList != null) deviceIpTableCurrentKeys = deviceIpTableV2.EntriesCurrentKeyList.ToList();
            if (outstandingIpTableV2.Entries != null) outstandingIpTableCurrentKeys = outstandingIpTableV2.Entries.Keys.ToList();

            //get all entries(device entries and oustanding udpates entries) current keys
            List<string> allEntriesCurrentKeys = GetUnionOfCurrentKeys(deviceIpTableCurrentKeys, outstandingIpTableCurrentKeys);
            // For example, stored device keys [A, B], outstanding keys [B, C] and portal list [A,
            // C] give the deleted keys [B]; B is pending, so it takes the first branch below.
            if (allEntriesCurrentKeys != null) deletedEntriesKeys = allEntriesCurrentKeys.ToList().Where(x => !data.EntriesCurrentKeyList.Contains(x, StringComparer.OrdinalIgnoreCase)).ToList();

            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                EntryObject updatedDeletedEntry;
                string query;
                foreach (string deletedEntryKey in deletedEntriesKeys)
                {
                    // A key already pending has its outstanding document marked deleted; any other
                    // key gets a new tombstone document.
                    if (outstandingIpTableCurrentKeys != null && outstandingIpTableCurrentKeys.Contains(deletedEntryKey, StringComparer.OrdinalIgnoreCase))
                    {
                        // The query and read sit inside the delegate, so each run of it, including
                        // any repeat by Retry.Do, starts from the document as currently stored.
                        updatedDeletedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                        {
                            query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{nameof(EntryObject)}' and c.IpId='{EscapeQueryValue(deletedEntryKey)}'";
                            EntryObject deletedEntry = DictionaryEntries.GetEntry<EntryObject>(collection: ConfigurationSettings.OutstandingEntriesCollection, query: query);
                            // An entry that is already marked deleted is left alone and yields
                            // null, so it is not added to the result.
                            if (deletedEntry.IsDeleted == false)
                            {
                                deletedEntry.IsDeleted = true;
                                if (removePasswords) deletedEntry = deletedEntry.MaskPassword<EntryObject>(DIResolver.Log);
                                await DictionaryEntries.UpsertEntryIfNotModified(collection: ConfigurationSettings.OutstandingEntriesCollection, entry: deletedEntry);
                                return deletedEntry;
                            }
                            return null;
                        });
                        if (updatedDeletedEntry != null) deletedEntries.Add(updatedDeletedEntry);
                    }
                    else
                    {
                        // The tombstone carries only IpId and IsDeleted. Its id reuses that of the
                        // device-collection document with the same IpId when one exists, so both
                        // collections refer to the entry by one id.
                        EntryObject deleteEntry = new EntryObject();
                        deleteEntry.IpId = deletedEntryKey;
                        deleteEntry.IsDeleted = true;

                        query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{nameof(EntryObject)}' and c.IpId='{EscapeQueryValue(deletedEntryKey)}'";
                        EntryObject existingentry = DictionaryEntries.GetEntry<EntryObject>(collection: ConfigurationSettings.DeviceEntriesCollection, query: query);
                        if (existingentry != null) deleteEntry.id = existingentry.id;
                        else deleteEntry.id = Guid.NewGuid();

                        DictionaryEntries.SetEntryMetadata<EntryObject>(cid, deleteEntry);
                        await DictionaryEntries.UpsertEntryIfNotModified(collection: ConfigurationSettings.OutstandingEntriesCollection, entry: deleteEntry);
                        deletedEntries.Add(deleteEntry);
                    }
                }
            }
            return deletedEntries;
        }

        /// <summary>
        /// Returns the de-duplicated union when both lists exist, the single non-null list itself
        /// when only one does, and null when both are null. Union compares with case, so [A, b] and
        /// [B, C] give [A, b, B, C].
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceIpTableV2CurrentKeys, List<string> outstandingIpTableV2CurrentKeys)
        {
            List<string> allEntriesKeys = null;
            if (deviceIpTableV2CurrentKeys != null && outstandingIpTableV2CurrentKeys != null) allEntriesKeys = deviceIpTableV2CurrentKeys.Union(outstandingIpTableV2CurrentKeys).ToList();
            else if (deviceIpTableV2CurrentKeys != null) allEntriesKeys = deviceIpTableV2CurrentKeys;
            else if (outstandingIpTableV2CurrentKeys != null) allEntriesKeys = outstandingIpTableV2CurrentKeys;
            return allEntriesKeys;
        }

        /// <summary>
        /// For each key, re-reads the stored entry, merges the incoming entry onto it with
        /// DocumentMerge in SetPartial mode, and upserts the result inside Retry.Do. Returns the
        /// merged entries in key order.
        /// </summary>
        private static async Task<List<EntryObject>> UpdateExistingEntries(string cid, List<string> existingEntriesKeys, IpTableV2 data, string collection, bool removePasswords = false)
        {
            string query;
            List<EntryObject> updatedEntries = new List<EntryObject>();

            foreach (string key in existingEntriesKeys)
            {
                EntryObject updatedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{nameof(EntryObject)}' and c.IpId='{EscapeQueryValue(key)}'";
                    EntryObject dbEntry = DictionaryEntries.GetEntry<EntryObject>(collection: collection, query: query);
                    EntryObject updatedDictionaryEntry = DocumentMerge.Merge<EntryObject>(dbEntry,
                                                                          data.Entries[key],
                                                                          "",
                                                                          DeviceOperation.OperationEnum.SetPartial,
                                                                          DIResolver.Log,
                                                                          removePasswords);
                    dbEntry = updatedDictionaryEntry;
                    // Clearing IsDeleted brings back an entry that had been written as a
                    // tombstone.
                    dbEntry.IsDeleted = false;
                    await DictionaryEntries.UpsertEntryIfNotModified(collection: collection, entry: dbEntry);
                    return dbEntry;
                });
                updatedEntries.Add(updatedEntry);
            }
            return updatedEntries;
        }


        /// <summary>
        /// Replaces each stored entry with the incoming one rather than merging them; only id and
        /// ETag come from the stored document.
        /// </summary>
        private static async Task<List<EntryObject>> ReplaceExistingEntriesInDB(string cid, List<string> existingEntriesKeys, IpTableV2 data, string collection)
        {
            string query;
            List<EntryObject> updatedEntries = new List<EntryObject>();

            foreach (string key in existingEntriesKeys)
            {
                EntryObject replacedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    EntryObject replaceEntry = new EntryObject();
                    // This is the incoming EntryObject itself, so the metadata, id and ETag set
                    // below also show up in data.Entries.
                    replaceEntry = data.Entries[key];
                    DictionaryEntries.SetEntryMetadata<EntryObject>(cid, replaceEntry);

                    query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{nameof(EntryObject)}' and c.IpId='{EscapeQueryValue(key)}'";
                    EntryObject dbEntry = DictionaryEntries.GetEntry<EntryObject>(collection: collection, query: query);
                    replaceEntry.id = dbEntry.id;

                    replaceEntry.IsDeleted = false;
                    // The stored ETag is carried over so the conditional upsert is checked against
                    // the version just read.
                    replaceEntry.ETag = dbEntry.ETag;
                    await DictionaryEntries.UpsertEntryIfNotModified(collection, replaceEntry);
                    return replaceEntry;
                });
                updatedEntries.Add(replacedEntry);
            }
            return updatedEntries;
        }

        /// <summary>
        /// Adds entries to the outstanding collection. If the device collection holds the same
        /// IpId, its id is reused so both documents share one id; otherwise a new Guid is assigned.
        /// The incoming EntryObject instances are changed in place and returned.
        /// </summary>
        private static async Task<List<EntryObject>> AddEntriesInOutstandingUpdatesDB(string cid, IEnumerable<string> newEntriesKeys, IpTableV2 data, string collection)
        {
            List<EntryObject> newEntries = new List<EntryObject>();

            foreach (string key in newEntriesKeys)
            {
                string query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{nameof(EntryObject)}' and c.IpId='{EscapeQueryValue(key)}'";
                // The id is looked up in the device collection even though the write goes to the
                // collection passed in.
                EntryObject existingEntry = DictionaryEntries.GetEntry<EntryObject>(collection: ConfigurationSettings.DeviceEntriesCollection, query: query);
                EntryObject newEntry = data.Entries[key];
                if (existingEntry != null) newEntry.id = existingEntry.id;
                else newEntry.id = Guid.NewGuid();

                DictionaryEntries.SetEntryMetadata<EntryObject>(cid, newEntry);
                newEntry.IsDeleted = false;
                newEntries.Add(newEntry);

                await DictionaryEntries.UpsertEntryIfNotModified(collection, newEntry);
            }
            return newEntries;
        }

        /// <summary>
        /// Mirror of AddEntriesInOutstandingUpdatesDB for the device side. The id is borrowed from
        /// an outstanding entry with the same IpId, or else a new Guid is assigned, before
        /// upserting into collectionName.
        /// </summary>
        private static async Task<List<EntryObject>> AddEntriesInDeviceDB(string cid, IEnumerable<string> newEntriesKeys, IpTableV2 data, string collectionName)
        {
            List<EntryObject> newEntries = new List<EntryObject>();
            foreach (string key in newEntriesKeys)
            {
                string query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{nameof(EntryObject)}' and c.IpId='{EscapeQueryValue(key)}'";
                EntryObject existingentry = DictionaryEntries.GetEntry<EntryObject>(collection: ConfigurationSettings.OutstandingEntriesCollection, query: query);
                EntryObject newEntry = data.Entries[key];
                if (existingentry != null) newEntry.id = existingentry.id;
                else newEntry.id = Guid.NewGuid();

                DictionaryEntries.SetEntryMetadata<EntryObject>(cid, newEntry);
                newEntry.IsDeleted = false;
                newEntries.Add(newEntry);
                await DictionaryEntries.UpsertEntryIfNotModified(collectionName, newEntry);
            }
            return newEntries;
        }

        /// <summary>
        /// Deletes each key that also appears in ipTableCurrentKeys (compared without case) and
        /// skips other keys and keys with no stored document. A null ipTableCurrentKeys deletes
        /// nothing. Returns the documents as read before deletion.
        /// </summary>
        private static async Task<List<EntryObject>> DeleteEntriesFromDB(string cid, string collection, List<string> deletedEntriesKeys, List<string> ipTableCurrentKeys)
        {
            List<EntryObject> deletedEntries = new List<EntryObject>();
            string query;
            foreach (string deletedEntryKey in deletedEntriesKeys)
            {
                query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{nameof(EntryObject)}' and c.IpId='{EscapeQueryValue(deletedEntryKey)}'";
                if (ipTableCurrentKeys != null && ipTableCurrentKeys.Contains(deletedEntryKey, StringComparer.OrdinalIgnoreCase))
                {
                    EntryObject deletedEntry = DictionaryEntries.GetEntry<EntryObject>(collection: collection, query: query);
                    if (deletedEntry != null)
                    {
                        await DictionaryEntries.DeleteEntry(deletedEntry.id.ToString(), collection, cid);
                        deletedEntries.Add(deletedEntry);
                    }
                }
            }
            return deletedEntries;
        }

        /// <summary>
        /// Escapes a value for a single-quoted query literal. Backslashes are doubled first and
        /// quotes get a backslash second; the reverse order would double the backslashes just
        /// added. For example, it's becomes it\'s and a\b becomes a\\b; null stays null.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Creates a new document for every entry, with a fresh Guid id, the given cid,
        /// PropertyType EntryObject and IsDeleted false. Any exception yields false, and documents
        /// created before the failure stay in the collection.
        /// </summary>
        private async Task<bool> AddDictionaryEntriesInDB(string cid, IpTableV2 ipTableV2, string collectionName)
        {
            bool success = false;
            try
            {
                Dictionary<string, EntryObject>.ValueCollection newEntries = ipTableV2.Entries.Values;
                foreach (EntryObject entry in newEntries)
                {
                    entry.id = Guid.NewGuid();
                    entry.cid = cid;
                    entry.PropertyType = nameof(EntryObject);
                    entry.IsDeleted = false;
                    EntryObject newDBEntry = await DIResolver.DocDB.Create<EntryObject>(collectionName, entry);
                }
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }
        /// <summary>
        /// With fullDelete false, each entry is kept but marked IsDeleted and written back
        /// conditionally by id; with fullDelete true, each document is removed by id. An exception
        /// yields false after earlier entries have already changed.
        /// </summary>
        private async Task<bool> DeleteDictionaryEntriesInDB(string cid, IpTableV2 ipTableV2, string collectionName, bool fullDelete)
        {
            bool success = false;
            try
            {
                Dictionary<string, EntryObject>.ValueCollection deleteEntries = ipTableV2.Entries.Values;
                foreach (EntryObject entry in deleteEntries)
                {
                    if (!fullDelete)
                    {
                        entry.IsDeleted = true;
                        await DIResolver.DocDB.UpdateIfNotModified<EntryObject>(entry.id.ToString(), collectionName, entry);
                    }
                    else
                    {
                        await DIResolver.DocDB.Delete(entry.id.ToString(), collectionName, null);
                    }
                }
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Same steps as AddDictionaryEntriesInDB: every entry is created as a new document with a
        /// fresh id, and no existing document is updated.
        /// </summary>
        private async Task<bool> UpdateDictionaryEntriesInDB(string cid, IpTableV2 ipTableV2, string collectionName)
        {
            bool success = false;
            try
            {
                Dictionary<string, EntryObject>.ValueCollection newEntries = ipTableV2.Entries.Values;
                foreach (EntryObject entry in newEntries)
                {
                    entry.id = Guid.NewGuid();
                    entry.cid = cid;
                    entry.PropertyType = nameof(EntryObject);
                    entry.IsDeleted = false;
                    EntryObject newDBEntry = await DIResolver.DocDB.Create<EntryObject>(collectionName, entry);
                }
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }
    }
}
