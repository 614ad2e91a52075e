/*
 * Keeps a device's IP table in step with two stores of per-entry documents: one collection of
 * entries confirmed by the device and one of outstanding updates that have not yet reached the
 * device. Each entry is a separate ClientIpTableEntry document, found by cid, by PropertyType
 * equal to the class name, and by IpId; in memory the entries sit in a dictionary keyed by IpId,
 * next to EntriesCurrentKeyList. Portal updates merge into the outstanding collection and
 * soft-delete missing keys there, while device updates write to the device collection and
 * hard-delete. Most public methods return the IP table with Entries removed, because the entries
 * live in their own documents.
 */
using Crestron.Component.Models;
using Crestron.Utilities.DictionaryComponents.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    /// <summary>
    /// Ip Table Processor Class
    /// </summary>
    public class IpTableProcessor
    {
        /// <summary>
        /// Retry count and interval are read from configuration once, when the type is first used;
        /// the interval is later passed to TimeSpan.FromSeconds, so it is in seconds. Both are
        /// shared by every retried read-modify-write below.
        /// </summary>
        private static int _retryCount = Convert.ToInt32(DIResolver.Config["OperationRetryCount"]);
        private static int _retryInterval = Convert.ToInt32(DIResolver.Config["OperationRetryInterval"]);

        /// <summary>
        /// Build Iptable From DB
        /// </summary>
        /// <param name="cid"></param>
        public IpTable BuildFromDatabase(string cid)
            {
                // The table itself comes from the IpTable property of the device document in the
                // Devices collection; when no document matches, an empty IpTable is used, so the
                // method never returns null.
                var ipTable = DIResolver.DocDB.Get<IpTable>("Devices", $"select value c.IpTable from c where c.cid = '{EscapeQueryValue(cid)}'").AsEnumerable().FirstOrDefault() ?? new IpTable();
                var query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{typeof(ClientIpTableEntry).Name}'";
                // Entries come from the device entries collection only, not the outstanding one,
                // so this table shows what the device has confirmed.
                var entries = DictionaryEntries.GetEntries<ClientIpTableEntry>(ConfigurationSettings.DeviceEntriesCollection, query);
                // Build the dictionary from the list of entries
                var constituentsEntryDictionary = new GenericDictionary<string, ClientIpTableEntry>();
                foreach (var entry in entries)
                {
                    // Entries with a null or empty IpId are skipped, because the IpId is the
                    // dictionary key and also the value used to look an entry up again.
                    if(!string.IsNullOrEmpty(entry.IpId))
                        constituentsEntryDictionary.Add(entry.IpId, entry);
                }
                // Associate newly constructed dictionary to the component
                ipTable.Entries = constituentsEntryDictionary;
                // The key list is always set here, even as an empty list when no entries were
                // found. The other builders below set it to null in that case.
                ipTable.EntriesCurrentKeyList = ipTable.Entries.Select(x => x.Key).ToList();
                return ipTable;
            }
    /// <summary>
        /// Get Ip Table Entries
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromOutstandingDB(string cid) 
        {
            // Reads the outstanding entries for the cid and returns them as a JObject.
            // EntriesCurrentKeyList is left unset, so only the pending entry bodies are reported.
            IpTable ipTableEntries = new IpTable();
            try
            {
                ipTableEntries.Entries = this.GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while getting component IpTable from outstandingupdates DB", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                // The error is logged with the cid and then passed on, so the caller still sees
                // the failure.
                throw ex;
            }
            // When nothing is outstanding, GetEntriesFromDB returns null, so Entries in the result
            // is null rather than an empty object.
            var response = JObject.FromObject(ipTableEntries);
            return response;
        }

        /// <summary>
        /// Get Ip Table Entries New
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            // Same result as GetComponentEntriesFromOutstandingDB, but it works on entry documents
            // the caller has already loaded instead of querying the store. Documents whose
            // PropertyType does not match are dropped by GetEntriesFromDBNew.
            IpTable ipTableEntries = new IpTable();
            try
            {
                ipTableEntries.Entries = this.GetEntriesFromDBNew(outstandingEntries);
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while getting component IpTable from outstandingupdates DB", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = JObject.FromObject(ipTableEntries);
            return response;
        }

        /// <summary>
        /// Get Ip Table Entries From Device DB New
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            // Builds the device-side view from entry documents the caller has already loaded, so
            // no store query runs here.
            IpTable ipTableEntries = new IpTable();
            try
            {
                ipTableEntries.Entries = this.GetEntriesFromDBNew(deviceEntries);
                // The key list mirrors the dictionary keys and is null, not empty, when no
                // matching entries were found.
                ipTableEntries.EntriesCurrentKeyList = ipTableEntries.Entries != null && ipTableEntries.Entries.Any() ? ipTableEntries.Entries.Keys.ToList() : null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while getting component IpTable from Device DB", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = JObject.FromObject(ipTableEntries);
            return response;
        }

        /// <summary>
        /// Get Ip Table Entries From Device DB
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            // Queries the device entries collection directly and returns both the entries and
            // their key list, for example keys ["1","2"] when entries with IpId "1" and "2" are
            // stored.
            IpTable ipTableEntries = new IpTable();
            try
            {
                ipTableEntries.Entries = this.GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
                // A null or empty dictionary gives a null key list, so callers can't tell "no
                // entries" from "no list".
                ipTableEntries.EntriesCurrentKeyList = ipTableEntries.Entries != null && ipTableEntries.Entries.Any() ? ipTableEntries.Entries.Keys.ToList() : null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while getting component IpTable from Device DB", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = JObject.FromObject(ipTableEntries);
            return response;
        }

        /// <summary>
        /// Set Entries Current Keys
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            // Rebuilds EntriesCurrentKeyList from the Entries the component already carries. It
            // does not read the store.
            IpTable componentObject = null;
            try
            {
                // A null reference or a JSON null token is passed back unchanged rather than
                // treated as an error.
                if (component == null || component.Type == JTokenType.Null)
                    return component;

                // The JObject is turned into an IpTable by serializing to text and parsing again,
                // so its JSON must match the IpTable model.
                componentObject = JsonConvert.DeserializeObject<IpTable>(component.ToString());
                // Entries with keys "A" and "B" give the key list ["A","B"]. When Entries is
                // missing, the list is cleared to null.
                componentObject.EntriesCurrentKeyList = componentObject.Entries != null ? componentObject.Entries.Keys.ToList() : null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while SetEntriesCurrentKeys for component IpTable {JsonConvert.SerializeObject(component)}");
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            return JObject.FromObject(componentObject);
        }


        /// <summary>
        /// Remove dictionary entries
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            // Strips both Entries and EntriesCurrentKeyList, leaving only the table's other
            // properties. Null input is returned as is.
            if (component == null || component.Type == JTokenType.Null)
                return component;

            IpTable componentObject = null;
            try
            {
                // Any deserialization failure is logged with the component text and rethrown, so
                // callers never receive a partial result.
                componentObject = JsonConvert.DeserializeObject<IpTable>(component.ToString());
                componentObject.Entries = null;
                componentObject.EntriesCurrentKeyList = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while RemoveDictionaryEntries from component IpTable {component.ToString()}");
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            // componentObject is always assigned once the try block finishes, so this returns the
            // stripped table.
            return componentObject != null ? JObject.FromObject(componentObject) : null;
        }
        #region State Update Methods
        /// <summary>
        /// Update Component From Portal
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="updatedComponent"></param>
        /// <returns></returns>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            // Stores a portal edit: entry changes go into the outstanding updates collection, and
            // the rest of the table is returned without its entries.
            IpTable updatedIpTable = null;
            try
            {
                // select the IPtable object from the source.
                 updatedIpTable = JsonConvert.DeserializeObject<IpTable>(updatedComponent.ToString());
                // When the portal sends neither entries nor a key list, there is nothing to store
                // per entry, and the original JObject is returned untouched.
                if (updatedIpTable.Entries == null && updatedIpTable.EntriesCurrentKeyList == null)
                    return updatedComponent;
                else
                {
                    // Merges changed entries, adds new ones and soft-deletes removed keys in the
                    // outstanding collection. removePasswords is passed on to the merge of
                    // existing entries.
                    IpTable outstandingIpTable = await UpdateOutstandingEntriesInDB(cid, updatedIpTable, removePasswords);
                    // Both entry fields are cleared after the write, so the returned table carries
                    // none of the per-entry data already saved in separate documents.
                    updatedIpTable.Entries = null;
                    updatedIpTable.EntriesCurrentKeyList = null;
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating component IpTable from Portal : {updatedComponent.ToString()} from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = updatedIpTable != null ? JObject.FromObject(updatedIpTable) : null;
            return response;
        }

        /// <summary>
        /// Update Component From Device
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="ipTableJObject"></param>
        /// <returns></returns>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject ipTableJObject)
        {
            IpTable updatedIpTable = null;
            try
            {
                // select the IPtable object from the source.
                if (ipTableJObject != null && ipTableJObject.Type != JTokenType.Null)
                {
                    // A null or JSON-null input skips all writes and makes the method return null.
                    updatedIpTable = JsonConvert.DeserializeObject<IpTable>(ipTableJObject.ToString());

                    // Entries are written when either field is present. With only a key list, no
                    // entries are added, but keys missing from the list are still hard-deleted
                    // from the device collection.
                    if (updatedIpTable.EntriesCurrentKeyList != null || updatedIpTable.Entries != null)
                    {
                        await UpdateDeviceEntriesInDB(cid, updatedIpTable);
                    }
                    // Only Entries is cleared; the key list the device reported stays in the
                    // returned table.
                    updatedIpTable.Entries = null;
                }
      
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating component IpTable from Device: {ipTableJObject.ToString()} from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            // Null is returned only when the input was null or a JSON null.
            var response = updatedIpTable != null ? JObject.FromObject(updatedIpTable) : null;
            return response;
        }

        /// <summary>
        /// Set Entries Keys From Device DB
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="ipTableJObject"></param>
        /// <returns></returns>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject ipTableJObject)
        {
            // Replaces the table's key list with the IpIds stored in the device entries
            // collection, ignoring any key list the input carried. A null input starts from an
            // empty IpTable, so a result is always returned.
            IpTable UpdatedIpTable = null;
            try
            {
                // select the Ip table object from the source.
                if (ipTableJObject != null && ipTableJObject.Type != JTokenType.Null)
                    UpdatedIpTable = JsonConvert.DeserializeObject<IpTable>(ipTableJObject.ToString());
                else
                    UpdatedIpTable = new IpTable();

                // Reads the stored entries, not the input's Entries, so the key list reflects what
                // the device collection holds.
                var DeviceIpTable = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);

                // With stored IpIds "1" and "3", the key list becomes ["1","3"]; with none stored,
                // it becomes null.
                UpdatedIpTable.EntriesCurrentKeyList= DeviceIpTable != null && DeviceIpTable.Any() ? DeviceIpTable.Keys.ToList() : null;

                // Entries is cleared so the returned table carries only the key list.
                UpdatedIpTable.Entries = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating component IpTable from Device: {ipTableJObject.ToString()} from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = UpdatedIpTable != null ? JObject.FromObject(UpdatedIpTable) : null;
            return response;
        }

        /// <summary>
        /// Update Full Component From Device
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="ipTableJObject"></param>
        /// <returns></returns>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject ipTableJObject)
        {
            // Treats the device's report as the complete table: the device collection ends up
            // holding exactly the reported entries, or nothing at all.
            IpTable UpdatedIpTable = null;
            try
            {
                // select the Ip table object from the source.
                if (ipTableJObject == null || ipTableJObject.Type == JTokenType.Null)
                {
                    // A missing table means the device has no IP table, so every stored device
                    // entry for the cid is hard-deleted and the method returns null.
                    await DeleteAllEntriesFromDeviceDB(cid);
                }
                else if (ipTableJObject != null && ipTableJObject.Type != JTokenType.Null)
                {
                    UpdatedIpTable = ipTableJObject.ToObject<IpTable>();
                    // When either Entries or the key list is missing, the report can't be matched
                    // key by key, so all stored device entries are removed instead of being
                    // replaced.
                    if (UpdatedIpTable.Entries == null || UpdatedIpTable.EntriesCurrentKeyList == null)
                        await DeleteAllEntriesFromDeviceDB(cid);
                    else
                        await ReplaceDeviceEntriesInDB(cid, UpdatedIpTable);

                    // Entries is cleared after the write; the reported key list stays in the
                    // response.
                    UpdatedIpTable.Entries = null;
                }


            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating Full component IpTable from Device : {ipTableJObject.ToString()} from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            // The result is null only in the branch where the input itself was null or a JSON
            // null.
            var response = UpdatedIpTable != null ? JObject.FromObject(UpdatedIpTable) : null;
            return response;
        }


        /// <summary>
        /// Delete Outstanding Updates Entries
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public async Task<bool> DeleteOutstandinUpdatesEntries(string cid)
        {
            // Hard-deletes every outstanding entry for the cid, including ones already marked
            // IsDeleted, since GetEntriesFromDB does not filter on that flag.
            GenericDictionary<string, ClientIpTableEntry> entries = this.GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            if (entries != null)
            {
                // Each entry is deleted by its document id, so the IpId key is used only to walk
                // the dictionary.
                foreach (KeyValuePair<string, ClientIpTableEntry> entry in entries)
                    await DictionaryEntries.DeleteEntry(entry.Value.id.ToString(), ConfigurationSettings.OutstandingEntriesCollection, cid);
            }
            // The method returns true whenever it ends normally, whether there were entries to
            // delete or not; an error in a delete call is raised to the caller instead.
            return true;
        }
        #endregion UpdateState

        #region Private Methods
        /// <summary>
        /// Full replacement in the device collection. IpIds already stored are overwritten with the
        /// incoming document, IpIds not yet stored are added, and stored IpIds missing from the
        /// incoming key list are hard-deleted.
        /// </summary>
        private async Task<IpTable> ReplaceDeviceEntriesInDB(string cid, IpTable inputData)
        {
            IpTable deviceIpTable = new IpTable();
            // The stored entries are read once before any write, and the new and existing key sets
            // are split against this snapshot.
            deviceIpTable.Entries = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceIpTable.EntriesCurrentKeyList = deviceIpTable.Entries != null && deviceIpTable.Entries.Any() ? deviceIpTable.Entries.Keys.ToList() : null;

            // Keep track of the updated entries as we move through updation of the entities.
            List<ClientIpTableEntry> updatedEntries = new List<ClientIpTableEntry>();

            // Iptable Entries
            if (inputData.Entries != null && inputData.Entries.Any())
            {
                if (deviceIpTable.Entries != null && deviceIpTable.Entries.Any())
                {
                    // Keys present both in the input and in the store are the ones to overwrite.
                    // With incoming {A,B} and stored {B,C}, this gives {B}.
                    var updatedEntriesKeys = inputData.Entries.Keys.Where(x => deviceIpTable.Entries.Keys.Contains(x));

                    // Update Existing entries
                    updatedEntries = await ReplaceExistingEntriesInDB(cid, updatedEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);

                    // Keys from the input that are not in the store are created. In the same
                    // example this gives {A}; C is left for the deletion step.
                    var newEntriesKeys = inputData.Entries.Keys.Where(x => !deviceIpTable.Entries.Keys.Contains(x));

                    //Update new Entries
                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                {
                    // When nothing is stored yet, every incoming entry is new.
                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, inputData.Entries.Keys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
            }

            // Deletion needs the incoming key list to decide what is gone. Without it, no stored
            // entry is removed.
            if (inputData.EntriesCurrentKeyList != null)
            {
                var deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceIpTable);
                updatedEntries.AddRange(deletedEntries);
            }

            // The returned table is the snapshot read before the writes, not the state after them.
            return deviceIpTable;
    }
        /// <summary>
        /// Turns entry documents the caller has already loaded into the IpId-keyed dictionary. It
        /// returns null, not an empty dictionary, when the input is empty or no document has
        /// PropertyType "ClientIpTableEntry".
        /// </summary>
        private GenericDictionary<string, ClientIpTableEntry> GetEntriesFromDBNew(List<JObject> entries)
        {
            if (entries != null && entries.Count > 0)
            {
                // Documents with no PropertyType token, or with another type, are dropped, so a
                // mixed list of dictionary entries can be passed in.
                var filtered = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(ClientIpTableEntry).Name);
                if (filtered != null && filtered.Any())
                {
                    // The filtered documents are serialized and parsed again as typed entries; the
                    // Where query is enumerated again at this point.
                    var Iptable = JsonConvert.DeserializeObject<List<ClientIpTableEntry>>(JsonConvert.SerializeObject(filtered));
                  
                    // Build the dictionary from the list of entries
                    var constituentsEntryDictionary = new GenericDictionary<string, ClientIpTableEntry>();
                    // As in the other builders, entries without an IpId are left out of the
                    // dictionary.
                    foreach (var entry in Iptable)
                    {
                        if (!string.IsNullOrEmpty(entry.IpId))
                            constituentsEntryDictionary.Add(entry.IpId, entry);
                    }
                    return constituentsEntryDictionary;

                }
            }
            // Returns null both for empty input and when filtering left nothing.
            return null;
        }

        /// <summary>
        /// Loads every ClientIpTableEntry document for the cid from the named collection and keys
        /// it by IpId. It returns null when nothing matches, so callers check for null as well as
        /// for an empty dictionary.
        /// </summary>
        private GenericDictionary<string, ClientIpTableEntry> GetEntriesFromDB(string cid, string collectionName)
        {

            // Retrieve the document using the DocumentClient.
            var query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{typeof(ClientIpTableEntry).Name}'";
            // The cid is escaped before it goes into the query text, so a quote in it can't end
            // the string literal.
            List<ClientIpTableEntry> entries = DictionaryEntries.GetEntries<ClientIpTableEntry>(collectionName, query);
            if (entries != null && entries.Any())
            {
                // Build the dictionary from the list of entries
                var constituentsEntryDictionary = new GenericDictionary<string, ClientIpTableEntry>();
                foreach (var entry in entries)
                {
                    // Entries without an IpId are kept out of the dictionary, because they could
                    // never be found again by IpId.
                    if (!string.IsNullOrEmpty(entry.IpId))
                        constituentsEntryDictionary.Add(entry.IpId, entry);
                }
                // The result may hold fewer items than the query returned when some entries had no
                // IpId.
                return constituentsEntryDictionary;
            }
            else
                return null;
        }

        /// <summary>
        /// Applies a portal change to the outstanding updates collection. Existing keys are merged
        /// instead of replaced, new keys are added, and keys dropped from the incoming list get
        /// IsDeleted set rather than being removed.
        /// </summary>
        private async Task<IpTable> UpdateOutstandingEntriesInDB(string cid, IpTable inputData, bool removePasswords)
        {
            IpTable outstandingIpTable = new IpTable();
            // The snapshot of outstanding entries is taken before any write and decides which keys
            // are existing and which are new.
            outstandingIpTable.Entries = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            outstandingIpTable.EntriesCurrentKeyList = outstandingIpTable.Entries != null && outstandingIpTable.Entries.Any() ? outstandingIpTable.Entries.Select(x => x.Key).ToList() : null;


            // Keep track of the updated entries as we move through updation of the entities.
            List<ClientIpTableEntry> updatedEntries = new List<ClientIpTableEntry>();

            // Iptable Entries
            if (inputData.Entries != null && inputData.Entries.Any())
            {
                if (outstandingIpTable.Entries != null && outstandingIpTable.Entries.Any())
                {
                    // IpIds already outstanding are merged field by field with SetPartial, so
                    // fields the portal left out keep their stored values.
                    var updatedEntriesKeys = inputData.Entries.Keys.Where(x => outstandingIpTable.Entries.Keys.Contains(x));

                    // Update Existing entries
                    updatedEntries = await UpdateExistingEntries(cid, updatedEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection, removePasswords);

                    // The remaining incoming IpIds are written as new outstanding entries, reusing
                    // the document id of any device entry with the same IpId.
                    var newEntriesKeys = inputData.Entries.Keys.Where(x => !outstandingIpTable.Entries.Keys.Contains(x));

                    //Update new Entries
                    updatedEntries.AddRange(await AddEntriesInOutstandingUpdatesDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection));
                }
                else
                {
                    // When nothing is outstanding yet, every incoming entry counts as new.
                    var newEntriesKeys = inputData.Entries.Keys;
                    var newEntries = await AddEntriesInOutstandingUpdatesDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection);
                    updatedEntries.AddRange(newEntries);
                }
            }

            // Soft deletion runs only when the portal sent a key list; the keys it compares
            // against also include the key list stored on the device document.
            if (inputData.EntriesCurrentKeyList != null)
            {
                var deletedEntries = await UpdateDeletedEntriesInDB(cid, inputData, outstandingIpTable);
                updatedEntries.AddRange(deletedEntries);
            }

            // Returns the outstanding snapshot taken before the writes.
            return outstandingIpTable;
        }

        /// <summary>
        /// Applies a device report to the device entries collection. Existing keys are merged with
        /// SetPartial and no password removal, new keys are added, and keys missing from the
        /// incoming list are hard-deleted, including soft-deleted keys in the outstanding
        /// collection.
        /// </summary>
        private async Task<IpTable> UpdateDeviceEntriesInDB(string cid, IpTable inputData)
        {
            IpTable deviceIpTable = new IpTable();
            deviceIpTable.Entries = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceIpTable.EntriesCurrentKeyList = deviceIpTable.Entries != null && deviceIpTable.Entries.Any() ? deviceIpTable.Entries.Keys.ToList() : null;

            // Keep track of the updated entries as we move through updation of the entities.
            List<ClientIpTableEntry> updatedEntries = new List<ClientIpTableEntry>();

            // Iptable Entries
            if (inputData.Entries != null && inputData.Entries.Any())
            {
                if (deviceIpTable.Entries != null && deviceIpTable.Entries.Any())
                {
                    // With incoming {1,2} and stored {2,3}, key 2 is merged here, key 1 is added
                    // next, and key 3 is deleted later if the key list leaves it out.
                    var updatedEntriesKeys = inputData.Entries.Keys.Where(x => deviceIpTable.Entries.Keys.Contains(x));

                    // Update Existing entries
                    updatedEntries = await UpdateExistingEntries(cid, updatedEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection, false);

                    var newEntriesKeys = inputData.Entries.Keys.Where(x => !deviceIpTable.Entries.Keys.Contains(x));

                    //Update new Entries
                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                {
                    // When the device collection is empty for this cid, all incoming keys are
                    // added.
                    var newEntriesKeys = inputData.Entries.Keys;
                    var newEntries = await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    updatedEntries.AddRange(newEntries);
                }
            }

            // Without a key list from the device, nothing is deleted, so a partial report only
            // adds and updates entries.
            if (inputData.EntriesCurrentKeyList != null)
            {
                // Keys that are neither in the device collection nor soft-deleted in the
                // outstanding collection are ignored by the delete step.
                var deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceIpTable);
                //drop the entries that are deleted from device
                updatedEntries.RemoveAll(x => deletedEntries.Exists(d => d.IpId == x.IpId));
            }

            // Returns the device snapshot taken before the writes.
            return deviceIpTable;
        }

        /// <summary>
        /// Hard-deletes every ClientIpTableEntry for the cid in the device collection. The
        /// outstanding collection is not touched.
        /// </summary>
        private async Task<List<ClientIpTableEntry>> DeleteAllEntriesFromDeviceDB(string cid)
        {
            List<ClientIpTableEntry> deletedEntries = new List<ClientIpTableEntry>();
            IpTable deviceIpTable = new IpTable();
            deviceIpTable.Entries = this.GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceIpTable.EntriesCurrentKeyList = deviceIpTable.Entries != null && deviceIpTable.Entries.Any() ? deviceIpTable.Entries.Keys.ToList() : null;

            // The key list is passed as both the keys to delete and the allowed keys, so every
            // stored IpId passes the membership check in DeleteEntriesFromDB.
            if (deviceIpTable.EntriesCurrentKeyList != null && deviceIpTable.EntriesCurrentKeyList.Any())
            {
                //Delete Existing entries in device db
                await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deviceIpTable.EntriesCurrentKeyList, deviceIpTable.EntriesCurrentKeyList);
            }
            // The returned list is built from the entries as read before deletion, so it lists
            // them even though they are gone from the store.
            if (deviceIpTable.Entries != null && deviceIpTable.Entries.Any())
            {
                foreach (KeyValuePair<string, ClientIpTableEntry> entry in deviceIpTable.Entries)
                {
                    deletedEntries.Add(entry.Value);
                }
            }

            // The list is empty when nothing was stored.
            return deletedEntries;
        }

        /// <summary>
        /// Decides which keys the device has dropped and hard-deletes them. The candidates are the
        /// stored device IpIds plus outstanding IpIds already marked IsDeleted; any candidate
        /// missing from data.EntriesCurrentKeyList is removed. The key list must be non-null, which
        /// both callers check first.
        /// </summary>
        private async Task<List<ClientIpTableEntry>> DeleteEntriesInDB(string cid, IpTable data, IpTable deviceIpTable)
        {
            List<string> deviceIpTableCurrentKeys = null;
            List<string> deletedEntriesKeys = null;
            List<ClientIpTableEntry> deletedEntries = new List<ClientIpTableEntry>();

            IpTable oustandingUpdatesIpTable = new IpTable();
            oustandingUpdatesIpTable.Entries = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);

            // Only outstanding entries flagged IsDeleted count here, so pending additions or edits
            // not yet on the device are never removed by a device report.
            List<string> outstandingIpTableDeletedKeys = oustandingUpdatesIpTable.Entries != null && oustandingUpdatesIpTable.Entries.Any() ? oustandingUpdatesIpTable.Entries.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList() : null;
            if (deviceIpTable.Entries != null)
                deviceIpTableCurrentKeys = deviceIpTable.Entries.Keys.ToList();

            // Device {A,B} and soft-deleted outstanding {C} give candidates {A,B,C}. An incoming
            // list {A} then marks B and C for deletion.
            var allEntriesCurrentKeys = GetUnionOfCurrentKeys(deviceIpTableCurrentKeys, outstandingIpTableDeletedKeys);

            // When both sources are empty the union is null, no keys are chosen, and nothing is
            // deleted.
            if (allEntriesCurrentKeys != null)
                deletedEntriesKeys = allEntriesCurrentKeys.ToList().Where(x => !data.EntriesCurrentKeyList.Contains(x)).ToList();

            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Each collection is given its own allowed-key list. In the example, B is deleted
                // only from the device collection and C only from the outstanding collection.
                var deletedEntriesInDeviceDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deletedEntriesKeys, deviceIpTableCurrentKeys);
                // Removing a soft-deleted outstanding entry clears the delete marker once the
                // device no longer reports that key.
                var deletedEntriesInOustandingDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection, deletedEntriesKeys, outstandingIpTableDeletedKeys);
                deletedEntries.AddRange(deletedEntriesInDeviceDB);
                deletedEntries.AddRange(deletedEntriesInOustandingDB);
            }
            return deletedEntries;
        }

        /// <summary>
        /// Records a portal delete as IsDeleted markers in the outstanding collection. The
        /// candidates are the key list stored on the device document plus the outstanding IpIds;
        /// those missing from the incoming key list are marked, or get a new marker entry when not
        /// yet outstanding.
        /// </summary>
        private static async Task<List<ClientIpTableEntry>> UpdateDeletedEntriesInDB(string cid, IpTable data, IpTable outstandingIpTable)
        {
            List<string> deviceIpTableCurrentKeys = null;
            List<string> outstandingIpTableCurrentKeys = null;
            List<string> deletedEntriesKeys = null;
            List<ClientIpTableEntry> deletedEntries = new List<ClientIpTableEntry>();
            // The device document in Devices is read here directly, and its stored
            // IpTable.EntriesCurrentKeyList is used instead of the device entries collection.
            var device = Helpers.DIResolver.DocDB.Get<JObject>("Devices", "SELECT * FROM c where c.cid ='" + EscapeQueryValue(cid) + "'").AsEnumerable().ToList().FirstOrDefault();
            IpTable deviceIpTable = null;
            // A missing device document leaves the device key list null, so only outstanding keys
            // are candidates.
            if (device != null && device.Type != JTokenType.Null)
                deviceIpTable = JsonConvert.DeserializeObject<IpTable>(JsonConvert.SerializeObject(device["IpTable"]));

            if (deviceIpTable != null)
                if (deviceIpTable.EntriesCurrentKeyList != null)
                    deviceIpTableCurrentKeys = deviceIpTable.EntriesCurrentKeyList.ToList();

            if (outstandingIpTable.Entries != null)
                outstandingIpTableCurrentKeys = outstandingIpTable.Entries.Keys.ToList();

            // Device list {A,B} and outstanding {C} give candidates {A,B,C}. An incoming list {A}
            // marks B and C as deleted.
            var allEntriesCurrentKeys = GetUnionOfCurrentKeys(deviceIpTableCurrentKeys, outstandingIpTableCurrentKeys);

            // Only the incoming key list counts; the incoming Entries play no part in choosing
            // deletions.
            if (allEntriesCurrentKeys != null)
                deletedEntriesKeys = allEntriesCurrentKeys.ToList().Where(x => !data.EntriesCurrentKeyList.Contains(x)).ToList();

            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                foreach (var deletedEntryKey in deletedEntriesKeys)
                {
                    // A key already in the outstanding collection has its own document, which is
                    // updated in place; other keys need a new marker document.
                    if (outstandingIpTableCurrentKeys != null && outstandingIpTableCurrentKeys.Contains(deletedEntryKey))
                    {
                        // Each retry re-reads the stored entry, so a repeated attempt works on the
                        // latest stored version.
                        var updatedDeletedEntry = await Retry.Do<ClientIpTableEntry>(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                        {
                            string query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{typeof(ClientIpTableEntry).Name}' and c.IpId='{EscapeQueryValue(deletedEntryKey)}'";
                            var deletedEntry = DictionaryEntries.GetEntry<ClientIpTableEntry>(ConfigurationSettings.OutstandingEntriesCollection, query);
                            // An entry already marked deleted is left alone, and the null result
                            // keeps it out of the returned list.
                            if (deletedEntry.IsDeleted == false)
                            {
                                deletedEntry.IsDeleted = true;
                                await DictionaryEntries.UpsertEntryIfNotModified<ClientIpTableEntry>(ConfigurationSettings.OutstandingEntriesCollection, deletedEntry);
                                return deletedEntry;
                            }
                            return null;
                        });
                        // Only entries whose flag actually changed are reported back.
                        if (updatedDeletedEntry != null)
                            deletedEntries.Add(updatedDeletedEntry);
                    }
                    else
                    {
                        // The marker entry carries only the IpId, the delete flag and the metadata
                        // set below; its other fields stay at their defaults.
                        ClientIpTableEntry deleteEntry = new ClientIpTableEntry();
                        deleteEntry.IpId = deletedEntryKey;
                        deleteEntry.IsDeleted = true;
                        string query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{typeof(ClientIpTableEntry).Name}' and c.IpId='{EscapeQueryValue(deletedEntryKey)}'";
                        var existingentry = DictionaryEntries.GetEntry<ClientIpTableEntry>(ConfigurationSettings.DeviceEntriesCollection, query);

                        // Taking the id from the device entry keeps one document id per IpId in
                        // both collections; a new Guid is used only when the device collection has
                        // no such entry.
                        if (existingentry != null)
                            deleteEntry.id = existingentry.id;
                        else
                            deleteEntry.id = Guid.NewGuid();

                        // Metadata is stamped before the upsert so the marker matches the cid and
                        // PropertyType filters used by every query in this class.
                        DictionaryEntries.SetEntryMetadata<ClientIpTableEntry>(cid, deleteEntry);
                        await DictionaryEntries.UpsertEntryIfNotModified<ClientIpTableEntry>(ConfigurationSettings.OutstandingEntriesCollection, deleteEntry);
                        deletedEntries.Add(deleteEntry);
                    }
                }
            }

            return deletedEntries;
        }

        /// <summary>
        /// Combines two key lists that may be null, and returns null only when both are null.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceIpTableCurrentKeys, List<string> outstandingIpTableCurrentKeys)
        {
            List<string> allEntriesCurrentKeys = null;
            // Union removes duplicates and keeps first-seen order: {A,B} and {B,C} give {A,B,C}.
            if (deviceIpTableCurrentKeys != null && outstandingIpTableCurrentKeys != null)
                allEntriesCurrentKeys = deviceIpTableCurrentKeys.Union(outstandingIpTableCurrentKeys).ToList();
            else if (deviceIpTableCurrentKeys != null)
                allEntriesCurrentKeys = deviceIpTableCurrentKeys;
            else if (outstandingIpTableCurrentKeys != null)
                allEntriesCurrentKeys = outstandingIpTableCurrentKeys;
            // When only one list is present, that same list instance is returned, without removing
            // duplicates.
            return allEntriesCurrentKeys;
        }

        /// <summary>
        /// Merges each incoming entry into its stored copy and writes it back, clearing IsDeleted.
        /// Every key must already exist in the collection, because the stored entry is used as the
        /// merge target.
        /// </summary>
        private static async Task<List<ClientIpTableEntry>> UpdateExistingEntries(string cid, List<string> existingEntriesKeys, IpTable data, string collection, bool removePasswords = false)
        {
            List<ClientIpTableEntry> updatedEntries = new List<ClientIpTableEntry>();
            foreach (string key in existingEntriesKeys)
            {
                // The whole read, merge and write runs inside the retry, so each attempt starts
                // from a fresh read of the stored entry.
                var updatedEntry = await Retry.Do<ClientIpTableEntry>(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    string query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{typeof(ClientIpTableEntry).Name}' and c.IpId='{EscapeQueryValue(key)}'";
                    ClientIpTableEntry dbEntry = DictionaryEntries.GetEntry<ClientIpTableEntry>(collection, query);
                    // SetPartial merges the incoming entry onto the stored one, and
                    // removePasswords is passed through to DocumentMerge.Merge.
                    ClientIpTableEntry updatedDictionaryEntry = DocumentMerge.Merge<ClientIpTableEntry>(dbEntry, data.Entries[key],
                        "", DeviceOperation.OperationEnum.SetPartial, DIResolver.Log, removePasswords);
                    dbEntry = updatedDictionaryEntry;
                    // An update brings a soft-deleted entry back into use.
                    dbEntry.IsDeleted = false;
                    // The write goes through UpsertEntryIfNotModified; when it fails, the retry
                    // reads the entry again before merging.
                    await DictionaryEntries.UpsertEntryIfNotModified<ClientIpTableEntry>(collection, dbEntry);
                    return dbEntry;

                });
                updatedEntries.Add(updatedEntry);
            }
            return updatedEntries;
        }

        //Replace the entire document with new data for updated entries
        private static async Task<List<ClientIpTableEntry>> ReplaceExistingEntriesInDB(string cid, List<string> existingEntriesKeys, IpTable data, string collection)
        {
            // Overwrites each stored entry with the incoming one instead of merging, so fields
            // left out of the incoming entry are lost.
            List<ClientIpTableEntry> updatedEntries = new List<ClientIpTableEntry>();
            foreach (string key in existingEntriesKeys)
            {
                // The stored id and ETag are read again on every attempt, so a retry picks up the
                // current values.
                var replacedEntry = await Retry.Do<ClientIpTableEntry>(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    ClientIpTableEntry replaceEntry = new ClientIpTableEntry();
                    // The incoming entry object itself is updated and written, so its metadata, id
                    // and flags change in the caller's data too.
                    replaceEntry = data.Entries[key];
                    DictionaryEntries.SetEntryMetadata<ClientIpTableEntry>(cid, replaceEntry);
                    string query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{typeof(ClientIpTableEntry).Name}' and c.IpId='{EscapeQueryValue(key)}'";
                    ClientIpTableEntry dbEntry = DictionaryEntries.GetEntry<ClientIpTableEntry>(collection, query);

                    // The stored document id is copied so the upsert overwrites the existing
                    // document instead of creating a second one with the same IpId.
                    replaceEntry.id = dbEntry.id;
                    replaceEntry.IsDeleted = false;
                    // The stored ETag goes with the write, so UpsertEntryIfNotModified is checked
                    // against the version just read.
                    replaceEntry.ETag = dbEntry.ETag;
                    await DictionaryEntries.UpsertEntryIfNotModified<ClientIpTableEntry>(collection, replaceEntry);
                    return replaceEntry;
                });
                updatedEntries.Add(replacedEntry);

            }
            return updatedEntries;
        }

        /// <summary>
        /// Creates outstanding entries for IpIds not yet in that collection, with no retry. The
        /// incoming entry objects are updated and written as they are.
        /// </summary>
        private static async Task<List<ClientIpTableEntry>> AddEntriesInOutstandingUpdatesDB(string cid, IEnumerable<string> newEntriesKeys, IpTable data, string collection)
        {
            List<ClientIpTableEntry> newEntries = new List<ClientIpTableEntry>();

            foreach (string key in newEntriesKeys)
            {
                string query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{typeof(ClientIpTableEntry).Name}' and c.IpId='{EscapeQueryValue(key)}'";
                // The device collection is checked first so an IpId already known to the device
                // keeps the same document id in the outstanding collection.
                var existingEntry = DictionaryEntries.GetEntry<ClientIpTableEntry>(ConfigurationSettings.DeviceEntriesCollection, query);

                var newEntry = data.Entries[key];

                // Without a device entry, a fresh Guid gives the new document its id.
                if (existingEntry != null)
                    newEntry.id = existingEntry.id;
                else
                    newEntry.id = Guid.NewGuid();

                // Sets the cid and PropertyType so later queries by cid, PropertyType and IpId
                // find this entry.
                DictionaryEntries.SetEntryMetadata<ClientIpTableEntry>(cid, newEntry);
                newEntry.IsDeleted = false;
                newEntries.Add(newEntry);
                // The entry is added to the returned list before the write; an error in the write
                // is raised to the caller.
                await DictionaryEntries.UpsertEntryIfNotModified<ClientIpTableEntry>(collection, newEntry);
            }
            return newEntries;
        }

        /// <summary>
        /// Device-side mirror of AddEntriesInOutstandingUpdatesDB: creates device entries for new
        /// IpIds, with no retry.
        /// </summary>
        private static async Task<List<ClientIpTableEntry>> AddEntriesInDeviceDB(string cid, IEnumerable<string> newEntriesKeys, IpTable data, string collection)
        {
            List<ClientIpTableEntry> newEntries = new List<ClientIpTableEntry>();

            foreach (string key in newEntriesKeys)
            {
                string query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{typeof(ClientIpTableEntry).Name}' and c.IpId='{EscapeQueryValue(key)}'";
                // The id is taken from a matching outstanding entry when there is one, so both
                // collections share one document id per IpId.
                var existingentry = DictionaryEntries.GetEntry<ClientIpTableEntry>(ConfigurationSettings.OutstandingEntriesCollection, query);

                var newEntry = data.Entries[key];

                if (existingentry != null)
                    newEntry.id = existingentry.id;
                else
                    newEntry.id = Guid.NewGuid();

                DictionaryEntries.SetEntryMetadata<ClientIpTableEntry>(cid, newEntry);
                newEntry.IsDeleted = false;
                newEntries.Add(newEntry);
                await DictionaryEntries.UpsertEntryIfNotModified<ClientIpTableEntry>(collection, newEntry);
            }
            return newEntries;
        }

        /// <summary>
        /// Hard-deletes the entries for the given IpIds, but only those also in ipTableCurrentKeys;
        /// when that list is null, nothing is deleted. It returns each entry as read just before
        /// deletion.
        /// </summary>
        private static async Task<List<ClientIpTableEntry>> DeleteEntriesFromDB(string cid, string collection, List<string> deletedEntriesKeys, List<string> ipTableCurrentKeys)
        {
            var deletedEntries = new List<ClientIpTableEntry>();

            foreach (string deletedEntryKey in deletedEntriesKeys)
            {
                
                string query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}' and c.PropertyType = '{typeof(ClientIpTableEntry).Name}' and c.IpId='{EscapeQueryValue(deletedEntryKey)}'";
                // This check lets callers give one list of candidate keys to two collections and
                // have each delete only the keys it holds.
                if (ipTableCurrentKeys != null && ipTableCurrentKeys.Contains(deletedEntryKey))
                {
                    // The entry is read again so the delete can use its document id; a key with no
                    // stored document is skipped.
                    var deletedEntry = DictionaryEntries.GetEntry<ClientIpTableEntry>(collection, query);
                    if (deletedEntry != null)
                    {
                        // The cid is passed along with the id to DeleteEntry.
                        await DictionaryEntries.DeleteEntry(deletedEntry.id.ToString(), collection, cid);
                        deletedEntries.Add(deletedEntry);
                    }
                }
            }
            // Keys that were skipped are not in the returned list, so its length can be smaller
            // than the number of keys asked for.
            return deletedEntries;
        }

        /// <summary>
        /// Escapes a value for a single-quoted string literal in the query text. A null value stays
        /// null.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            // Backslashes are doubled before quotes are escaped. The other order would double the
            // backslash just added before each quote and end the literal. For example, O'Neil
            // becomes O\'Neil and a\b becomes a\\b.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }


        /// <summary>
        /// Creates a new document for every entry in the table, with a fresh id, the cid, the
        /// PropertyType and IsDeleted false. Any exception makes it return false, and documents
        /// created before the failure stay in the store.
        /// </summary>
        private async Task<bool> AddDictionaryEntriesInDB(string cid, IpTable ipTable, string collectionName)
        {
            bool success = false;
            try
            {
                // Entries must be non-null here; a null dictionary raises an exception, which is
                // caught and gives false.
                var newEntries = ipTable.Entries.Values;
                foreach (var entry in newEntries)
                {
                    // A fresh Guid is given even if the entry already had an id, so this always
                    // creates documents and never overwrites one.
                    entry.id = Guid.NewGuid();
                    entry.cid = cid;
                    entry.PropertyType = typeof(ClientIpTableEntry).Name;
                    entry.IsDeleted = false;
                    var newDBEntry = await DIResolver.DocDB.Create(collectionName, entry);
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
        /// Removes every entry in the table from the collection: with fullDelete false it sets
        /// IsDeleted and writes with UpdateIfNotModified, and with fullDelete true it deletes the
        /// document by id.
        /// </summary>
        private async Task<bool> DeleteDictionaryEntriesInDB(string cid, IpTable ipTable, string collectionName, bool fullDelete)
        {
            bool success = false;
            try
            {
                var deleteEntries = ipTable.Entries.Values;
                foreach (var entry in deleteEntries)
                {
                    // A soft delete keeps the document, so the IsDeleted flag can still be read,
                    // as the deletion logic above does for outstanding entries.
                    if (!fullDelete)
                    {

                        entry.IsDeleted = true;
                        await DIResolver.DocDB.UpdateIfNotModified(entry.id.ToString(), collectionName, entry);
                    }
                    else
                    {
                        // A hard delete passes null as the third argument of Delete, unlike
                        // DeleteEntry calls elsewhere, which pass the cid.
                        await DIResolver.DocDB.Delete(entry.id.ToString(), collectionName, null);
                    }
                }
                success = true;
            }
            catch (Exception)
            {
                // Any failure ends the loop and gives false; entries already handled stay deleted
                // or marked.
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Runs the same steps as AddDictionaryEntriesInDB: every entry is created as a new
        /// document with a fresh id rather than updated in place, and any exception gives false.
        /// </summary>
        private async Task<bool> UpdateDictionaryEntriesInDB(string cid, IpTable ipTable, string collectionName)
        {
            bool success = false;
            try
            {
                var newEntries = ipTable.Entries.Values;
                foreach (var entry in newEntries)
                {
                    entry.id = Guid.NewGuid();
                    entry.cid = cid;
                    entry.PropertyType = typeof(ClientIpTableEntry).Name;
                    entry.IsDeleted = false;
                    var newDBEntry = await DIResolver.DocDB.Create(collectionName, entry);
                }
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }
        #endregion Private Methods
    }
}
