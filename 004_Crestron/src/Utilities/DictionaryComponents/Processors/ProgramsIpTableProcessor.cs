/*
 * Keeps the IP table of each program slot as separate entry documents in an outstanding entries
 * collection and a device entries collection, and joins them to or splits them from the Programs
 * component. The readers take the "Programs" part of a stored or supplied device document. For
 * each slot key they attach the entry documents that match the cid, the entry type name and that
 * slot, keyed by IpId. Portal writes change only the outstanding collection: existing entries are
 * merged, new ones added, and keys missing from the incoming EntriesCurrentKeyList become
 * tombstones with IsDeleted set. Device writes change the device collection: entries are merged
 * (partial) or replaced (full), and missing keys are hard-deleted along with their outstanding
 * tombstones. The write methods clear Entries on the component they return, so entry data lives
 * only in the entry collections.
 */
using Crestron.Component.Models;
using static Crestron.Component.Models.DeviceOperation;
using Crestron.Device.Models;
using Crestron.Utilities.DeviceDBOperations.Helpers;
using ConfigurationSettings = Crestron.Utilities.DictionaryComponents.Helpers.ConfigurationSettings;
using Crestron.Utilities.DictionaryComponents.Helpers;
using Crestron.Utilities.Helpers;
using Microsoft.Azure.Documents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    /// <summary>
    /// Has no instance fields. Every method works from its arguments and the database, plus the two
    /// static retry settings shared by all calls.
    /// </summary>
    public class ProgramsIpTableProcessor
    {
        /// <summary>
        /// Read once from configuration when the type is initialized. Convert.ToInt32 turns a null
        /// value into 0. A non-numeric value throws here, and that surfaces as a type
        /// initialization failure the first time the class is used.
        /// </summary>
        private static int _retryCount = Convert.ToInt32(DIResolver.Config["OperationRetryCount"]);
        /// <summary>
        /// The interval is in seconds: every Retry.Do call below wraps it in TimeSpan.FromSeconds.
        /// </summary>
        private static int _retryInterval = Convert.ToInt32(DIResolver.Config["OperationRetryInterval"]);

        #region GetComponentCode

        //GET

        /// <summary>
        /// Gets component from OustandingUpdates DB
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            //get ProgramsJObject from outstanding updates db            
            JObject programsJobject = GetDeviceFromDB(cid, ConfigurationSettings.OutstandingUpdatesCollection);

            // Null means the outstanding collection has no document for this cid, so there is no
            // component to return.
            if (programsJobject == null)
            {
                return null;
            }

            // Only the "Programs" property of the whole device document is used. It is parsed into
            // the typed Programs model so the slots can be walked as a dictionary keyed by slot.
            var updatedPrograms = JsonConvert.DeserializeObject<Programs>(programsJobject["Programs"].ToString());

            try
            {
                if (updatedPrograms == null)
                {
                    return null;
                }

                // If the library is absent or empty, the loop is skipped and the Programs object
                // is returned as it was read.
                if (updatedPrograms.ProgramInstanceLibrary != null && updatedPrograms.ProgramInstanceLibrary.Count > 0)
                {
                    foreach (KeyValuePair<String, ProgramInstanceObject> program in updatedPrograms.ProgramInstanceLibrary)
                    {
                        // A fresh IpTable replaces whatever the device document held for the slot.
                        // The result therefore shows only the entries stored as separate
                        // documents, keyed by IpId. On this outstanding path the key list is never
                        // filled.
                        Programs_IpTable tmpIPTable = new Programs_IpTable();
                        tmpIPTable.Entries = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection, program.Key);

                        // This sets a property on the slot's value object and adds or removes no
                        // dictionary keys, so the foreach enumeration stays valid.
                        updatedPrograms.ProgramInstanceLibrary[program.Key].IpTable = tmpIPTable;
                    }
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while getting component Programs->IpTable from outstandingupdates DB", "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "GetComponentEntriesFromOutstandingDB");
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "GetComponentEntriesFromOutstandingDB");

                // The error is logged with the cid, then the same exception is rethrown, so
                // callers still see the failure.
                throw ex;
            }

            return JObject.FromObject(updatedPrograms);
        }


        /// <summary>
        /// Gets component from Device DB
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            //get programsJobject from device db            
            JObject programsJobject = GetDeviceFromDB(cid, ConfigurationSettings.DeviceCollection);

            if (programsJobject == null)
            {
                return null;
            }

            // Reads the same "Programs" part, but this time from the device collection, which is
            // the other half of the pair used by the write paths below.
            var updatedPrograms = JsonConvert.DeserializeObject<Programs>(programsJobject["Programs"].ToString());

            try
            {
                if (updatedPrograms == null)
                {
                    return null;
                }

                if (updatedPrograms.ProgramInstanceLibrary != null && updatedPrograms.ProgramInstanceLibrary.Count > 0)
                {
                    foreach (KeyValuePair<String, ProgramInstanceObject> program in updatedPrograms.ProgramInstanceLibrary)
                    {
                        Programs_IpTable tmpIPTable = new Programs_IpTable();
                        // Entries come from the device entries collection, the store that
                        // UpdateComponentFromDevice and UpdateFullComponentFromDevice write to.
                        tmpIPTable.Entries = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, program.Key);

                        // The key list mirrors the stored keys, and no stored entries gives null
                        // rather than an empty list. For example, a slot whose stored entries have
                        // IpIds "3" and "7" gets ["3","7"].
                        tmpIPTable.EntriesCurrentKeyList = (tmpIPTable.Entries != null && tmpIPTable.Entries.Any()) ? tmpIPTable.Entries.Keys.ToList() : null;

                        updatedPrograms.ProgramInstanceLibrary[program.Key].IpTable = tmpIPTable;
                    }
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while getting component Programs->IpTable from Device DB", "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "GetComponentEntriesFromDeviceDB");
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "GetComponentEntriesFromDeviceDB");

                throw ex;
            }

            return JObject.FromObject(updatedPrograms);
        }

        /// <summary>
        /// Same join as GetComponentEntriesFromOutstandingDB, but it uses an already loaded
        /// document and entry list, so it runs no per-slot queries. Here cid is used only for
        /// logging.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingUpdatesJObject, List<JObject> outstandingEntries, string cid)
        {
            if (outstandingUpdatesJObject == null)
            {
                return null;
            }

            // A missing "Programs" property gives null, and the method then returns null.
            Programs updatedPrograms = (outstandingUpdatesJObject["Programs"] != null) ? JsonConvert.DeserializeObject<Programs>(outstandingUpdatesJObject["Programs"].ToString()) : null;

            try
            {
                if (updatedPrograms == null)
                {
                    return null;
                }

                if (updatedPrograms.ProgramInstanceLibrary != null && updatedPrograms.ProgramInstanceLibrary.Count > 0)
                {
                    foreach (KeyValuePair<String, ProgramInstanceObject> program in updatedPrograms.ProgramInstanceLibrary)
                    {
                        Programs_IpTable tmpIPTable = new Programs_IpTable();
                        // The full preloaded list is filtered once per slot, so every slot scans
                        // all entries.
                        tmpIPTable.Entries = GetEntriesFromDBNew(outstandingEntries, program.Key);

                        updatedPrograms.ProgramInstanceLibrary[program.Key].IpTable = tmpIPTable;
                    }
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while getting component Programs->IpTable from outstandingupdates DB", "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "GetComponentEntriesFromOutstandingDBNew");
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "GetComponentEntriesFromOutstandingDBNew");

                throw ex;
            }

            return JObject.FromObject(updatedPrograms);
        }

        /// <summary>
        /// In-memory counterpart of GetEntriesFromDB. From a mixed list of entry documents it keeps
        /// those whose PropertyType equals the entry type's name and whose CloudReferenceDeviceSlot
        /// equals the slot, then keys them by IpId. It returns null when the list is null or empty
        /// or when nothing matches, never an empty dictionary.
        /// </summary>
        private GenericDictionary<string, ProgramsIpTableEntryObject> GetEntriesFromDBNew(List<JObject> entries, string slot)
        {
            if (entries != null && entries.Count > 0)
            {
                // Where is lazy, so both the Any check and the serialization below enumerate it,
                // and the filter runs twice.
                var entriesForSlot = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(ProgramsIpTableEntryObject).Name && p.SelectToken("CloudReferenceDeviceSlot").ToString() == slot);
                if (entriesForSlot != null && entriesForSlot.Any())
                {
                    // Serializing the matched JObjects and deserializing them again turns them
                    // into typed entry objects in one step.
                    var entriesAsList = JsonConvert.DeserializeObject<List<ProgramsIpTableEntryObject>>(JsonConvert.SerializeObject(entriesForSlot));

                    GenericDictionary<string, ProgramsIpTableEntryObject> tmpDict = new GenericDictionary<string, ProgramsIpTableEntryObject>();

                    foreach (ProgramsIpTableEntryObject item in entriesAsList)
                    {
                        // Entries without an IpId cannot be keyed and are dropped. For example,
                        // three matches with IpIds "1", "" and "2" give a dictionary of two
                        // entries.
                        if (!string.IsNullOrEmpty(item.IpId))
                            tmpDict.Add(item.IpId, item);
                    }

                    return tmpDict;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets component from Device DB
        /// </summary>
        /// <param name="deviceObject"></param>
        /// <param name="deviceEntries"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            if (deviceObject == null)
            {
                return null;
            }

            // As in the other "New" reader, a missing "Programs" property gives null, and the
            // method returns null before touching the entry list.
            Programs updatedPrograms = (deviceObject["Programs"] != null) ? JsonConvert.DeserializeObject<Programs>(deviceObject["Programs"].ToString()) : null;

            try
            {
                if (updatedPrograms == null)
                {
                    return null;
                }

                if (updatedPrograms.ProgramInstanceLibrary != null && updatedPrograms.ProgramInstanceLibrary.Count > 0)
                {
                    foreach (KeyValuePair<String, ProgramInstanceObject> program in updatedPrograms.ProgramInstanceLibrary)
                    {
                        Programs_IpTable tmpIPTable = new Programs_IpTable();
                        // The slot's entries come from the caller-supplied device entry list, not
                        // from a query.
                        tmpIPTable.Entries = GetEntriesFromDBNew(deviceEntries, program.Key);
                        // Empty or missing entries give a null key list, which matches
                        // GetComponentEntriesFromDeviceDB, so both device readers return the same
                        // shape.
                        tmpIPTable.EntriesCurrentKeyList = (tmpIPTable.Entries != null && tmpIPTable.Entries.Any()) ? tmpIPTable.Entries.Keys.ToList() : null;

                        updatedPrograms.ProgramInstanceLibrary[program.Key].IpTable = tmpIPTable;
                    }
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while getting component Programs->IpTable from Device DB", "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "GetComponentEntriesFromDeviceDBNew");
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "GetComponentEntriesFromDeviceDBNew");

                throw ex;
            }

            return JObject.FromObject(updatedPrograms);
        }

        /// <summary>
        /// Sets EntriesCurrentKeyList property on each of the ip table object per slot of programs componeent for sending it to service 
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            Programs updatedPrograms = null;
            try
            {
                // A null reference or a JSON null is handed back unchanged, not re-serialized.
                if (null == component || component.Type == JTokenType.Null)
                {
                    return component;
                }

                // The method works on a deserialized copy. The input JObject is left untouched,
                // and a new JObject built from the copy is returned.
                updatedPrograms = JsonConvert.DeserializeObject<Programs>(component.ToString());

                if (updatedPrograms.ProgramInstanceLibrary != null && updatedPrograms.ProgramInstanceLibrary.Count > 0)
                {
                    foreach (KeyValuePair<string, ProgramInstanceObject> programSlot in updatedPrograms.ProgramInstanceLibrary)
                    {
                        if (programSlot.Value != null && programSlot.Value.IpTable != null)
                        {
                            // Unlike the DB readers, an empty Entries dictionary gives an empty
                            // key list here, not null, and a null Entries gives null. Slots
                            // without an IpTable are left as they are.
                            programSlot.Value.IpTable.EntriesCurrentKeyList = programSlot.Value.IpTable.Entries != null ? programSlot.Value.IpTable.Entries.Keys.ToList() : null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while SetEntriesCurrentKeys for component Programs->IpTable " + JsonConvert.SerializeObject(component), "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "SetEntriesCurrentKeys");
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "SetEntriesCurrentKeys");

                throw ex;
            }

            return JObject.FromObject(updatedPrograms);
        }

        /// <summary>
        /// Remove EntriesCurrentKeyList and dictionary from ip table object
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            // A null or JSON-null component is returned as it came, the same as in
            // SetEntriesCurrentKeys.
            if (null == component || component.Type == JTokenType.Null)
            {
                return component;
            }

            Programs updatedProgramsData = null;
            try
            {
                updatedProgramsData = JsonConvert.DeserializeObject<Programs>(component.ToString());

                if (updatedProgramsData.ProgramInstanceLibrary != null && updatedProgramsData.ProgramInstanceLibrary.Count > 0)
                {
                    foreach (KeyValuePair<string, ProgramInstanceObject> programSlot in updatedProgramsData.ProgramInstanceLibrary)
                    {
                        if (programSlot.Value != null && programSlot.Value.IpTable != null)
                        {
                            // Both are cleared, so the component carries neither the entry data
                            // nor the key list, while the IpTable object itself stays in place.
                            programSlot.Value.IpTable.EntriesCurrentKeyList = null;
                            programSlot.Value.IpTable.Entries = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while RemoveDictionaryEntries from component Programs->IpTable " + (component).ToString(), "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "RemoveDictionaryEntries");
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "RemoveDictionaryEntries");

                throw ex;
            }
            // This is null only when deserialization produced no object.
            JObject updatedComponent = (updatedProgramsData != null) ? JObject.FromObject(updatedProgramsData) : null;

            return updatedComponent;
        }
        #endregion

        #region UpdateComponentCode

        /// <summary>
        /// Portal path: only the outstanding entries collection is written. The device entries
        /// collection is read only to find ids and deletion candidates. removePasswords is
        /// forwarded to the merge and tombstone writes.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            Programs updatedPrograms = null;
            try
            {
                // This deserialized copy is what UpdateOutstandingEntriesInDB mutates. Slots it
                // handles have Entries and the key list cleared, so the returned JObject lacks
                // both.
                updatedPrograms = JsonConvert.DeserializeObject<Programs>((updatedComponent).ToString());

                // Update Programs Dictionary Entries in DB
                await UpdateOutstandingEntriesInDB(cid, updatedPrograms, removePasswords);
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating component Programs->IpTable from Portal : " + (updatedComponent).ToString() + " from device", "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "UpdateComponentFromPortal");
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "UpdateComponentFromPortal");

                throw ex;
            }

            JObject response = (updatedPrograms != null) ? JObject.FromObject(updatedPrograms) : null;
            return response;
        }

        /// <summary>
        /// Device path for partial updates: each slot's entries are merged into the device entries
        /// collection, and keys missing from the slot's key list are deleted there.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject programsJObject)
        {
            Programs updatedPrograms = null;
            try
            {
                // Null or JSON-null input skips all writes and returns null.
                if (null != programsJObject && programsJObject.Type != JTokenType.Null)
                {
                    // Convert Data Input to Programs object
                    updatedPrograms = JsonConvert.DeserializeObject<Programs>(programsJObject.ToString());

                    if (updatedPrograms.ProgramInstanceLibrary != null && updatedPrograms.ProgramInstanceLibrary.Count > 0)
                    {
                        foreach (KeyValuePair<string, ProgramInstanceObject> deviceSlot in updatedPrograms.ProgramInstanceLibrary)
                        {
                            // Update Programs IpTable Dictionary Entries in DB
                            if (deviceSlot.Value != null && deviceSlot.Value.IpTable != null && (deviceSlot.Value.IpTable.EntriesCurrentKeyList != null || deviceSlot.Value.IpTable.Entries != null))
                            {
                                // Slots are processed in sequence. Each await completes all of a
                                // slot's reads, writes and deletes before the next slot starts.
                                await UpdateDeviceEntriesInDB(cid, deviceSlot.Value.IpTable, deviceSlot.Key);
                                // Entries are removed from the returned component once stored.
                                // EntriesCurrentKeyList stays, so the caller still holds the full
                                // key set.
                                deviceSlot.Value.IpTable.Entries = null;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating component Programs->IpTable from Device: " + (programsJObject).ToString() + " from device", "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "UpdateComponentFromDevice");
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "UpdateComponentFromDevice");

                throw ex;
            }
            JObject response = (updatedPrograms != null) ? JObject.FromObject(updatedPrograms) : null;
            return response;
        }

        /// <summary>
        /// Not async and writes nothing. It rebuilds each slot's key list from what the device
        /// entries collection currently holds.
        /// </summary>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject programsJObject)
        {
            Programs updatedPrograms = null;
            try
            {
                if (null != programsJObject && programsJObject.Type != JTokenType.Null)
                {
                    // Convert Data Input to Programs object
                    updatedPrograms = JsonConvert.DeserializeObject<Programs>((programsJObject).ToString());
                }
                else
                {
                    // With no input, the slot list comes from the stored device document instead.
                    JObject programsCollectionJObject = GetDeviceFromDB(cid, ConfigurationSettings.DeviceCollection);
                    // With no stored device document, an empty Programs is used, and the loop
                    // below runs only if its library is non-null and non-empty.
                    if (programsCollectionJObject == null)
                        updatedPrograms = new Programs();
                    else
                        updatedPrograms = JsonConvert.DeserializeObject<Programs>((programsCollectionJObject["Programs"]).ToString());
                }

                if (updatedPrograms.ProgramInstanceLibrary != null && updatedPrograms.ProgramInstanceLibrary.Count > 0)
                {
                    foreach (KeyValuePair<string, ProgramInstanceObject> deviceSlot in updatedPrograms.ProgramInstanceLibrary)
                    {
                        // Update Programs IpTable Dictionary Entries in DB
                        if (deviceSlot.Value != null && deviceSlot.Value.IpTable != null)
                        {
                            // One query per slot that has an IpTable. Slots with a null IpTable
                            // are left untouched.
                            var entries = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deviceSlot.Key);
                            // The input key list is replaced, not merged. For example, an input
                            // list ["1"] with stored entries "1" and "2" becomes ["1","2"], and no
                            // stored entries gives null.
                            deviceSlot.Value.IpTable.EntriesCurrentKeyList = (entries != null && entries.Any()) ? entries.Keys.ToList() : null;
                            // Entries are dropped, so only keys are returned.
                            deviceSlot.Value.IpTable.Entries = null;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating component Prorgams->IpTable from Device: " + (programsJObject).ToString() + " from device", "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "SetEntriesKeysFromDeviceDB");
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "SetEntriesKeysFromDeviceDB");

                throw ex;
            }

            return (updatedPrograms != null) ? JObject.FromObject(updatedPrograms) : null;
          
    

        }


        /// <summary>
        /// Full-state path from the device: the component describes the complete IP tables, so
        /// stored entries are overwritten instead of merged.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject programsJObject)
        {
            Programs updatedPrograms = null;

            try
            {
                // A null component means the device reports no programs. Stored entries are
                // deleted for every slot listed in the stored device document, and null is
                // returned.
                if (programsJObject == null || programsJObject.Type == JTokenType.Null)
                {
                    await DeleteAllEntriesFromDeviceDB(cid);
                    return null;
                }

                if (null != programsJObject && programsJObject.Type != JTokenType.Null)
                {
                    // ToObject builds the model straight from the token, with no round trip
                    // through a string.
                    updatedPrograms = programsJObject.ToObject<Programs>();

                    // This mutates updatedPrograms, clearing Entries on the slots it writes, so
                    // the returned component carries key lists but no entries.
                    await ReplaceDeviceEntriesInDB(cid, updatedPrograms);

                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating Full component Programs->IpTable from Device : " + Convert.ToString(updatedPrograms) + " from device", "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "UpdateFullComponentFromDevice");
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "UpdateFullComponentFromDevice");

                throw ex;
            }
            JObject response = (updatedPrograms != null) ? JObject.FromObject(updatedPrograms) : null;
            return response;
        }

        /// <summary>
        /// Hard-deletes every outstanding entry document for the slots listed in the outstanding
        /// device document. It returns true when it finishes, and exceptions propagate to the
        /// caller.
        /// </summary>
        public async Task<bool> DeleteOutstandinUpdatesEntries(String cid)
        {
            JObject outstandingUpdatesJObject = GetDeviceFromDB(cid, ConfigurationSettings.OutstandingUpdatesCollection);
            // No outstanding document for the cid leaves the Programs object null, and nothing is
            // deleted.
            Programs outStandingProgramsObject = (outstandingUpdatesJObject != null) ? JsonConvert.DeserializeObject<Programs>(outstandingUpdatesJObject["Programs"].ToString()) : null;

            if (outStandingProgramsObject != null && outStandingProgramsObject.ProgramInstanceLibrary != null && outStandingProgramsObject.ProgramInstanceLibrary.Count > 0)
            {
                foreach (KeyValuePair<string, ProgramInstanceObject> deviceSlot in outStandingProgramsObject.ProgramInstanceLibrary)
                {
                    // Entries are found by the slot query, so outstanding entries whose slot is no
                    // longer in the outstanding document are not reached.
                    var entries = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection, deviceSlot.Key);
                    if (entries != null)
                    {
                        foreach (KeyValuePair<string, ProgramsIpTableEntryObject> entry in entries)
                        {
                            // Each document is deleted by its stored id through
                            // DictionaryEntries.DeleteEntry.
                            if (!string.IsNullOrEmpty(entry.Value.id.ToString()))
                                await Helpers.DictionaryEntries.DeleteEntry(entry.Value.id.ToString(), ConfigurationSettings.OutstandingEntriesCollection, cid);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Update Ipt table entries during device status.
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="inputData"></param>
        /// <returns></returns>
        private async Task ReplaceDeviceEntriesInDB(string cid, Programs inputData)
        {
            // A missing or empty library writes nothing. Unlike the null-component case in
            // UpdateFullComponentFromDevice, no stored entries are deleted.
            if (inputData.ProgramInstanceLibrary != null && inputData.ProgramInstanceLibrary.Count > 0)
            {
                foreach (KeyValuePair<string, ProgramInstanceObject> deviceSlot in inputData.ProgramInstanceLibrary)
                {
                    // A slot is treated as having no IP table when its IpTable is missing or
                    // either Entries or EntriesCurrentKeyList is null, and all its stored device
                    // entries are then deleted. For example, an IpTable with Entries but no key
                    // list is cleared. Slots with a null value are skipped.
                    if (deviceSlot.Value != null && (deviceSlot.Value.IpTable == null || (deviceSlot.Value.IpTable != null && (deviceSlot.Value.IpTable.Entries == null || deviceSlot.Value.IpTable.EntriesCurrentKeyList == null))))
                    {
                        //Delete all entries of DeviceDB  
                        await DeleteAllSlotEntriesFromDeviceDB(cid, deviceSlot.Key);
                    }
                    else
                    {
                        // Get List of Param Keys from device current DB
                        Programs_IpTable deviceIpTable = new Programs_IpTable();
                        // This snapshot is read before any write, so the split into existing and
                        // new keys, and the deletion candidates, reflect the DB as it was when the
                        // slot was reached.
                        deviceIpTable.Entries = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deviceSlot.Key);
                        deviceIpTable.EntriesCurrentKeyList = (deviceIpTable.Entries != null && deviceIpTable.Entries.Any()) ? deviceIpTable.Entries.Keys.ToList() : null;

                        List<ProgramsIpTableEntryObject> updatedEntries = new List<ProgramsIpTableEntryObject>();

                        if (deviceSlot.Value.IpTable.Entries != null && deviceSlot.Value.IpTable.Entries.Any())
                        {
                            // If nothing is stored yet for the slot, the else branch adds every
                            // incoming key as new.
                            if (deviceIpTable.Entries != null && deviceIpTable.Entries.Any())
                            {
                                //Common Entries to be updated in Device DB
                                IEnumerable<String> updatedEntriesKeys = deviceSlot.Value.IpTable.Entries.Keys.Where(x => deviceIpTable.Entries.Keys.Contains(x));

                                // Keys present both in the input and in the DB are replaced
                                // wholesale. The stored document's id and ETag are kept, so the
                                // upsert targets it.
                                updatedEntries = await ReplaceExistingEntriesInDB(cid, updatedEntriesKeys.ToList(), deviceSlot.Value.IpTable, ConfigurationSettings.DeviceEntriesCollection, deviceSlot.Key);

                                //New Entries to be added in Device DB
                                IEnumerable<String> newEntriesKeys = deviceSlot.Value.IpTable.Entries.Keys.Where(x => !deviceIpTable.Entries.Keys.Contains(x));
                                // Keys not yet stored are added, reusing the id of an outstanding
                                // entry with the same IpId and slot when one exists.
                                updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), deviceSlot.Value.IpTable, ConfigurationSettings.DeviceEntriesCollection, deviceSlot.Key));
                            }
                            else
                            {
                                updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, deviceSlot.Value.IpTable.Entries.Keys.ToList(), deviceSlot.Value.IpTable, ConfigurationSettings.DeviceEntriesCollection, deviceSlot.Key));
                            }
                        }

                        //Delete required Entries in Device DB                       
                        if (deviceSlot.Value.IpTable.EntriesCurrentKeyList != null)
                        {
                            // Stored keys absent from the key list are hard-deleted from the
                            // device collection, and outstanding tombstones for such keys are
                            // removed too.
                            List<ProgramsIpTableEntryObject> deletedEntries = await DeleteEntriesInDB(cid, deviceSlot.Value.IpTable, deviceIpTable, deviceSlot.Key);
                            updatedEntries.AddRange(deletedEntries);
                        }

                        // Clears Entries on the caller's Programs object, which
                        // UpdateFullComponentFromDevice then returns.
                        deviceSlot.Value.IpTable.Entries = null; ;

                    }
                }

            }
        }

        /// <summary>
        /// The query matches the cid, the entry type's name and the slot, with both values passed
        /// through EscapeQueryValue. It returns null, not an empty dictionary, when nothing is
        /// found, so callers check both null and Any. The result is keyed by IpId, and entries with
        /// a null or empty IpId are omitted.
        /// </summary>
        private GenericDictionary<string, ProgramsIpTableEntryObject> GetEntriesFromDB(string cid, string collectionName, string slot)
        {
            string nativeQ = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(ProgramsIpTableEntryObject).Name + "' and c.CloudReferenceDeviceSlot='" + EscapeQueryValue(slot) + "'";
            // DictionaryEntries.GetEntries runs the query on the named collection, so the same
            // method serves both the outstanding and the device entries collections.
            IEnumerable<ProgramsIpTableEntryObject> updatedParamList = Helpers.DictionaryEntries.GetEntries<ProgramsIpTableEntryObject>(collectionName, nativeQ);

            if (updatedParamList != null && updatedParamList.Any())
            {
                GenericDictionary<string, ProgramsIpTableEntryObject> tmpDict = new GenericDictionary<string, ProgramsIpTableEntryObject>();
                foreach (ProgramsIpTableEntryObject item in updatedParamList)
                {
                    if (!string.IsNullOrEmpty(item.IpId))
                        tmpDict.Add(item.IpId, item);
                }

                return tmpDict;
            }
            return null;
        }

        /// <summary>
        /// Updates outstanding Dictionary Entries from Portal input
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="inputData"></param>
        /// <returns></returns>
        private async Task UpdateOutstandingEntriesInDB(string cid, Programs inputData, bool removePasswords)
        {
            // Slots are handled only when they carry Entries or a key list. Entries are upserted
            // first and deletions applied after, so an incoming entry keeps its key out of the
            // deletion set.
            if (inputData != null && inputData.ProgramInstanceLibrary != null && inputData.ProgramInstanceLibrary.Count > 0)
            {
                foreach (KeyValuePair<string, ProgramInstanceObject> inputDeviceSlot in inputData.ProgramInstanceLibrary)
                {
                    // Update Programs Dictionary Entries in DB
                    if (inputDeviceSlot.Value != null && inputDeviceSlot.Value.IpTable != null && (inputDeviceSlot.Value.IpTable.Entries != null || inputDeviceSlot.Value.IpTable.EntriesCurrentKeyList != null))
                    {
                        // Get List of Param Keys from outstandingupdates DB
                        Programs_IpTable outstandingUpdatesDeviceSlotIpTable = new Programs_IpTable();
                        // The outstanding snapshot is taken before any write. It decides which
                        // incoming keys merge and which are new, and later which keys already have
                        // outstanding documents to flag.
                        outstandingUpdatesDeviceSlotIpTable.Entries = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection, inputDeviceSlot.Key);
                        outstandingUpdatesDeviceSlotIpTable.EntriesCurrentKeyList = (outstandingUpdatesDeviceSlotIpTable.Entries != null && outstandingUpdatesDeviceSlotIpTable.Entries.Any()) ? outstandingUpdatesDeviceSlotIpTable.Entries.Select(x => x.Key).ToList() : null;

                        if (inputDeviceSlot.Value.IpTable.Entries != null && inputDeviceSlot.Value.IpTable.Entries.Any())
                        {
                            if (outstandingUpdatesDeviceSlotIpTable.Entries != null && outstandingUpdatesDeviceSlotIpTable.Entries.Any())
                            {
                                //get the match between outstandingupdates entries and input 
                                IEnumerable<String> updatedEntriesKeys = inputDeviceSlot.Value.IpTable.Entries.Keys.Where(x => outstandingUpdatesDeviceSlotIpTable.Entries.Keys.Contains(x));
                                // Keys already in the outstanding collection are merged with
                                // SetPartial, and the removePasswords flag is passed through.
                                await UpdateExistingEntries(cid, updatedEntriesKeys.ToList(), inputDeviceSlot.Value.IpTable, ConfigurationSettings.OutstandingEntriesCollection, inputDeviceSlot.Key, removePasswords);

                                //Update outstandingupdatesDB with new data
                                IEnumerable<String> newEntriesKeys = inputDeviceSlot.Value.IpTable.Entries.Keys.Where(x => !outstandingUpdatesDeviceSlotIpTable.Entries.Keys.Contains(x));
                                // Keys not yet outstanding are added, reusing the id of a device
                                // entry with the same IpId and slot, so one entry keeps one id in
                                // both collections.
                                await AddEntriesInOutstandingUpdatesDB(cid, newEntriesKeys.ToList(), inputDeviceSlot.Value.IpTable, ConfigurationSettings.OutstandingEntriesCollection, inputDeviceSlot.Key);
                            }
                            else
                            {
                                // If no outstanding entries exist for the slot, every incoming key
                                // is written as a new outstanding document.
                                Dictionary<string, ProgramsIpTableEntryObject>.KeyCollection newEntriesKeys = inputDeviceSlot.Value.IpTable.Entries.Keys;

                                var newEntries = await AddEntriesInOutstandingUpdatesDB(cid, newEntriesKeys.ToList(), inputDeviceSlot.Value.IpTable, ConfigurationSettings.OutstandingEntriesCollection, inputDeviceSlot.Key);
                            }
                        }

                        //Handling Delete requirement
                        if (inputDeviceSlot.Value.IpTable.EntriesCurrentKeyList != null)
                        {
                            // Get device entries to see if we need to delete entries from outstanding updates
                            Programs_IpTable deviceObjDeviceSlotIpTable = new Programs_IpTable();
                            // Deletion checks both collections. A key stored on the device or in
                            // outstanding, but missing from the incoming key list, gets an
                            // outstanding tombstone.
                            deviceObjDeviceSlotIpTable.Entries = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, inputDeviceSlot.Key);
                            deviceObjDeviceSlotIpTable.EntriesCurrentKeyList = (deviceObjDeviceSlotIpTable.Entries != null && deviceObjDeviceSlotIpTable.Entries.Any()) ? deviceObjDeviceSlotIpTable.Entries.Select(x => x.Key).ToList() : null;

                            // For example, device keys {A,B}, outstanding keys {C} and an incoming
                            // list [A] mark B and C as deleted in the outstanding collection.
                            await UpdateDeletedEntriesInDB(cid, inputDeviceSlot.Value.IpTable, outstandingUpdatesDeviceSlotIpTable, deviceObjDeviceSlotIpTable, inputDeviceSlot.Key, removePasswords);
                        }

                        // Both are cleared on the caller's object, so UpdateComponentFromPortal
                        // returns the slot without entries or keys.
                        inputDeviceSlot.Value.IpTable.Entries = null;
                        inputDeviceSlot.Value.IpTable.EntriesCurrentKeyList = null;
                    }
                }
            }
        }


        /// <summary>
        /// Upadtes Device DB from the component given by Device 
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="inputData"></param>
        /// <returns></returns>
        private async Task<Programs_IpTable> UpdateDeviceEntriesInDB(string cid, Programs_IpTable inputData, string slot)
        {
            // Device snapshot read before any write. It also serves as this method's return value.
            Programs_IpTable deviceIpTable = new Programs_IpTable();
            deviceIpTable.Entries = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, slot);
            deviceIpTable.EntriesCurrentKeyList = (deviceIpTable.Entries != null && deviceIpTable.Entries.Any()) ? deviceIpTable.Entries.Keys.ToList() : null;

            List<ProgramsIpTableEntryObject> updatedEntries = new List<ProgramsIpTableEntryObject>();

            // If Entries is null or empty, nothing is written, but deletion below still runs when
            // a key list is present.
            if (inputData.Entries != null && inputData.Entries.Any())
            {
                if (deviceIpTable.Entries != null && deviceIpTable.Entries.Any())
                {
                    //Common Entries to be updated in Device DB
                    IEnumerable<String> updatedEntriesKeys = inputData.Entries.Keys.Where(x => deviceIpTable.Entries.Keys.Contains(x));

                    // Existing device entries are merged with SetPartial. removePasswords keeps
                    // its default of false, so no masking happens on the device path.
                    updatedEntries = await UpdateExistingEntries(cid, updatedEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection, slot);

                    //New Entries to be added in Device DB
                    IEnumerable<String> newEntriesKeys = inputData.Entries.Keys.Where(x => !deviceIpTable.Entries.Keys.Contains(x));
                    // Keys not yet on the device are added, reusing the id of an outstanding entry
                    // with the same IpId and slot when one exists.
                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection, slot));
                }
                else
                {
                    Dictionary<string, ProgramsIpTableEntryObject>.KeyCollection newEntriesKeys = inputData.Entries.Keys;

                    var newEntries = await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection, slot);
                    updatedEntries.AddRange(newEntries);
                }
            }

            //Delete required Entries in Device DB
            if (inputData.EntriesCurrentKeyList != null)
            {
                // Removes stored device keys missing from the key list, plus any outstanding
                // tombstones for them.
                var deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceIpTable, slot);

                // Entries that were deleted in this call are dropped from the collected list by
                // IpId.
                updatedEntries.RemoveAll(x => deletedEntries.Exists(d => d.IpId == x.IpId));
            }

            // Returns the snapshot taken before the writes, not the state after them.
            return deviceIpTable;
        }

        /// <summary>
        /// Delete all entries from device DB
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        private async Task<List<ProgramsIpTableEntryObject>> DeleteAllEntriesFromDeviceDB(string cid)
        {
            List<ProgramsIpTableEntryObject> deletedEntries = new List<ProgramsIpTableEntryObject>();

            // Get List of Param Keys from device current DB
            JObject deviceJobject = GetDeviceFromDB(cid, ConfigurationSettings.DeviceCollection);
            // The slot list comes from the stored device document, so entries whose slot is not
            // listed there are not deleted.
            Programs devicePrograms = (deviceJobject != null) ? JsonConvert.DeserializeObject<Programs>(deviceJobject["Programs"].ToString()) : null;

            if (devicePrograms != null && devicePrograms.ProgramInstanceLibrary != null && devicePrograms.ProgramInstanceLibrary.Count > 0)
            {
                foreach (KeyValuePair<string, ProgramInstanceObject> deviceSlot in devicePrograms.ProgramInstanceLibrary)
                {

                    // Slots whose stored IpTable is null are skipped.
                    if (deviceSlot.Value != null && deviceSlot.Value.IpTable != null)
                    {
                        //Delete all entries of DeviceDB
                        await DeleteAllSlotEntriesFromDeviceDB(cid, deviceSlot.Key);
                    }
                }
            }

            return deletedEntries;
        }

        private async Task<List<ProgramsIpTableEntryObject>> DeleteAllSlotEntriesFromDeviceDB(string cid, string slot)
        {
            List<ProgramsIpTableEntryObject> deletedEntries = new List<ProgramsIpTableEntryObject>();
            Programs_IpTable deviceSlotIpTable = new Programs_IpTable();
            // One query loads every device entry of the slot.
            deviceSlotIpTable.Entries = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, slot);
            deviceSlotIpTable.EntriesCurrentKeyList = (deviceSlotIpTable.Entries != null && deviceSlotIpTable.Entries.Any()) ? deviceSlotIpTable.Entries.Keys.ToList() : null;

            if (deviceSlotIpTable.EntriesCurrentKeyList != null && deviceSlotIpTable.EntriesCurrentKeyList.Any())
            {
                // The same list is passed both as the keys to delete and as the current keys, so
                // each key passes the membership check in DeleteEntriesFromDB.
                await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deviceSlotIpTable.EntriesCurrentKeyList, deviceSlotIpTable.EntriesCurrentKeyList, slot);
            }

            if (deviceSlotIpTable.Entries != null && deviceSlotIpTable.Entries.Any())
            {
                // Returns the snapshot objects of the entries that were read for deletion.
                foreach (KeyValuePair<string, ProgramsIpTableEntryObject> entry in deviceSlotIpTable.Entries)
                    deletedEntries.Add(entry.Value);
            }
            return deletedEntries;
        }

        /// <summary>
        /// Deletes device DB entries
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="data"></param>
        /// <param name="deviceIpTable">Device DB ip table object</param>
        /// <param name="slot"></param>
        /// <returns></returns>
        private async Task<List<ProgramsIpTableEntryObject>> DeleteEntriesInDB(string cid, Programs_IpTable data, Programs_IpTable deviceIpTable, string slot)
        {
            List<String> deviceIpTableCurrentKeys = null;
            List<String> deletedEntriesKeys = null;
            List<ProgramsIpTableEntryObject> deletedEntries = new List<ProgramsIpTableEntryObject>();

            // Get outsandingupdates deletedentries
            Programs_IpTable oustandingUpdatesIpTable = new Programs_IpTable();
            // Only outstanding entries flagged IsDeleted are considered here, meaning the
            // tombstones a portal write left behind.
            oustandingUpdatesIpTable.Entries = GetEntriesFromDB(cid,ConfigurationSettings.OutstandingEntriesCollection, slot); 

            List<String> outstandingIpTableDeletedKeys = (oustandingUpdatesIpTable.Entries != null && oustandingUpdatesIpTable.Entries.Any()) 
                ? oustandingUpdatesIpTable.Entries.Where(x=> x.Value.IsDeleted==true).Select(x => x.Key).ToList() : null;

            // Keys come from the snapshot taken by the caller before its writes.
            if (deviceIpTable.Entries != null)
                deviceIpTableCurrentKeys = deviceIpTable.Entries.Keys.ToList();

            // Get all entries i.e. device as well as oustanding updated entries
            List<string> allEntriesCurrentKeys = GetUnionOfCurrentKeys(deviceIpTableCurrentKeys, outstandingIpTableDeletedKeys);

            // Find Entries which are to be deleted
            if (allEntriesCurrentKeys != null)
                deletedEntriesKeys = allEntriesCurrentKeys.ToList().Where(x => !data.EntriesCurrentKeyList.Contains(x)).ToList();

            // For example, device keys {A,B}, outstanding tombstones {C} and an incoming list [A]
            // give the union {A,B,C} and deletions {B,C}. B is removed from the device collection
            // and C from the outstanding one, because each call deletes only keys found in its own
            // list.
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Delete Entries in Device DB
                List<ProgramsIpTableEntryObject> deletedEntriesInDeviceDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deletedEntriesKeys, deviceIpTableCurrentKeys, slot);

                // Delete Entries in Outstanding Updates DB
                List<ProgramsIpTableEntryObject> deletedEntriesInOustandingDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection, deletedEntriesKeys, outstandingIpTableDeletedKeys, slot);

                // Both result lists are combined, so a key present in both collections appears
                // twice.
                deletedEntries.AddRange(deletedEntriesInDeviceDB);
                deletedEntries.AddRange(deletedEntriesInOustandingDB);
            }
            return deletedEntries;
        }

        /// <summary>
        /// handles Deleted entries in Outstanding DB
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="data"></param>
        /// <param name="outstandingIpTable"></param>
        /// <param name="deviceIpTable">Device DB ip table object</param>
        /// <param name="slot"></param>
        /// <param name="removePasswords"></param>
        /// <returns></returns>
        private static async Task<List<ProgramsIpTableEntryObject>> UpdateDeletedEntriesInDB(string cid, Programs_IpTable data, Programs_IpTable outstandingIpTable, Programs_IpTable deviceIpTable, string slot, bool removePasswords)
        {
            // Tombstoning counterpart of DeleteEntriesInDB for the portal path. Keys are never
            // hard-deleted here; they are flagged IsDeleted in the outstanding collection.
            List<String> deviceIpTableCurrentKeys = null;
            List<String> outstandingIpTableCurrentKeys = null;
            List<String> deletedEntriesKeys = null;
            List<ProgramsIpTableEntryObject> deletedEntries = new List<ProgramsIpTableEntryObject>();

            // The device keys come from the key list filled by the caller, which holds the same
            // keys as its Entries.
            if (deviceIpTable != null && deviceIpTable.EntriesCurrentKeyList != null)
                deviceIpTableCurrentKeys = deviceIpTable.EntriesCurrentKeyList.ToList();

            // Every outstanding key is counted, including entries already tombstoned.
            if (outstandingIpTable.Entries != null)
                outstandingIpTableCurrentKeys = outstandingIpTable.Entries.Keys.ToList();

            // Get All Entries Current keys i.e device  as well as oustanding updated 
            List<string> allEntriesCurrentKeys = GetUnionOfCurrentKeys(deviceIpTableCurrentKeys, outstandingIpTableCurrentKeys);

            // Find Entries which are to be deleted
            if (allEntriesCurrentKeys != null)
                deletedEntriesKeys = allEntriesCurrentKeys.ToList().Where(x => !data.EntriesCurrentKeyList.Contains(x)).ToList();

            // For example, device keys {A,B}, outstanding keys {B,C} and an incoming list [A] give
            // deletions {B,C}. Both are already outstanding, so both are flagged in place.
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Update Deleted Entries in outstanding updates DB
                foreach (string deletedEntryKey in deletedEntriesKeys)
                {
                    // The key already has an outstanding document, so that document is flagged
                    // instead of a new one being created.
                    if (outstandingIpTableCurrentKeys != null && outstandingIpTableCurrentKeys.Contains(deletedEntryKey))
                    {

                        // The read, the flag and the upsert run together inside Retry.Do, so each
                        // attempt starts from the stored copy current at that moment.
                        ProgramsIpTableEntryObject updatedDeletedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                        {
                            string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(ProgramsIpTableEntryObject).Name + "' and c.IpId='" + EscapeQueryValue(deletedEntryKey) + "' and c.CloudReferenceDeviceSlot='" + EscapeQueryValue(slot) + "'";
                            ProgramsIpTableEntryObject deletedEntry = Helpers.DictionaryEntries.GetEntry<ProgramsIpTableEntryObject>(ConfigurationSettings.OutstandingEntriesCollection, query);
                            // An entry already tombstoned returns null, so it is neither rewritten
                            // nor reported again.
                            if (deletedEntry.IsDeleted == false)
                            {
                                deletedEntry.IsDeleted = true;

                                // Masking is applied before the write, so the stored tombstone
                                // holds masked values when removePasswords is set.
                                if (removePasswords)
                                    deletedEntry = MaskPasswordFields.MaskPassword<ProgramsIpTableEntryObject>(deletedEntry, DIResolver.Log);

                                await Helpers.DictionaryEntries.UpsertEntryIfNotModified<ProgramsIpTableEntryObject>(ConfigurationSettings.OutstandingEntriesCollection, deletedEntry);
                                return deletedEntry;

                            }
                            return null;
                        });

                        if (updatedDeletedEntry != null)
                            deletedEntries.Add(updatedDeletedEntry);
                    }
                    else
                    {
                        // The key exists only on the device, so a new outstanding tombstone is
                        // built holding just the IpId and the flag.
                        ProgramsIpTableEntryObject deleteEntry = new ProgramsIpTableEntryObject();
                        deleteEntry.IpId = deletedEntryKey;
                        deleteEntry.IsDeleted = true;
                        //Find existing entry in DB and use that id
                        string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(ProgramsIpTableEntryObject).Name + "' and c.IpId='" + EscapeQueryValue(deletedEntryKey) + "' and c.CloudReferenceDeviceSlot='" + EscapeQueryValue(slot) + "'";

                        // The id of the device document with the same IpId and slot is reused, so
                        // the tombstone and the device entry share an id. Otherwise a new Guid is
                        // used.
                        ProgramsIpTableEntryObject existingentry = Helpers.DictionaryEntries.GetEntry<ProgramsIpTableEntryObject>(ConfigurationSettings.DeviceEntriesCollection, query);

                        if (existingentry != null)
                            deleteEntry.id = existingentry.id;
                        else
                            deleteEntry.id = Guid.NewGuid();

                        // Metadata for the cid is set on the tombstone the same way as on other
                        // newly written entries.
                        Helpers.DictionaryEntries.SetEntryMetadata<ProgramsIpTableEntryObject>(cid, deleteEntry);

                        if (removePasswords)
                            deleteEntry = MaskPasswordFields.MaskPassword<ProgramsIpTableEntryObject>(deleteEntry, DIResolver.Log);

                        await Helpers.DictionaryEntries.UpsertEntryIfNotModified<ProgramsIpTableEntryObject>(ConfigurationSettings.OutstandingEntriesCollection, deleteEntry);

                        deletedEntries.Add(deleteEntry);
                    }
                }
            }

            return deletedEntries;
        }

        /// <summary>
        /// Return Union of EntriesCurrentKeys of OutstandingDB and DeviceDB
        /// </summary>
        /// <param name="deviceIpTableCurrentKeys"></param>
        /// <param name="outstandingIpTableCurrentKeys"></param>
        /// <returns>a list of strings EntriesCurrentKeys</returns>
        private static List<String> GetUnionOfCurrentKeys(List<String> deviceIpTableCurrentKeys, List<String> outstandingIpTableCurrentKeys)
        {
            // Merges the two key lists. For example, ["1","2"] and ["2","3"] give ["1","2","3"],
            // since Union drops duplicates. If one list is null, the other list itself is
            // returned, not a copy, and two nulls give null.
            List<string> allEntriesCurrentKeys = null;

            if (deviceIpTableCurrentKeys != null && outstandingIpTableCurrentKeys != null)
                allEntriesCurrentKeys = (deviceIpTableCurrentKeys.Union(outstandingIpTableCurrentKeys)).ToList();
            else if (deviceIpTableCurrentKeys != null)
                allEntriesCurrentKeys = deviceIpTableCurrentKeys;
            else if (outstandingIpTableCurrentKeys != null)
                allEntriesCurrentKeys = outstandingIpTableCurrentKeys;

            return allEntriesCurrentKeys;
        }


        /// <summary>
        /// To update existing entries in the collection
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="existingEntriesKeys"></param>
        /// <param name="data"></param>
        /// <param name="collection"></param>
        /// <param name="removePasswords"></param>
        /// <returns></returns>
        private static async Task<List<ProgramsIpTableEntryObject>> UpdateExistingEntries(string cid, List<String> existingEntriesKeys, Programs_IpTable data, string collection, string slot, bool removePasswords = false)
        {
            // Each key must be present in data.Entries. The keys come from the caller's
            // intersection with stored keys.
            List<ProgramsIpTableEntryObject> updatedEntries = new List<ProgramsIpTableEntryObject>();
            foreach (String key in existingEntriesKeys)
            {
                // The read, merge and upsert run inside Retry.Do, so each attempt re-reads the
                // stored document before merging.
                ProgramsIpTableEntryObject updatedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(ProgramsIpTableEntryObject).Name + "' and c.IpId='" + EscapeQueryValue(key) + "' and c.CloudReferenceDeviceSlot='" + EscapeQueryValue(slot) + "'";
                    ProgramsIpTableEntryObject dbEntry = Helpers.DictionaryEntries.GetEntry<ProgramsIpTableEntryObject>(collection, query);

                    // The stored document is the base, and the incoming entry is applied with
                    // SetPartial. removePasswords is passed to the merge.
                    ProgramsIpTableEntryObject updatedDictionaryEntry = DocumentMerge.Merge<ProgramsIpTableEntryObject>(dbEntry, data.Entries[key], "", DeviceOperation.OperationEnum.SetPartial, DIResolver.Log, removePasswords);

                    dbEntry = updatedDictionaryEntry;
                    // Clearing the flag restores an outstanding entry that was tombstoned earlier
                    // and is now sent again.
                    dbEntry.IsDeleted = false;

                    await Helpers.DictionaryEntries.UpsertEntryIfNotModified<ProgramsIpTableEntryObject>(collection, dbEntry);

                    return dbEntry;

                });


                // The list collects whatever each retried block returned.
                updatedEntries.Add(updatedEntry);
            }

            return updatedEntries;
        }

        /// <summary>
        /// Unlike UpdateExistingEntries, this does no merge: the incoming entry becomes the stored
        /// document, and only the id and ETag are taken from the DB.
        /// </summary>
        private static async Task<List<ProgramsIpTableEntryObject>> ReplaceExistingEntriesInDB(string cid, List<String> existingEntriesKeys, Programs_IpTable data, string collection, string slot)
        {
            List<ProgramsIpTableEntryObject> updatedEntries = new List<ProgramsIpTableEntryObject>();
            foreach (String key in existingEntriesKeys)
            {
                ProgramsIpTableEntryObject replacedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    ProgramsIpTableEntryObject replaceEntry = new ProgramsIpTableEntryObject();
                    // The incoming object itself is modified and upserted, so the caller's
                    // dictionary sees the new id, ETag, metadata and IsDeleted.
                    replaceEntry = data.Entries[key];

                    Helpers.DictionaryEntries.SetEntryMetadata<ProgramsIpTableEntryObject>(cid, replaceEntry);

                    string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(ProgramsIpTableEntryObject).Name + "' and c.IpId='" + EscapeQueryValue(key) + "' and c.CloudReferenceDeviceSlot='" + EscapeQueryValue(slot) + "'";
                    ProgramsIpTableEntryObject dbEntry = Helpers.DictionaryEntries.GetEntry<ProgramsIpTableEntryObject>(collection, query);

                    // The stored id and ETag are copied so the upsert targets the existing
                    // document.
                    replaceEntry.id = dbEntry.id;
                    replaceEntry.IsDeleted = false;
                    replaceEntry.ETag = dbEntry.ETag;

                    await Helpers.DictionaryEntries.UpsertEntryIfNotModified<ProgramsIpTableEntryObject>(collection, replaceEntry);

                    return replaceEntry;

                });


                updatedEntries.Add(replacedEntry);
            }

            return updatedEntries;
        }


        /// <summary>
        /// To add New entries into outstandingupdates collection
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="newEntriesKeys"></param>
        /// <param name="data"></param>
        /// <param name="collection"></param>
        /// <returns></returns>
        private static async Task<List<ProgramsIpTableEntryObject>> AddEntriesInOutstandingUpdatesDB(string cid, IEnumerable<String> newEntriesKeys, Programs_IpTable data, string collection, string slot)
        {
            // Adds entries to the given collection, which callers set to the outstanding entries
            // collection. The id is looked up in the device entries collection.
            List<ProgramsIpTableEntryObject> newEntries = new List<ProgramsIpTableEntryObject>();
            foreach (String key in newEntriesKeys)
            {
                //Find existing entry in device DB and use that id
                string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(ProgramsIpTableEntryObject).Name + "' and c.IpId='" + EscapeQueryValue(key) + "' and c.CloudReferenceDeviceSlot='" + EscapeQueryValue(slot) + "'";

                // Finds the device copy of the same IpId and slot so the outstanding entry can
                // share its id.
                ProgramsIpTableEntryObject existingEntry = Helpers.DictionaryEntries.GetEntry<ProgramsIpTableEntryObject>(ConfigurationSettings.DeviceEntriesCollection, query);

                // The incoming object itself is modified and stored, so the caller's Entries
                // dictionary reflects the id and metadata.
                ProgramsIpTableEntryObject newEntry = data.Entries[key];

                if (existingEntry != null)
                    newEntry.id = existingEntry.id;
                else
                    newEntry.id = Guid.NewGuid();

                Helpers.DictionaryEntries.SetEntryMetadata<ProgramsIpTableEntryObject>(cid, newEntry);
                // New entries always start as live (not deleted).
                newEntry.IsDeleted = false;
                newEntries.Add(newEntry);

                await Helpers.DictionaryEntries.UpsertEntryIfNotModified<ProgramsIpTableEntryObject>(collection, newEntry);
            }

            return newEntries;
        }

        /// <summary>
        /// To add New entries into Device collection
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="newEntriesKeys"></param>
        /// <param name="data"></param>
        /// <param name="collection"></param>
        /// <returns></returns>
        private static async Task<List<ProgramsIpTableEntryObject>> AddEntriesInDeviceDB(string cid, IEnumerable<String> newEntriesKeys, Programs_IpTable data, string collection, string slot)
        {
            // Mirror of AddEntriesInOutstandingUpdatesDB for the device side: the id is looked up
            // in the outstanding collection and the write goes to the given collection.
            List<ProgramsIpTableEntryObject> newEntries = new List<ProgramsIpTableEntryObject>();
            foreach (String key in newEntriesKeys)
            {
                //Find existing entry in DB and use that id
                string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(ProgramsIpTableEntryObject).Name + "' and c.IpId='" + EscapeQueryValue(key) + "' and c.CloudReferenceDeviceSlot='" + EscapeQueryValue(slot) + "'";

                // Reusing an outstanding entry's id keeps one id for the same IpId and slot across
                // both collections.
                ProgramsIpTableEntryObject existingentry = Helpers.DictionaryEntries.GetEntry<ProgramsIpTableEntryObject>(ConfigurationSettings.OutstandingEntriesCollection, query);

                ProgramsIpTableEntryObject newEntry = data.Entries[key];

                if (existingentry != null)
                    newEntry.id = existingentry.id;
                else
                    newEntry.id = Guid.NewGuid();

                Helpers.DictionaryEntries.SetEntryMetadata<ProgramsIpTableEntryObject>(cid, newEntry);

                // New device entries always start as live.
                newEntry.IsDeleted = false;

                newEntries.Add(newEntry);

                await Helpers.DictionaryEntries.UpsertEntryIfNotModified<ProgramsIpTableEntryObject>(collection, newEntry);
            }

            return newEntries;
        }

        /// <summary>
        /// Deletes entries from provided Cosmos DB
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="collection"></param>
        /// <param name="deletedEntriesKeys"></param>
        /// <returns></returns>
        private static async Task<List<ProgramsIpTableEntryObject>> DeleteEntriesFromDB(string cid, string collection, List<String> deletedEntriesKeys, List<String> ipTableCurrentKeys, string slot)
        {
            // Deletes only keys that appear in ipTableCurrentKeys, so a null list deletes nothing.
            // For example, keys to delete {B,C} with current keys {B} delete only B.
            List<ProgramsIpTableEntryObject> deletedEntries = new List<ProgramsIpTableEntryObject>();
            foreach (String deletedEntryKey in deletedEntriesKeys)
            {
                string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(ProgramsIpTableEntryObject).Name + "' and c.IpId='" + EscapeQueryValue(deletedEntryKey) + "' and c.CloudReferenceDeviceSlot='" + EscapeQueryValue(slot) + "'";

                if (ipTableCurrentKeys != null && ipTableCurrentKeys.Contains(deletedEntryKey))
                {
                    // Each entry is re-queried to get its stored id, and a key with no stored
                    // document is skipped.
                    ProgramsIpTableEntryObject deletedEntry = Helpers.DictionaryEntries.GetEntry<ProgramsIpTableEntryObject>(collection, query);

                    if (deletedEntry != null)
                    {
                        // The delete uses the stored id together with the collection and cid.
                        await Helpers.DictionaryEntries.DeleteEntry(deletedEntry.id.ToString(), collection, cid);

                        // The list holds the documents as they were read just before deletion.
                        deletedEntries.Add(deletedEntry);
                    }
                }
            }
            return deletedEntries;
        }
        #endregion

        #region private functions

        /// <summary>
        /// Loads the first device document for the cid from the named collection. Callers use it
        /// with both the device and outstanding collections. It returns null when no document
        /// matches.
        /// </summary>
        private static JObject GetDeviceFromDB(string cid, string collectionName)
        {
            JObject jsonString = null;

            string nativeQ = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "'";
            // The Decrypt extension is applied to the whole result list before the first item is
            // taken.
            Crestron.Device.Models.Device device = DIResolver.DocDB.Get<Crestron.Device.Models.Device>(collectionName, nativeQ).ToList().Decrypt().FirstOrDefault();

            if (device != null)
                jsonString = JObject.Parse(JsonConvert.SerializeObject(device));
            return jsonString;
        }

        /// <summary>
        /// Prepares a value for embedding in a single-quoted query string. Backslashes are doubled
        /// first, then apostrophes get a backslash, so the added backslashes are not doubled again.
        /// For example, O'Neil becomes O\'Neil. Null is returned as null.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        #endregion private functions


    }
}
