/*
 * Splits a SystemClock component's NTP server dictionary into separate per-server documents and
 * reassembles it on reads. Each document is stored in either the device entries collection or the
 * outstanding updates collection, with PropertyType "Servers", the device cid and a ServerId key.
 * Reads query these documents by cid and PropertyType, key them by ServerId into Ntp.Servers, and
 * derive Ntp.ServersCurrentKeyList from the keys. Portal writes go to the outstanding collection:
 * stored keys are merged, unseen keys are added, and dropped keys get a record flagged IsDeleted.
 * Device writes go to the device collection and physically delete dropped entries. Returned
 * components have Servers removed, so the component carries at most the key list while the entries
 * live in their own documents.
 */
namespace Crestron.Utilities.DictionaryComponents.Processors
{
    using Crestron.Component.Models;
    using Crestron.Utilities.DictionaryComponents.Helpers;
    using Crestron.Utilities.DeviceDBOperations.Helpers;
using ConfigurationSettings = Crestron.Utilities.DictionaryComponents.Helpers.ConfigurationSettings;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// System clock class
    /// </summary>
    public class SystemClockProcessor
    {
        /// <summary>
        /// Read once, when the type is first used, and shared by every Retry.Do call in the class;
        /// a non-numeric setting makes Convert.ToInt32 throw at that point.
        /// </summary>
        private static int _retryCount = Convert.ToInt32(DIResolver.Config["OperationRetryCount"]);
        /// <summary>
        /// Interpreted as seconds, because every use wraps it in TimeSpan.FromSeconds.
        /// </summary>
        private static int _retryInterval = Convert.ToInt32(DIResolver.Config["OperationRetryInterval"]);
        /// <summary>
        /// Method to update component from outstandingupdates DB
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public SystemClock BuildFromDatabase(string cid)
        {
            SystemClock systemClock = new SystemClock { Ntp = new Ntp() };
            // The query projects only the SystemClock value of the matching device document, and
            // the cid is escaped before it is spliced into the quoted literal.
            systemClock = DIResolver.DocDB.Get<SystemClock>("Devices", "select value c.SystemClock from c where c.cid = '" + EscapeQueryValue(cid) + "'").AsEnumerable().FirstOrDefault() ?? new SystemClock();
            // A stored SystemClock may have no Ntp object, and the following lines assign into
            // Ntp.
            systemClock.Ntp = systemClock.Ntp ?? new Ntp();
            List<Servers> serversList;
            var query = $"select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(Servers).Name + "'";
            serversList = DictionaryEntries.GetEntries<Servers>(ConfigurationSettings.DeviceEntriesCollection, query);
            var dict = new GenericDictionary<string, Servers>();
            // Unlike GetEntriesFromDB, an entry with no ServerId is not skipped here; it is given
            // a fresh GUID key, so it still appears in the result.
            foreach (var server in serversList)
            {
                if (string.IsNullOrEmpty(server.ServerId))
                    server.ServerId = System.Guid.NewGuid().ToString();
                dict.Add(server.ServerId, server);
            }
            systemClock.Ntp.Servers = dict;
            // The key list follows the dictionary's enumeration order; for example, servers stored
            // as X and Y produce the list [X, Y].
            systemClock.Ntp.ServersCurrentKeyList = systemClock.Ntp.Servers.Select(x => x.Key).ToList();
            return systemClock;
        }

        /// <summary>
        /// Method to get component entries from outstanding updates DB
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            // Builds a component that holds only the Ntp server entries from the outstanding
            // collection. Every other SystemClock property is left at its default.
            SystemClock systemClock = new SystemClock { Ntp = new Ntp() };
            try
            {
                // GetEntriesFromDB returns null when the cid has no entries, so the next line
                // swaps in an empty dictionary; the JSON then has an empty Servers object instead
                // of null.
                systemClock.Ntp.Servers = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
                systemClock.Ntp.Servers = systemClock?.Ntp?.Servers != null ? systemClock.Ntp.Servers : new GenericDictionary<string, Servers>();
                // When there are no servers, this yields an empty key list rather than null, which
                // matches the empty Servers object.
                systemClock.Ntp.ServersCurrentKeyList = systemClock?.Ntp?.Servers != null && systemClock.Ntp.Servers.Any() ? systemClock.Ntp.Servers.Select(x => x.Key).ToList() : new List<string>();
            }
            catch (Exception ex)
            {
                // The error line carries the cid, and the exception is logged on its own line
                // before it is rethrown to the caller.
                DIResolver.Log.Write(("Error while getting component SystemClock from outstandingupdates DB"), "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw ex;
            }
            JObject componentJObj = JObject.FromObject(systemClock);
            return componentJObj;
        }

        /// <summary>
        /// Method to get component entries from Device DB
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            // The same assembly as the outstanding variant, but it reads the device entries
            // collection, so it reflects what the device last reported.
            SystemClock systemClock = new SystemClock { Ntp = new Ntp() };
            try
            {
                systemClock.Ntp.Servers = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
                systemClock.Ntp.Servers = systemClock?.Ntp?.Servers != null ? systemClock.Ntp.Servers : new GenericDictionary<string, Servers>();
                systemClock.Ntp.ServersCurrentKeyList = systemClock?.Ntp?.Servers != null && systemClock.Ntp.Servers.Any() ? systemClock.Ntp.Servers.Select(x => x.Key).ToList() : new List<string>();
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(("Error while getting component SystemClock from Device DB"), "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw ex;
            }
            JObject componentJObj = JObject.FromObject(systemClock);
            return componentJObj;
        }

        /// <summary>
        /// Method to update component from outstandingupdates DB
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            // Variant that works on entry documents the caller has already fetched, so it runs no
            // query of its own. The entries are filtered and keyed by GetEntriesFromDBNew.
            SystemClock systemClock = new SystemClock { Ntp = new Ntp() };
            try
            {
                systemClock.Ntp.Servers = GetEntriesFromDBNew(outstandingEntries);
                systemClock.Ntp.Servers = systemClock?.Ntp?.Servers != null ? systemClock.Ntp.Servers : new GenericDictionary<string, Servers>();
                systemClock.Ntp.ServersCurrentKeyList = systemClock?.Ntp?.Servers != null && systemClock.Ntp.Servers.Any() ? systemClock.Ntp.Servers.Select(x => x.Key).ToList() : new List<string>();
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(("Error while getting component SystemClock from outstandingupdates DB"), "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw ex;
            }
            JObject componentJObj = JObject.FromObject(systemClock);
            return componentJObj;
        }

        /// <summary>
        /// Method to get component entries from Device DB
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            // Device-side twin of GetComponentEntriesFromOutstandingDBNew, built from preloaded
            // device entry documents.
            SystemClock systemClock = new SystemClock { Ntp = new Ntp() };
            try
            {
                systemClock.Ntp.Servers = GetEntriesFromDBNew(deviceEntries);
                systemClock.Ntp.Servers = systemClock?.Ntp?.Servers != null ? systemClock.Ntp.Servers : new GenericDictionary<string, Servers>();
                systemClock.Ntp.ServersCurrentKeyList = systemClock?.Ntp?.Servers != null && systemClock.Ntp.Servers.Any() ? systemClock.Ntp.Servers.Select(x => x.Key).ToList() : new List<string>();
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(("Error while getting component SystemClock from Device DB"), "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw ex;
            }
            return JObject.FromObject(systemClock);
        }

        /// <summary>
        /// Turns raw entry documents into a ServerId-keyed dictionary. It returns null for null or
        /// empty input and when no document has PropertyType "Servers".
        /// </summary>
        private GenericDictionary<string, Servers> GetEntriesFromDBNew(List<JObject> entries)
        {
            if (entries != null && entries.Count > 0)
            {
                // Documents with no PropertyType token, or a different one, are dropped. For
                // example, three documents where one has PropertyType "Other" leave two
                // candidates.
                var entriesDB = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(Servers).Name);
                if (entriesDB != null && entriesDB.Any())
                {
                    // The filtered JObjects are serialized and then deserialized as a list, which
                    // maps them onto Servers instances in a single pass.
                    var entriesList = JsonConvert.DeserializeObject<List<Servers>>(JsonConvert.SerializeObject(entriesDB));
                    var dict = new GenericDictionary<string, Servers>();
                    foreach (var entry in entriesList)
                    {
                        // Entries with a null or empty ServerId are skipped. Continuing the
                        // example, if one of the two candidates lacks a ServerId, the dictionary
                        // ends up with one key.
                        if (!string.IsNullOrEmpty(entry.ServerId))
                            dict.Add(entry.ServerId, entry);
                    }
                    return dict;
                }
            }

            return null;
        }

        /// <summary>
        /// Method to update ServerCurrentKeyList of Component for EngineeringPortal
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            // Rebuilds Ntp.ServersCurrentKeyList from the keys of Ntp.Servers and keeps the
            // Servers entries in the output. A null or JSON-null component is returned unchanged.
            SystemClock systemClock = null;
            try
            {
                if (component == null || component.Type == JTokenType.Null)
                    return component;
                systemClock = JsonConvert.DeserializeObject<SystemClock>(component.ToString());
                systemClock.Ntp = systemClock.Ntp ?? new Ntp();
                // When the component has no Servers, the key list is set to null, which overwrites
                // any list the component already carried.
                systemClock.Ntp.ServersCurrentKeyList = systemClock.Ntp?.Servers?.Keys.ToList();
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(("Error while ServersCurrentKeyList for component SystemClock " + JsonConvert.SerializeObject(component)), "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw ex;
            }
            return JObject.FromObject(systemClock);
        }

        /// <summary>
        /// Method to remove dictionary entries
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            // Strips both the server entries and the key list from a component. The result always
            // has an Ntp object, even when the input had none.
            if (component == null || component.Type == JTokenType.Null)
                return component;
            SystemClock systemClock = null;

            try
            {
                systemClock = JsonConvert.DeserializeObject<SystemClock>(component.ToString());
                systemClock.Ntp = systemClock.Ntp ?? new Ntp();
                // Both Servers and the key list are nulled, so after serialization the component
                // keeps only its non-dictionary NTP settings.
                systemClock.Ntp.Servers = null;
                systemClock.Ntp.ServersCurrentKeyList = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(("Error while RemoveDictionaryEntries from component SystemClock " + component.ToString()), "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw ex;
            }
            var componentJObj = (systemClock != null ? JObject.FromObject(systemClock) : null);
            return componentJObj;
        }

        /// <summary>
        /// Method to delete entries after comparing with outstandingupdates db entries
        /// </summary>
        /// <param name="cid"></param>
        public async Task<bool> DeleteOutstandinUpdatesEntries(string cid)
        {
            // Removes every outstanding-update server entry for the cid, one document at a time,
            // by document id. It returns true once the loop finishes; a failed delete surfaces as
            // an exception rather than as false.
            var entries = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    if (!string.IsNullOrEmpty(entry.Value.id.ToString()))
                        await DictionaryEntries.DeleteEntry(entry.Value.id.ToString(), ConfigurationSettings.OutstandingEntriesCollection, cid);
                }
            }
            return true;
        }

        /// <summary>
        /// Method to update component from portal
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            // Records a portal edit of the server dictionary in the outstanding collection and
            // returns the component without Servers or the key list. When neither Servers nor the
            // key list is present, which includes a component with no Ntp, the input is returned
            // as is and nothing is written.
            SystemClock updatedSystemClock;
            try
            {
                updatedSystemClock = JsonConvert.DeserializeObject<SystemClock>(updatedComponent.ToString());

                if (updatedSystemClock.Ntp?.Servers == null
                    && updatedSystemClock.Ntp?.ServersCurrentKeyList == null)
                    return updatedComponent;

                // update entries in the outstanding temporary DB 
                var outstandingSystemClock = await UpdateOutstandingEntriesInDB(cid, updatedSystemClock, removePasswords);
                outstandingSystemClock.Ntp = outstandingSystemClock.Ntp ?? new Ntp();

                // Ntp cannot be null here, because the early return above covers the case where
                // both Ntp members are unreachable.
                updatedSystemClock.Ntp.Servers = null;
                updatedSystemClock.Ntp.ServersCurrentKeyList = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write(("Error while updating component SystemClock from Portal : " + updatedComponent.ToString() + " from device"), "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw ex;
            }
            // The returned component keeps every non-server SystemClock field exactly as the
            // portal sent it.
            var response = updatedSystemClock != null ? JObject.FromObject(updatedSystemClock) : null;
            return response;
        }

        /// <summary>
        /// Method to update components entries into DB
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject systemClockJObject)
        {
            // Applies a partial update reported by the device to the device entries collection. A
            // null or JSON-null input writes nothing and returns null.
            SystemClock updatedSystemClock = null;
            try
            {
                if (systemClockJObject != null && !(systemClockJObject.Type == JTokenType.Null))
                {
                    updatedSystemClock = JsonConvert.DeserializeObject<SystemClock>(systemClockJObject.ToString());

                    // The write happens only when the device sent servers or a key list. A key
                    // list on its own still triggers deletion of any stored key that is missing
                    // from it.
                    if (updatedSystemClock.Ntp?.ServersCurrentKeyList != null || updatedSystemClock.Ntp?.Servers != null)
                    {
                        // update entries in the device DB 
                        await UpdateDeviceEntriesInDB(cid, updatedSystemClock);
                    }
                    // Only Servers is removed; unlike the portal path, the device's key list stays
                    // on the returned component.
                    if (updatedSystemClock.Ntp != null)
                        updatedSystemClock.Ntp.Servers = null;
                }
            }
            catch (Exception ex)
            {
                if (systemClockJObject != null)
                    DIResolver.Log.Write(("Error while updating component SystemClock from Device: " + systemClockJObject.ToString() + " from device"), "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw ex;
            }
            var response = updatedSystemClock != null ? JObject.FromObject(updatedSystemClock) : null;
            return response;
        }

        /// <summary>
        /// Replaces the component's key list with the keys stored in the device entries collection
        /// and removes Servers. A null input yields a component that holds just that list.
        /// </summary>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject systemClockObject)
        {
            SystemClock systemClock = null;
            try
            {
                if (systemClockObject != null && !(systemClockObject.Type == JTokenType.Null))
                    systemClock = JsonConvert.DeserializeObject<SystemClock>(systemClockObject.ToString());
                else
                    systemClock = new SystemClock { Ntp = new Ntp() };
                systemClock.Ntp = systemClock.Ntp ?? new Ntp();

                var deviceEntries = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
                // When the device collection holds no entries for the cid, the list is null rather
                // than empty.
                systemClock.Ntp.ServersCurrentKeyList = deviceEntries != null && deviceEntries.Any() ? deviceEntries.Keys.ToList() : null;
                systemClock.Ntp.Servers = null;
            }
            catch (Exception ex)
            {
                if (systemClockObject != null)
                    DIResolver.Log.Write(("Error while updating component SystemClock from Device: " + systemClockObject.ToString() + " from device"), "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw ex;
            }
            var response = systemClock != null ? JObject.FromObject(systemClock) : null;
            return response;
        }

        /// <summary>
        /// Treats the device payload as the complete server set. A null component, or one that
        /// lacks either Servers or the key list, deletes all stored device entries. Otherwise the
        /// stored set is replaced to match the payload.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject systemClockJObject)
        {
            SystemClock updatedSystemClock = null;
            try
            {
                // In this branch updatedSystemClock stays null, so the method returns null after
                // wiping the device entries.
                if (systemClockJObject == null || systemClockJObject.Type == JTokenType.Null)
                {
                    await DeleteAllEntriesFromDeviceDB(cid);
                }
                else if (systemClockJObject != null && !(systemClockJObject.Type == JTokenType.Null))
                {
                    updatedSystemClock = systemClockJObject.ToObject<SystemClock>();
                    // Both members are required for a replace, because the replace path needs
                    // Servers for the content and the key list to decide which stored keys to
                    // delete.
                    if (updatedSystemClock.Ntp?.Servers == null || updatedSystemClock.Ntp?.ServersCurrentKeyList == null)
                        await DeleteAllEntriesFromDeviceDB(cid);
                    else
                        await ReplaceDeviceEntriesInDB(cid, updatedSystemClock);
                    updatedSystemClock.Ntp = updatedSystemClock.Ntp ?? new Ntp();
                    // Servers is removed from the response, but the key list is kept.
                    updatedSystemClock.Ntp.Servers = null;
                }
            }
            catch (Exception ex)
            {
                if (systemClockJObject != null)
                    DIResolver.Log.Write(("Error while updating Full component SystemClock from Device : " + systemClockJObject.ToString() + " from device"), "", "", "", cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                DIResolver.Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw ex;
            }
            var response = updatedSystemClock != null ? JObject.FromObject(updatedSystemClock) : null;
            return response;
        }

        /// <summary>
        /// Makes the device collection match the payload. Keys already stored are fully replaced,
        /// unseen keys are added, and stored keys missing from the key list are deleted. For
        /// example, with stored {A, B}, payload Servers {B, C} and key list [B, C]: B is replaced,
        /// C is added and A is deleted.
        /// </summary>
        private async Task<SystemClock> ReplaceDeviceEntriesInDB(string cid, SystemClock inputData)
        {
            var deviceSystemClock = new SystemClock { Ntp = new Ntp() };
            // This snapshot is taken before any write, and both the split below and the later
            // deletion step compare against it.
            deviceSystemClock.Ntp.Servers = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceSystemClock.Ntp.ServersCurrentKeyList = deviceSystemClock.Ntp?.Servers != null && deviceSystemClock.Ntp.Servers.Any() ? deviceSystemClock.Ntp.Servers.Keys.ToList() : null;

            List<Servers> entries = new List<Servers>();
            // When the payload has no servers, nothing is added or replaced, but the deletion step
            // below can still run.
            if (inputData.Ntp?.Servers != null && inputData.Ntp.Servers.Any())
            {
                if (deviceSystemClock.Ntp?.Servers != null && deviceSystemClock.Ntp.Servers.Any())
                {
                    // Keys present both in the payload and in the stored snapshot go to the full
                    // replace.
                    var existingEntriesKeys = inputData.Ntp?.Servers?.Keys.Where(x => deviceSystemClock.Ntp.Servers.Keys.Contains(x));
                    var replacedEntries = await ReplaceExistingEntriesInDB(cid, existingEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    if (replacedEntries != null)
                        entries = replacedEntries;
                    // Payload keys not yet stored are inserted as new documents.
                    var newEntriesKeys = inputData.Ntp?.Servers?.Keys.Where(x => !deviceSystemClock.Ntp.Servers.Keys.Contains(x));
                    var newEntries = await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    if (newEntries != null)
                        entries.AddRange(newEntries);
                }
                else
                {
                    var newEntriesKeys = inputData.Ntp?.Servers?.Keys;
                    var newEntries = await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    if (newEntries != null)
                        entries.AddRange(newEntries);
                }
            }

            // Because deletions are computed against the snapshot taken before the writes, keys
            // added in this call are not in the stored set and cannot be deleted here.
            if (inputData.Ntp?.ServersCurrentKeyList != null)
            {
                var deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceSystemClock);
                if (deletedEntries != null)
                    entries.AddRange(deletedEntries);
            }
            // Callers receive the stored entries as they were before the replace, not the new
            // state.
            return deviceSystemClock;
        }


        /// <summary>
        /// Method to get dictioanry entries from DB
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="collectionName"></param>
        /// <returns></returns>
        private GenericDictionary<string, Servers> GetEntriesFromDB(string cid, string collectionName)
        {
            List<Servers> entries;
            // Both cid and the type name are embedded in single-quoted SQL literals, and the cid
            // is escaped first.
            var query = $"select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(Servers).Name + "'";
            entries = DictionaryEntries.GetEntries<Servers>(collectionName, query);
            if (entries != null && entries.Any())
            {
                var dict = new GenericDictionary<string, Servers>();
                foreach (var entry in entries)
                {
                    if (!string.IsNullOrEmpty(entry.ServerId))
                        dict.Add(entry.ServerId, entry);
                }
                return dict;
            }
            return null;
        }
        /// <summary>
        /// Method to update dictioanry entries in DB
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="collectionName"></param>
        /// <returns></returns>
        private async Task<SystemClock> UpdateOutstandingEntriesInDB(string cid, SystemClock inputData, bool removePasswords)
        {
            var outstandingSystemClock = new SystemClock { Ntp = new Ntp() };
            outstandingSystemClock.Ntp.Servers = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            outstandingSystemClock.Ntp.ServersCurrentKeyList = outstandingSystemClock.Ntp?.Servers != null && outstandingSystemClock.Ntp.Servers.Any() ? outstandingSystemClock.Ntp.Servers.Select(x => x.Key).ToList() : null;
            List<Servers> updatedEntries= new List<Servers>();
            if (inputData.Ntp?.Servers != null && inputData.Ntp.Servers.Any())
            {
                if (outstandingSystemClock.Ntp?.Servers != null && outstandingSystemClock.Ntp.Servers.Any())
                {
                    // Merging, rather than replacing, lets a portal edit that sends only some
                    // fields of a server keep the other fields already recorded.
                    var existingEntriesKeys = inputData.Ntp?.Servers?.Keys.Where(x => outstandingSystemClock.Ntp.Servers.Keys.Contains(x));
                    updatedEntries= await UpdateExistingEntries(cid, existingEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection, removePasswords);
                    var newEntriesKeys = inputData.Ntp?.Servers?.Keys.Where(x => !outstandingSystemClock.Ntp.Servers.Keys.Contains(x));
                    // New outstanding entries reuse the document id of a matching device entry
                    // when one exists; see AddEntriesInOutstandingUpdatesDB.
                    var newEntries = await AddEntriesInOutstandingUpdatesDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection);
                    if (newEntries != null)
                        updatedEntries.AddRange(newEntries);
                }
                else
                {
                    // With no outstanding entries for the cid, every payload key takes the add
                    // path.
                    var newEntriesKeys = inputData.Ntp?.Servers?.Keys;
                    var newEntries = await AddEntriesInOutstandingUpdatesDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection);
                    if (newEntries != null)
                        updatedEntries.AddRange(newEntries);
                }
            }

            // Deletions are recorded only when the portal sent a key list; Servers alone never
            // removes anything.
            if (inputData.Ntp?.ServersCurrentKeyList != null)
            {
                var deletedEntries = await UpdateDeletedEntriesInDB(cid, inputData, outstandingSystemClock, removePasswords);
                if (deletedEntries != null)
                    updatedEntries.AddRange(deletedEntries);
            }
            return outstandingSystemClock;
        }

        /// <summary>
        /// Method to update dictioanry entries in DB
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="collectionName"></param>
        /// <returns></returns>
        private async Task<SystemClock> UpdateDeviceEntriesInDB(string cid, SystemClock inputData)
        {
            var deviceSystemClock = new SystemClock { Ntp = new Ntp() };
            deviceSystemClock.Ntp.Servers = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceSystemClock.Ntp.ServersCurrentKeyList = deviceSystemClock.Ntp?.Servers != null && deviceSystemClock.Ntp.Servers.Any() ? deviceSystemClock.Ntp.Servers.Keys.ToList() : null;

            List<Servers> entries = new List<Servers>();
            if (inputData.Ntp?.Servers != null && inputData.Ntp.Servers.Any())
            {
                if (deviceSystemClock.Ntp?.Servers != null && deviceSystemClock.Ntp.Servers.Any())
                {
                    var existingEntriesKeys = inputData.Ntp?.Servers?.Keys.Where(x => deviceSystemClock.Ntp.Servers.Keys.Contains(x));
                    // Merge rather than replace, so a partial device report keeps fields it did
                    // not send; no password removal is requested on this path.
                    var replacedEntries = await UpdateExistingEntries(cid, existingEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    if (replacedEntries != null)
                        entries = replacedEntries;
                    var newEntriesKeys = inputData.Ntp?.Servers?.Keys.Where(x => !deviceSystemClock.Ntp.Servers.Keys.Contains(x));
                    var newEntries = await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    if (newEntries != null)
                        entries.AddRange(newEntries);
                }
                else
                {
                    var newEntriesKeys = inputData.Ntp?.Servers?.Keys;
                    var newEntries = await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    if (newEntries != null)
                        entries.AddRange(newEntries);
                }
            }

            if (inputData.Ntp?.ServersCurrentKeyList != null)
            {
                // Deletion removes documents from both the device and the outstanding collections,
                // so a server the device dropped is also cleared from pending portal changes.
                var deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceSystemClock);
                // DeleteEntriesInDB always returns a list, so Exists is safe here; the effect is
                // that deleted servers are not also counted among the updated ones.
                entries.RemoveAll(x => deletedEntries.Exists(d => d.ServerId == x.ServerId));
            }
            return deviceSystemClock;
        }

        /// <summary>
        /// Deletes every device-collection server entry for the cid and returns the entries as they
        /// were read before the deletion.
        /// </summary>
        private async Task<List<Servers>> DeleteAllEntriesFromDeviceDB(string cid)
        {
            var deletedEntries = new List<Servers>();
            var deviceSystemClock = new SystemClock { Ntp = new Ntp() };
            deviceSystemClock.Ntp.Servers = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceSystemClock.Ntp.ServersCurrentKeyList = deviceSystemClock.Ntp?.Servers != null && deviceSystemClock.Ntp.Servers.Any() ? deviceSystemClock.Ntp.Servers.Keys.ToList() : null;

            if (deviceSystemClock.Ntp?.ServersCurrentKeyList != null && deviceSystemClock.Ntp.ServersCurrentKeyList.Any())
            {
                // The same key list is passed as both the keys to delete and the stored keys, so
                // every key passes the membership check in DeleteEntriesFromDB.
                await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deviceSystemClock.Ntp?.ServersCurrentKeyList, deviceSystemClock.Ntp?.ServersCurrentKeyList);
            }

            if (deviceSystemClock.Ntp?.Servers != null && deviceSystemClock.Ntp.Servers.Any())
            {
                foreach (var entry in deviceSystemClock.Ntp?.Servers)
                    deletedEntries.Add(entry.Value);
            }

            return deletedEntries;
        }

        /// <summary>
        /// Works out which servers the device dropped and removes them from both collections. The
        /// candidates are all stored device keys plus the outstanding keys already flagged
        /// IsDeleted, minus the keys in the payload's key list.
        /// </summary>
        private async Task<List<Servers>> DeleteEntriesInDB(string cid, SystemClock data, SystemClock deviceSystemClock)
        {
            List<string> deviceServerCurrentKeys = null;
            List<string> outstandingServerCurrentKeys = null;
            List<string> unionOfKeys = null;
            List<string> deletedKeys = null;
            var deletedEntries = new List<Servers>();

            var outstandingSystemClock = new SystemClock { Ntp = new Ntp() };
            outstandingSystemClock.Ntp.Servers = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            // Only outstanding entries whose IsDeleted is true count as candidates; outstanding
            // edits that are not deletions are left alone.
            outstandingServerCurrentKeys = outstandingSystemClock.Ntp?.Servers != null && outstandingSystemClock.Ntp.Servers.Any() ? outstandingSystemClock.Ntp?.Servers?.Where(x => x.Value.IsDeleted.HasValue && x.Value.IsDeleted == true).Select(x => x.Key).ToList() : null;

            if (deviceSystemClock?.Ntp?.Servers != null)
                deviceServerCurrentKeys = deviceSystemClock.Ntp?.Servers?.Keys.ToList();

            unionOfKeys = GetUnionOfCurrentKeys(deviceServerCurrentKeys, outstandingServerCurrentKeys);
            if (unionOfKeys != null)
                deletedKeys = unionOfKeys.ToList().Where(x => data != null && !data.Ntp.ServersCurrentKeyList.Contains(x)).ToList();

            if (deletedKeys != null && deletedKeys.Any())
            {
                // Each collection deletes only keys it actually holds. In the example, the device
                // collection removes A, and the outstanding collection removes A and C.
                var deletedDeviceEntries = await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deletedKeys, deviceServerCurrentKeys);
                var deletedOutstandingEntries = await DeleteEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection, deletedKeys, outstandingServerCurrentKeys);
                deletedEntries.AddRange(deletedDeviceEntries);
                deletedEntries.AddRange(deletedOutstandingEntries);
            }
            return deletedEntries;
        }

        /// <summary>
        /// Portal deletion path. It does not remove documents; it writes a record flagged IsDeleted
        /// into the outstanding collection for each dropped key. The candidates are the key list
        /// stored on the device document plus every outstanding key, minus the keys the portal
        /// kept.
        /// </summary>
        private static async Task<List<Servers>> UpdateDeletedEntriesInDB(string cid, SystemClock data, SystemClock outstandingSystemClock, bool removePasswords)
        {
            List<string> deviceServerCurrentKeys = null;
            List<string> outstandingServerCurrentKeys = null;
            List<string> unionOfKeys = null;
            List<string> deletedKeys = null;
            var deletedEntries = new List<Servers>();

            // Device keys come from the key list saved on the device document itself, not from the
            // device entries collection as in DeleteEntriesInDB.
            var device = DIResolver.DocDB.Get<JObject>("Devices", "SELECT * FROM c where c.cid ='" + EscapeQueryValue(cid) + "'").ToList().FirstOrDefault();
            SystemClock deviceSystemClock = null;
            // When the device document has no SystemClock, the token serializes as null and
            // deserializes to a null SystemClock, so only outstanding keys are candidates.
            if (device != null && !(device.Type == JTokenType.Null))
                deviceSystemClock = JsonConvert.DeserializeObject<SystemClock>(JsonConvert.SerializeObject(device["SystemClock"]));

            if (deviceSystemClock != null && deviceSystemClock.Ntp?.ServersCurrentKeyList != null)
                deviceServerCurrentKeys = deviceSystemClock.Ntp?.ServersCurrentKeyList.ToList();

            // Every outstanding key is a candidate here, not only the flagged ones, so a pending
            // addition the portal removes also becomes a deletion.
            if (outstandingSystemClock.Ntp?.Servers != null)
                outstandingServerCurrentKeys = outstandingSystemClock.Ntp?.Servers?.Keys.ToList();

            unionOfKeys = GetUnionOfCurrentKeys(deviceServerCurrentKeys, outstandingServerCurrentKeys);
            if (unionOfKeys != null)
                deletedKeys = unionOfKeys.ToList().Where(x => !data.Ntp.ServersCurrentKeyList.Contains(x)).ToList();

            if (deletedKeys != null && deletedKeys.Any())
            {
                string query;
                foreach (var deletedEntryKey in deletedKeys)
                {
                    // A key that already has an outstanding entry is updated in place, inside the
                    // configured retry loop.
                    if (outstandingServerCurrentKeys != null && outstandingServerCurrentKeys.Contains(deletedEntryKey))
                    {
                        Servers deletedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                        {
                            query = $"select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(Servers).Name + "' and c.ServerId='" + EscapeQueryValue(deletedEntryKey) + "'";
                            var PatchedEntry = DictionaryEntries.GetEntry<Servers>(ConfigurationSettings.OutstandingEntriesCollection, query);
                            // Only an entry whose IsDeleted is exactly false is flagged. An entry
                            // that is already flagged, or has no value, returns null and is not
                            // reported again.
                            if (PatchedEntry != null && PatchedEntry.IsDeleted == false)
                            {
                                PatchedEntry.IsDeleted = true;
                                if (removePasswords)
                                    PatchedEntry = MaskPasswordFields.MaskPassword(PatchedEntry, DIResolver.Log);
                                await DictionaryEntries.UpsertEntryIfNotModified(ConfigurationSettings.OutstandingEntriesCollection, PatchedEntry);
                                return PatchedEntry;
                            }
                            return null;
                        });
                        if (deletedEntry != null)
                            deletedEntries.Add(deletedEntry);
                    }
                    else
                    {
                        // A key known only from the device side gets a new outstanding record that
                        // carries just its ServerId and the deletion flag.
                        var deletedEntry = new Servers();
                        deletedEntry.ServerId = deletedEntryKey;
                        deletedEntry.IsDeleted = true;
                        query = $"select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(Servers).Name + "' and c.ServerId='" + EscapeQueryValue(deletedEntryKey) + "'";
                        var entry = DictionaryEntries.GetEntry<Servers>(ConfigurationSettings.DeviceEntriesCollection, query);
                        // Reusing the device entry's document id keeps the same server under the
                        // same id in both collections; a new GUID is used when no device entry
                        // exists.
                        if (entry != null)
                            deletedEntry.id = entry.id;
                        else
                            deletedEntry.id = System.Guid.NewGuid();
                        // Metadata is set before the upsert so the record can be found by the cid
                        // and PropertyType queries used elsewhere.
                        DictionaryEntries.SetEntryMetadata(cid, deletedEntry);
                        if (removePasswords)
                            deletedEntry = MaskPasswordFields.MaskPassword(deletedEntry, DIResolver.Log);
                        await DictionaryEntries.UpsertEntryIfNotModified(ConfigurationSettings.OutstandingEntriesCollection, deletedEntry);
                        deletedEntries.Add(deletedEntry);
                    }
                }
            }
            return deletedEntries;
        }

        /// <summary>
        /// Merges two key lists, either of which may be null. It returns null when both are null,
        /// and returns the non-null list itself when only one is present.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceServerCurrentKeys, List<string> outstandingServerCurrentKeys)
        {
            List<string> unionOfKeys = null;
            if (deviceServerCurrentKeys != null && outstandingServerCurrentKeys != null)
                unionOfKeys = deviceServerCurrentKeys.Union(outstandingServerCurrentKeys).ToList();
            else if (deviceServerCurrentKeys != null)
                unionOfKeys = deviceServerCurrentKeys;
            else if (outstandingServerCurrentKeys != null)
                unionOfKeys = outstandingServerCurrentKeys;
            return unionOfKeys;
        }

        /// <summary>
        /// Merges each payload entry into its stored document and writes the result back, with one
        /// retry loop per key. removePasswords defaults to false, which is how the device path
        /// calls it.
        /// </summary>
        private static async Task<List<Servers>> UpdateExistingEntries(string cid, List<string> existingEntriesKeys, SystemClock data, string collection, bool removePasswords = false)
        {
            string query;
            List<Servers> updatedEntries = new List<Servers>();
            foreach (var key in existingEntriesKeys)
            {
                Servers updatedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    query = $"select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(Servers).Name + "' and c.ServerId='" + EscapeQueryValue(key) + "'";
                    var dbEntry = DictionaryEntries.GetEntry<Servers>(collection, query);
                    // The stored entry and the payload entry are combined as a SetPartial
                    // operation, so only fields present in the payload are expected to change the
                    // stored values.
                    var updatedDictionaryEntry = DocumentMerge.Merge(dbEntry, data.Ntp?.Servers[key], "", DeviceOperation.OperationEnum.SetPartial, DIResolver.Log, removePasswords);
                    // An AuthMethod of "NONE" clears both auth fields, so a key kept from an
                    // earlier authenticated setting does not stay in the document.
                    if (updatedDictionaryEntry.AuthMethod == "NONE")
                        ClearAuthValues(updatedDictionaryEntry);
                    dbEntry = updatedDictionaryEntry;
                    // Resetting the flag restores an entry that was previously flagged IsDeleted
                    // when the same key is sent again.
                    dbEntry.IsDeleted = false;
                    await DictionaryEntries.UpsertEntryIfNotModified(collection, dbEntry);
                    return dbEntry;
                });
                updatedEntries.Add(updatedEntry);
            }

            return updatedEntries;
        }

        /// <summary>
        /// Nulls the authentication key id and key on the given entry; callers invoke it when
        /// AuthMethod is "NONE".
        /// </summary>
        private static void ClearAuthValues(Servers updatedDictionaryEntry)
        {
            updatedDictionaryEntry.AuthKeyId = null;
            updatedDictionaryEntry.AuthKey = null;
        }

        /// <summary>
        /// Replaces each stored entry wholesale with the payload entry, so fields missing from the
        /// payload are not carried over. The stored document's identity is kept.
        /// </summary>
        private static async Task<List<Servers>> ReplaceExistingEntriesInDB(string cid, List<string> existingEntriesKeys, SystemClock data, string collection)
        {
            string query;
            List<Servers> updatedEntries = new List<Servers>();
            foreach (var key in existingEntriesKeys)
            {
                Servers replacedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    var replaceEntry = new Servers();
                    // This is the payload's own Servers instance, so the payload object is changed
                    // by the assignments that follow.
                    replaceEntry = data?.Ntp?.Servers[key];
                    DictionaryEntries.SetEntryMetadata(cid, replaceEntry);
                    query = $"select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(Servers).Name + "' and c.ServerId='" + EscapeQueryValue(key) + "'";
                    var dbEntry = DictionaryEntries.GetEntry<Servers>(collection, query);
                    // The id, ServerId and ETag are taken from the stored document, so the upsert
                    // targets the existing document and carries its ETag.
                    replaceEntry.id = dbEntry.id;
                    replaceEntry.ServerId = dbEntry.ServerId;
                    replaceEntry.IsDeleted = false;
                    replaceEntry.ETag = dbEntry.ETag;
                    if (replaceEntry.AuthMethod == "NONE")
                        ClearAuthValues(replaceEntry);
                    await DictionaryEntries.UpsertEntryIfNotModified(collection, replaceEntry);
                    return replaceEntry;
                });
                updatedEntries.Add(replacedEntry);
            }

            return updatedEntries;
        }

        /// <summary>
        /// Inserts payload servers into the outstanding collection. Before each insert it checks
        /// the device entries collection for the same ServerId, so a server already known on the
        /// device keeps its document id.
        /// </summary>
        private static async Task<List<Servers>> AddEntriesInOutstandingUpdatesDB(string cid, IEnumerable<string> newEntriesKeys, SystemClock data, string collection)
        {
            List<Servers> newEntries = new List<Servers>();
            foreach (var key in newEntriesKeys)
            {
                var query = $"select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(Servers).Name + "' and c.ServerId='" + EscapeQueryValue(key) + "'";
                var existingEntry = DictionaryEntries.GetEntry<Servers>(ConfigurationSettings.DeviceEntriesCollection, query);
                var newEntry = data?.Ntp?.Servers[key];
                if (newEntry != null)
                {
                    // A matching device entry supplies the id; otherwise a new GUID is used.
                    newEntry.id = existingEntry != null ? existingEntry.id : System.Guid.NewGuid();
                    newEntry.ServerId = key;
                    DictionaryEntries.SetEntryMetadata(cid, newEntry);
                    newEntry.IsDeleted = false;
                    // Auth fields are cleared when AuthMethod is "NONE", as on the other
                    // portal-side writes.
                    if (newEntry.AuthMethod == "NONE")
                        ClearAuthValues(newEntry);
                    newEntries.Add(newEntry);
                    await DictionaryEntries.UpsertEntryIfNotModified(collection, newEntry);
                }
            }

            return newEntries;
        }

        /// <summary>
        /// Device-side twin of AddEntriesInOutstandingUpdatesDB. It takes the id from a matching
        /// outstanding entry, and unlike the outstanding variant it writes auth fields exactly as
        /// received.
        /// </summary>
        private static async Task<List<Servers>> AddEntriesInDeviceDB(string cid, IEnumerable<string> newEntriesKeys, SystemClock data, string collection)
        {
            List<Servers> newEntries = new List<Servers>();
            foreach (var key in newEntriesKeys)
            {
                var query = $"select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(Servers).Name + "' and c.ServerId='" + EscapeQueryValue(key) + "'";
                var existingentry = DictionaryEntries.GetEntry<Servers>(ConfigurationSettings.OutstandingEntriesCollection, query);
                var newEntry = data?.Ntp?.Servers[key];
                if (newEntry != null)
                {
                    newEntry.id = existingentry != null ? existingentry.id : System.Guid.NewGuid();
                    newEntry.ServerId = key;
                    DictionaryEntries.SetEntryMetadata(cid, newEntry);
                    newEntry.IsDeleted = false;
                    newEntries.Add(newEntry);
                    await DictionaryEntries.UpsertEntryIfNotModified(collection, newEntry);
                }
            }
            return newEntries;
        }

        /// <summary>
        /// Physically deletes entries by ServerId from one collection. A key is looked up only when
        /// it is listed in serverCurrentKeys, so a null list deletes nothing, and keys with no
        /// stored document are skipped.
        /// </summary>
        private static async Task<List<Servers>> DeleteEntriesFromDB(string cid, string collection, List<string> deletedEntriesKeys, List<string> serverCurrentKeys)
        {
            var deletedEntries = new List<Servers>();
            string query;
            foreach (var deletedEntryKey in deletedEntriesKeys)
            {
                query = $"select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(Servers).Name + "' and c.ServerId='" + EscapeQueryValue(deletedEntryKey) + "'";
                if (serverCurrentKeys != null && serverCurrentKeys.Contains(deletedEntryKey))
                {
                    var deletedEntry = DictionaryEntries.GetEntry<Servers>(collection, query);
                    if (deletedEntry != null)
                    {
                        await DictionaryEntries.DeleteEntry(deletedEntry.id.ToString(), collection, cid);
                        deletedEntries.Add(deletedEntry);
                    }
                }
            }
            return deletedEntries;
        }

        private static string EscapeQueryValue(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added in front
            // of each quote is not doubled again; for example, O'Neil becomes O\'Neil and a\b
            // becomes a\\b.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Creates a new document with a fresh GUID for every server in the component, setting cid,
        /// ServerId and PropertyType so the usual queries can find it. It returns false if any step
        /// throws; documents created before that point remain.
        /// </summary>
        private async Task<bool> AddDictionaryEntriesInDB(string cid, SystemClock systemClock, string collectionName)
        {
            bool success = false;
            try
            {
                var keysEntries = systemClock?.Ntp?.Servers?.Keys;
                if (keysEntries != null & keysEntries.Count > 0)
                {
                    foreach (var key in keysEntries)
                    {
                        var newEntry = systemClock?.Ntp?.Servers[key];
                        if (newEntry != null)
                        {
                            newEntry.id = Guid.NewGuid();
                            newEntry.cid = cid;
                            newEntry.ServerId = key;
                            newEntry.PropertyType = typeof(Servers).Name;
                            newEntry.IsDeleted = false;
                            if (newEntry.AuthMethod == "NONE")
                                ClearAuthValues(newEntry);
                            var newDBEntry = await DIResolver.DocDB.Create<Servers>(collectionName, newEntry);
                        }
                    }
                }
                success = true;
            }
            catch (Exception es)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Removes the component's server documents by their ids. With fullDelete it deletes them
        /// outright; otherwise it flags each one IsDeleted and writes it back with
        /// UpdateIfNotModified. It returns false if any call throws.
        /// </summary>
        private async Task<bool> DeleteDictionaryEntriesInDB(string cid, SystemClock systemClock, string collectionName, bool fullDelete)
        {
            bool success = false;
            try
            {
                var deleteEntries = systemClock?.Ntp?.Servers?.Values;
                if (deleteEntries != null)
                {
                    foreach (var entry in deleteEntries)
                    {
                        if (!fullDelete)
                        {
                            entry.IsDeleted = true;
                            await DIResolver.DocDB.UpdateIfNotModified<Servers>(entry.id.ToString(), collectionName, entry);
                        }
                        else
                        {
                            await DIResolver.DocDB.Delete(entry.id.ToString(), collectionName);
                        }
                    }
                }
                success = true;
            }
            catch (Exception es)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Writes every server in the component as a newly created document with a fresh GUID. It
        /// does not look up existing ids, so it behaves exactly like AddDictionaryEntriesInDB, and
        /// it returns false on any exception.
        /// </summary>
        private async Task<bool> UpdateDictionaryEntriesInDB(string cid, SystemClock systemClock, string collectionName)
        {
            bool success = false;
            try
            {
                var keysEntries = systemClock?.Ntp?.Servers?.Keys;
                if (keysEntries != null & keysEntries.Count > 0)
                {
                    foreach (var key in keysEntries)
                    {
                        var newEntry = systemClock?.Ntp?.Servers[key];
                        if (newEntry != null)
                        {
                            newEntry.id = Guid.NewGuid();
                            newEntry.cid = cid;
                            newEntry.ServerId = key;
                            newEntry.PropertyType = typeof(Servers).Name;
                            newEntry.IsDeleted = false;
                            if (newEntry.AuthMethod == "NONE")
                                ClearAuthValues(newEntry);
                            var newDBEntry = await DIResolver.DocDB.Create<Servers>(collectionName, newEntry);
                        }
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                success = false;
            }
            return success;
        }
    }
}
