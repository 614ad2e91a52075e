/*
 * Keeps a WiFi component's access-point list as separate per-SSID entry documents, held in a
 * device entries collection and an outstanding entries collection, and moves that list in and out
 * of the component JSON. Read methods query entries by cid and PropertyType, key them by
 * CloudReferenceWifiSsid and attach them, with a list of current keys, to a fresh WiFi. Portal
 * updates write to the outstanding collection, and device updates write to the device collection;
 * both remove the dictionary from the component they return. The three merge paths each load the
 * stored entries first. They then split the incoming keys into existing and new ones, and finally
 * handle the keys dropped from the supplied key list.
 */
using Crestron.Component.Models;
using Crestron.Utilities.DictionaryComponents.Helpers;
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
    /// Holds no instance state; the only values shared between calls are the two static retry
    /// settings.
    /// </summary>
    public class WiFiProcessor
    {
        /// <summary>
        /// Read once, at type initialization, and shared by every Retry.Do call below; later
        /// changes to the config value are not seen.
        /// </summary>
        private static int _retryCount = Convert.ToInt32(DIResolver.Config["OperationRetryCount"]);
        /// <summary>
        /// Interpreted as seconds: each Retry.Do call passes TimeSpan.FromSeconds of this value, so
        /// a setting of 2 gives a two-second interval.
        /// </summary>
        private static int _retryInterval = Convert.ToInt32(DIResolver.Config["OperationRetryInterval"]);

        /// <summary>
        /// Built the component from database.
        /// </summary>
        /// <param name="cid">The cid.</param>
        /// <returns></returns>
        public WiFi BuildFromDatabase(string cid)
        {
            // Reads only the WiFi sub-object of the device document. When no device matches, a
            // blank WiFi is used so the entries below can still attach. The cid is escaped before
            // it is spliced into the query text.
            var component = DIResolver.DocDB.Get<WiFi>("Devices", "select value c.WiFi from c where c.cid = '" + EscapeQueryValue(cid) + "'").AsEnumerable().FirstOrDefault() ?? new WiFi();
            // The access points live as separate documents in the device entries collection,
            // tagged with the AccessPoints type name as PropertyType.
            var entries = DictionaryEntries.GetEntries<AccessPoints>(ConfigurationSettings.DeviceEntriesCollection, "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(AccessPoints).Name + "'");
            GenericDictionary<string, AccessPoints> accessPoints = new GenericDictionary<string, AccessPoints>();
            foreach (var entry in entries)
            {
                // Entries without an SSID are skipped because the SSID is the dictionary key.
                // Unlike GetEntriesFromDB, this path always yields a dictionary, which is empty
                // when nothing is stored. The key list below is then an empty list rather than
                // null.
                if (!string.IsNullOrEmpty(entry.CloudReferenceWifiSsid))
                    accessPoints.Add(entry.CloudReferenceWifiSsid, entry);
            };
            component.AccessPoints = accessPoints;
            component.AccessPointsCurrentKeyList = component.AccessPoints.Select(x => x.Key).ToList();
            return component;
        }

        /// <summary>
        /// Get Component entries from Outstanding DB
        /// </summary>
        /// <param name="cid">The cid.</param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            WiFi component = new WiFi();
            try
            {
                // Only the dictionary is filled here; the key list stays as a new WiFi leaves it.
                // AccessPoints is null when the outstanding collection has no entries for this
                // cid.
                component.AccessPoints = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);

            }
            catch (Exception ex)
            {
                // Failures are logged with the cid and then rethrown, so callers still receive the
                // exception.
                DIResolver.Log.Write("Error while getting component WiFi from outstandingupdates DB", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            return JObject.FromObject(component);
        }

        /// <summary>
        /// Get Component entries from Device DB
        /// </summary>
        /// <param name="cid">The cid.</param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            WiFi component = new WiFi();
            try
            {
                component.AccessPoints = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
                // Both values are null rather than empty when no entries exist, so the returned
                // JObject holds null for the dictionary and the key list alike.
                component.AccessPointsCurrentKeyList = component.AccessPoints != null && component.AccessPoints.Any() ? component.AccessPoints.Keys.ToList() : null;

            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while getting component WiFi from Device DB", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            return JObject.FromObject(component);
        }

        /// <summary>
        /// Works like GetComponentEntriesFromDeviceDB but uses entry documents the caller has
        /// already fetched instead of querying the collection. The result has the same shape, with
        /// a null dictionary and key list when no access-point entries are among them.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            WiFi component = new WiFi();
            try
            {
                component.AccessPoints = GetEntriesFromDBNew(deviceEntries);
                component.AccessPointsCurrentKeyList = component.AccessPoints != null && component.AccessPoints.Any() ? component.AccessPoints.Keys.ToList() : null;

            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while getting component WiFi from Device DB", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            return JObject.FromObject(component);
        }

        /// <summary>
        /// Picks the access-point documents out of a mixed list of entry JObjects by their
        /// top-level PropertyType token, then converts them to typed entries keyed by SSID. Returns
        /// null, not an empty dictionary, when the list is null or empty or holds no access-point
        /// entries.
        /// </summary>
        private GenericDictionary<string, AccessPoints> GetEntriesFromDBNew(List<JObject> entries)
        {
            if (entries != null && entries.Count > 0)
            {
                // Documents without a PropertyType token are filtered out before ToString is
                // called on that token.
                var accessPointsEntries = entries.Where(p => p.SelectToken("PropertyType") != null &&
                            p.SelectToken("PropertyType").ToString() == typeof(AccessPoints).Name);
                // The Where query is lazy: Any runs the filter once here, and the serialization
                // below runs it again.
                if (accessPointsEntries != null && accessPointsEntries.Any())
                {
                    // Serializing the filtered tokens and reading them back as a list is how the
                    // JObjects become AccessPoints instances.
                    var accessPoints = JsonConvert.DeserializeObject<List<AccessPoints>>(JsonConvert.SerializeObject(accessPointsEntries));

                    GenericDictionary<string, AccessPoints> accessPointsDictionary = new GenericDictionary<string, AccessPoints>();
                    foreach (var entry in accessPoints)
                    {
                        // An entry with no SSID cannot be keyed and is left out, so the dictionary
                        // may hold fewer entries than the filter matched.
                        if (!string.IsNullOrEmpty(entry.CloudReferenceWifiSsid))
                            accessPointsDictionary.Add(entry.CloudReferenceWifiSsid, entry);
                    }
                    return accessPointsDictionary;
                }
            }
            return null;
        }

        /// <summary>
        /// Get Component entries from Outstanding DB
        /// </summary>
        /// <param name="cid">The cid.</param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            WiFi component = new WiFi();
            try
            {
                // Same as GetComponentEntriesFromOutstandingDB, but fed pre-fetched entries; as
                // there, no key list is set.
                component.AccessPoints = GetEntriesFromDBNew(outstandingEntries);

            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while getting component WiFi from outstandingupdates DB", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            return JObject.FromObject(component);
        }

        /// <summary>
        /// Recomputes AccessPointsCurrentKeyList from the component's own dictionary after a round
        /// trip through WiFi, and returns a null component unchanged. An empty dictionary yields an
        /// empty list here, whereas the database readers yield null. A missing dictionary yields
        /// null and so clears any key list the input carried.
        /// </summary>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            WiFi updatedWiFi = null;
            try
            {
                if (component == null || component.Type == JTokenType.Null)
                    return component;
                updatedWiFi = JsonConvert.DeserializeObject<WiFi>(component.ToString());
                updatedWiFi.AccessPointsCurrentKeyList = updatedWiFi.AccessPoints != null ? updatedWiFi.AccessPoints.Keys.ToList() : null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while AccessPointsCurrentKeyList for component WiFi");
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            // JObject.FromObject builds a new object, so the caller's JObject is not modified.
            return JObject.FromObject(updatedWiFi);
        }

        /// <summary>
        /// Remove dictionary entries from component.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component == null || component.Type == JTokenType.Null)
                return component;
            WiFi updatedWiFi = null;
            try
            {
                updatedWiFi = JsonConvert.DeserializeObject<WiFi>(component.ToString());
                // Both dictionary fields are cleared so the returned component carries no
                // access-point data; the entry documents themselves stay in their collections.
                updatedWiFi.AccessPoints = null;
                updatedWiFi.AccessPointsCurrentKeyList = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while RemoveDictionaryEntries from component WiFi");
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            JObject response = updatedWiFi != null ? JObject.FromObject(updatedWiFi) : null;
            return response;
        }

        /// <summary>
        /// Updates the component from portal.
        /// </summary>
        /// <param name="cid">The cid.</param>
        /// <param name="updatedComponent">The wiFi j object.</param>
        /// <param name="removePasswords">if set to <c>true</c> [remove passwords].</param>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            WiFi updatedWiFi;
            try
            {
                // No null check comes before ToString, so a null component ends in the catch block
                // and is rethrown.
                updatedWiFi = JsonConvert.DeserializeObject<WiFi>(updatedComponent.ToString());
                // A component with neither a dictionary nor a key list has nothing to sync, so the
                // original input object is returned untouched.
                if (updatedWiFi.AccessPoints == null && updatedWiFi.AccessPointsCurrentKeyList == null)
                    return updatedComponent;
                // Existing SSIDs are merged with removePasswords passed through, new ones are
                // added, and keys missing from a supplied key list are flagged IsDeleted. The
                // returned snapshot holds the entries as they were before these writes.
                WiFi outstandingWiFi = await UpdateOutstandingEntriesInDB(cid, updatedWiFi, removePasswords);
                // Both fields are cleared from the response, so portal updates never return
                // access-point data or a key list.
                updatedWiFi.AccessPoints = null;
                updatedWiFi.AccessPointsCurrentKeyList = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating component WiFi from Portal", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            JObject response = updatedWiFi != null ? JObject.FromObject(updatedWiFi) : null;
            return response;
        }

        /// <summary>
        /// Updates the component from device.
        /// </summary>
        /// <param name="cid">The cid.</param>
        /// <param name="wiFiJObject">The wiFi j object.</param>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject wiFiJObject)
        {
            WiFi updatedWiFi = null;
            try
            {
                // A null component skips all database work, and the method returns null.
                if (wiFiJObject != null && wiFiJObject.Type != JTokenType.Null)
                {
                    updatedWiFi = JsonConvert.DeserializeObject<WiFi>(wiFiJObject.ToString());
                    // Either field alone triggers the sync. A key list with no dictionary only
                    // drives deletions, and a dictionary with no key list only merges and adds.
                    if (updatedWiFi.AccessPointsCurrentKeyList != null || updatedWiFi.AccessPoints != null)
                    {
                        // Device updates go to the device entries collection, where dropped keys
                        // are deleted outright rather than flagged.
                        WiFi deviceWiFi = await UpdateDeviceEntriesInDB(cid, updatedWiFi);
                    }
                    // Only the dictionary is cleared; the key list stays in the returned
                    // component, whereas the portal path clears both.
                    updatedWiFi.AccessPoints = null;
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating component WiFi from Device", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            JObject response = updatedWiFi != null ? JObject.FromObject(updatedWiFi) : null;
            return response;
        }

        /// <summary>
        /// Sets the entries keys from device database.
        /// </summary>
        /// <param name="cid">The cid.</param>
        /// <param name="wiFiObject">The wiFi object.</param>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject wiFiObject)
        {
            WiFi updatedWiFi = null;
            try
            {
                // A null component is replaced by a blank WiFi, so a successful call always
                // returns a component.
                if (wiFiObject != null && wiFiObject.Type != JTokenType.Null)
                    updatedWiFi = JsonConvert.DeserializeObject<WiFi>(wiFiObject.ToString());
                else
                    updatedWiFi = new WiFi();
                // The key list is rebuilt from what the device collection actually stores,
                // ignoring any key list the input carried. With no stored entries it becomes null.
                var entries = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
                updatedWiFi.AccessPointsCurrentKeyList = entries != null && entries.Any() ? entries.Keys.ToList() : null;
                updatedWiFi.AccessPoints = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating component WiFi from Device", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            JObject response = updatedWiFi != null ? JObject.FromObject(updatedWiFi) : null;
            return response;
        }

        /// <summary>
        /// Updates the full component from device.
        /// </summary>
        /// <param name="cid">The cid.</param>
        /// <param name="wiFiJObject">The wiFi j object.</param>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject wiFiJObject)
        {
            WiFi updatedWiFi = null;
            try
            {
                // Full-replace semantics: a null component means the device reports no access
                // points. Every stored device entry for this cid is deleted, and null is returned.
                if (wiFiJObject == null || wiFiJObject.Type == JTokenType.Null)
                {
                    await DeleteAllEntriesFromDeviceDB(cid);
                }
                else if (wiFiJObject != null && wiFiJObject.Type != JTokenType.Null)
                {
                    updatedWiFi = wiFiJObject.ToObject<WiFi>();
                    // A replace needs both fields. If either is missing, the whole stored list is
                    // deleted, even when the other field has data.
                    if (updatedWiFi.AccessPoints == null || updatedWiFi.AccessPointsCurrentKeyList == null)
                        await DeleteAllEntriesFromDeviceDB(cid);
                    else
                        await ReplaceDeviceEntriesInDB(cid, updatedWiFi);
                    // As in UpdateComponentFromDevice, only the dictionary is removed from the
                    // response.
                    updatedWiFi.AccessPoints = null;
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating Full component WiFi from Device", cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            JObject response = updatedWiFi != null ? JObject.FromObject(updatedWiFi) : null;
            return response;
        }

        /// <summary>
        /// Applies a full device snapshot to the device collection. Stored SSIDs present in the
        /// input are overwritten wholesale, unseen SSIDs are added, and, when a key list is given,
        /// stored SSIDs missing from it are deleted. Example: stored {A,B}, input dictionary {B,C}
        /// and key list [B,C] replaces B, adds C and deletes A. The WiFi returned is the snapshot
        /// read before any write.
        /// </summary>
        private async Task<WiFi> ReplaceDeviceEntriesInDB(string cid, WiFi inputData)
        {
            WiFi deviceWiFi = new WiFi();
            deviceWiFi.AccessPoints = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceWiFi.AccessPointsCurrentKeyList = deviceWiFi.AccessPoints != null && deviceWiFi.AccessPoints.Any() ? deviceWiFi.AccessPoints.Keys.ToList() : null;
            List<AccessPoints> updatedEntries = new List<AccessPoints>();
            if (inputData.AccessPoints != null && inputData.AccessPoints.Any())
            {
                if (deviceWiFi.AccessPoints != null && deviceWiFi.AccessPoints.Any())
                {
                    // The snapshot is loaded before any write, so the split into existing and new
                    // keys reflects the collection as it was on entry.
                    var updatedEntriesKeys = inputData.AccessPoints.Keys.Where(x => deviceWiFi.AccessPoints.Keys.Contains(x));
                    updatedEntries = await ReplaceExistingEntriesInDB(cid, updatedEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);

                    var newEntriesKeys = inputData.AccessPoints.Keys.Where(x => !deviceWiFi.AccessPoints.Keys.Contains(x));

                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                {
                    // With nothing stored for this cid, every input key counts as new.
                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, inputData.AccessPoints.Keys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
            }
            // Deletion compares against the snapshot taken at the start, so entries added above
            // are not candidates for removal from the device collection.
            if (inputData.AccessPointsCurrentKeyList != null)
            {
                var deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceWiFi);
                updatedEntries.AddRange(deletedEntries);
            }
            return deviceWiFi;
        }

        /// <summary>
        /// Loads every access-point entry for a cid from the named collection, keyed by SSID.
        /// Returns null, not an empty dictionary, when the collection holds none; this is why
        /// callers test both null and Any before using the result.
        /// </summary>
        private GenericDictionary<string, AccessPoints> GetEntriesFromDB(string cid, string collectionName)
        {
            string entryQuery = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(AccessPoints).Name + "'";
            var entries = DictionaryEntries.GetEntries<AccessPoints>(collectionName, entryQuery);
            if (entries != null && entries.Any())
            {
                GenericDictionary<string, AccessPoints> accessPoints = new GenericDictionary<string, AccessPoints>();
                foreach (var entry in entries)
                {
                    if (!string.IsNullOrEmpty(entry.CloudReferenceWifiSsid))
                        accessPoints.Add(entry.CloudReferenceWifiSsid, entry);
                };
                return accessPoints;
            }
            return null;
        }

        /// <summary>
        /// Merges a portal edit into the outstanding collection. Stored SSIDs in the input are
        /// merged partially with removePasswords honored, and new SSIDs are added. If the input has
        /// a key list, keys missing from it are marked IsDeleted there rather than removed. Returns
        /// the outstanding state read before any write.
        /// </summary>
        private async Task<WiFi> UpdateOutstandingEntriesInDB(string cid, WiFi inputData, bool removePasswords)
        {
            WiFi outstandingWiFi = new WiFi();
            outstandingWiFi.AccessPoints = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            outstandingWiFi.AccessPointsCurrentKeyList = outstandingWiFi.AccessPoints != null && outstandingWiFi.AccessPoints.Any() ? outstandingWiFi.AccessPoints.Select(x => x.Key).ToList() : null;

            List<AccessPoints> updatedEntries = new List<AccessPoints>();

            if (inputData.AccessPoints != null && inputData.AccessPoints.Any())
            {
                if (outstandingWiFi.AccessPoints != null && outstandingWiFi.AccessPoints.Any())
                {
                    var updatedEntriesKeys = inputData.AccessPoints.Keys.Where(x => outstandingWiFi.AccessPoints.Keys.Contains(x));
                    // removePasswords only reaches entries that already exist in the outstanding
                    // collection; newly added entries are stored as received.
                    updatedEntries = await UpdateExistingEntries(cid, updatedEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection, removePasswords);

                    var newEntriesKeys = inputData.AccessPoints.Keys.Where(x => !outstandingWiFi.AccessPoints.Keys.Contains(x));

                    updatedEntries.AddRange(await AddEntriesInOutstandingUpdatesDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection));
                }
                else
                {
                    Dictionary<string, AccessPoints>.KeyCollection newEntriesKeys = inputData.AccessPoints.Keys;
                    var newEntries = await AddEntriesInOutstandingUpdatesDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection);
                    updatedEntries.AddRange(newEntries);
                }
            }
            if (inputData.AccessPointsCurrentKeyList != null)
            {
                // Unlike the device path, deletion candidates here also include the key list saved
                // on the device document. An SSID the device still reports is therefore flagged if
                // the portal dropped it.
                var deletedEntries = await UpdateDeletedEntriesInDB(cid, inputData, outstandingWiFi);
                updatedEntries.AddRange(deletedEntries);
            }

            return outstandingWiFi;
        }

        /// <summary>
        /// Device-side counterpart of UpdateOutstandingEntriesInDB. It merges existing SSIDs with
        /// removePasswords left false and adds new ones, reusing the outstanding entry's id. Keys
        /// absent from the key list are hard-deleted from the device collection, and matching
        /// IsDeleted markers are removed from the outstanding collection.
        /// </summary>
        private async Task<WiFi> UpdateDeviceEntriesInDB(string cid, WiFi inputData)
        {
            WiFi deviceWiFi = new WiFi();
            deviceWiFi.AccessPoints = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceWiFi.AccessPointsCurrentKeyList = deviceWiFi.AccessPoints != null && deviceWiFi.AccessPoints.Any() ? deviceWiFi.AccessPoints.Keys.ToList() : null;
            List<AccessPoints> updatedEntries = new List<AccessPoints>();
            if (inputData.AccessPoints != null && inputData.AccessPoints.Any())
            {
                if (deviceWiFi.AccessPoints != null && deviceWiFi.AccessPoints.Any())

                {
                    var updatedEntriesKeys = inputData.AccessPoints.Keys.Where(x => deviceWiFi.AccessPoints.Keys.Contains(x));
                    updatedEntries = await UpdateExistingEntries(cid, updatedEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);

                    var newEntriesKeys = inputData.AccessPoints.Keys.Where(x => !deviceWiFi.AccessPoints.Keys.Contains(x));

                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                {
                    Dictionary<string, AccessPoints>.KeyCollection newEntriesKeys = inputData.AccessPoints.Keys;
                    var newEntries = await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    updatedEntries.AddRange(newEntries);
                }
            }
            if (inputData.AccessPointsCurrentKeyList != null)
            {
                var deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceWiFi);
                // Removing the deleted SSIDs only trims this local list; the collection writes
                // above and the returned snapshot are unaffected.
                updatedEntries.RemoveAll(x => deletedEntries.Exists(d => d.CloudReferenceWifiSsid == x.CloudReferenceWifiSsid));
            }
            return deviceWiFi;
        }

        /// <summary>
        /// Removes every access-point entry stored for a cid in the device collection and returns
        /// what was loaded beforehand, which is an empty list when nothing was stored. The
        /// outstanding collection is not touched.
        /// </summary>
        private async Task<List<AccessPoints>> DeleteAllEntriesFromDeviceDB(string cid)
        {
            List<AccessPoints> deletedEntries = new List<AccessPoints>();

            WiFi deviceWiFi = new WiFi();
            deviceWiFi.AccessPoints = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceWiFi.AccessPointsCurrentKeyList = deviceWiFi.AccessPoints != null && deviceWiFi.AccessPoints.Any() ? deviceWiFi.AccessPoints.Keys.ToList() : null;

            if (deviceWiFi.AccessPointsCurrentKeyList != null && deviceWiFi.AccessPointsCurrentKeyList.Any())
            {
                // The same key list is passed as both the keys to delete and the known keys, so
                // every stored SSID passes the membership check inside DeleteEntriesFromDB.
                await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deviceWiFi.AccessPointsCurrentKeyList, deviceWiFi.AccessPointsCurrentKeyList);
            }

            if (deviceWiFi.AccessPoints != null && deviceWiFi.AccessPoints.Any())
            {
                foreach (var entry in deviceWiFi.AccessPoints)
                    deletedEntries.Add(entry.Value);
            }
            return deletedEntries;
        }

        /// <summary>
        /// Hard-deletes entries whose SSID is gone from data.AccessPointsCurrentKeyList, which must
        /// be non-null; both callers check this. Candidates are the device snapshot's keys plus the
        /// outstanding keys already flagged IsDeleted, while unflagged outstanding entries are left
        /// alone. Example: device {A,B}, outstanding {C flagged, D unflagged}, key list [B]:
        /// candidates {A,B,C}, deleted {A,C}; A leaves the device collection, C leaves the
        /// outstanding one, and D stays.
        /// </summary>
        private async Task<List<AccessPoints>> DeleteEntriesInDB(string cid, WiFi data, WiFi deviceWiFi)
        {
            List<string> deviceWiFiCurrentKeys = null;
            List<string> deletedEntriesKeys = null;
            List<AccessPoints> deletedEntries = new List<AccessPoints>();
            List<string> inputDataWiFiCurrentKeys = null;
            if (data.AccessPoints != null)
                inputDataWiFiCurrentKeys = data.AccessPoints.Keys.ToList();
            WiFi oustandingUpdatesWiFi = new WiFi();
            oustandingUpdatesWiFi.AccessPoints = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            // Null when the outstanding collection has nothing for this cid; GetUnionOfCurrentKeys
            // then falls back to the device keys alone.
            List<string> outstandingWiFiDeletedKeys = oustandingUpdatesWiFi.AccessPoints != null && oustandingUpdatesWiFi.AccessPoints.Any() ? oustandingUpdatesWiFi.AccessPoints.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList() : null;
            if (deviceWiFi.AccessPoints != null)
                deviceWiFiCurrentKeys = deviceWiFi.AccessPoints.Keys.ToList();
            var allEntriesCurrentKeys = GetUnionOfCurrentKeys(deviceWiFiCurrentKeys, outstandingWiFiDeletedKeys);
            if (allEntriesCurrentKeys != null)
                deletedEntriesKeys = allEntriesCurrentKeys.ToList().Where(x => !data.AccessPointsCurrentKeyList.Contains(x)).ToList();
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Each collection gets its own known-key list, so a key is only looked up where it
                // was seen: device keys in the device collection, flagged keys in the outstanding
                // one.
                var deletedEntriesInDeviceDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deletedEntriesKeys, deviceWiFiCurrentKeys);
                var deletedEntriesInOustandingDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection, deletedEntriesKeys, outstandingWiFiDeletedKeys);
                deletedEntries.AddRange(deletedEntriesInDeviceDB);
                deletedEntries.AddRange(deletedEntriesInOustandingDB);
            }
            return deletedEntries;
        }

        /// <summary>
        /// Updates the deleted entries in database.
        /// </summary>
        /// <param name="cid">The cid.</param>
        /// <param name="data">The data.</param>
        /// <param name="outstandingWiFi">The database wi fi.</param>
        /// <returns></returns>
        private static async Task<List<AccessPoints>> UpdateDeletedEntriesInDB(string cid, WiFi data, WiFi outstandingWiFi)
        {
            List<string> deviceWiFiCurrentKeys = null;
            List<string> outstandingWiFiCurrentKeys = null;
            List<string> deletedEntriesKeys = null;
            List<AccessPoints> deletedEntries = new List<AccessPoints>();
            // The device side of this comparison is the key list saved on the device document's
            // WiFi property, not the device entry documents.
            JObject device = DIResolver.DocDB.Get<JObject>("Devices", "SELECT * FROM c where c.cid ='" + EscapeQueryValue(cid) + "'").ToList().FirstOrDefault();
            WiFi deviceWiFi = null;
            // When the device document has no WiFi property, the null token serializes to "null",
            // which deserializes to a null WiFi. Only outstanding keys are then considered.
            if (device != null && device.Type != JTokenType.Null)
                deviceWiFi = JsonConvert.DeserializeObject<WiFi>(JsonConvert.SerializeObject(device["WiFi"]));

            if (deviceWiFi != null && deviceWiFi.AccessPointsCurrentKeyList != null)
                deviceWiFiCurrentKeys = deviceWiFi.AccessPointsCurrentKeyList.ToList();
            if (outstandingWiFi.AccessPoints != null)
                outstandingWiFiCurrentKeys = outstandingWiFi.AccessPoints.Keys.ToList();
            var allEntriesCurrentKeys = GetUnionOfCurrentKeys(deviceWiFiCurrentKeys, outstandingWiFiCurrentKeys);
            // Example: device key list [A,B], outstanding {B,C}, incoming key list [A]. The
            // candidates are {A,B,C} and the keys to delete are {B,C}. Both exist in the
            // outstanding collection, so both are flagged there.
            if (allEntriesCurrentKeys != null)
                deletedEntriesKeys = allEntriesCurrentKeys.ToList().Where(x => !data.AccessPointsCurrentKeyList.Contains(x)).ToList();
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                foreach (var deletedEntryKey in deletedEntriesKeys)
                {
                    // An SSID already in the outstanding collection is flagged in place; one known
                    // only from the device key list gets a new tombstone entry.
                    if (outstandingWiFiCurrentKeys != null && outstandingWiFiCurrentKeys.Contains(deletedEntryKey))
                    {
                        // The read sits inside the retried delegate, so each attempt starts from
                        // the stored entry as it is at that moment rather than from an earlier
                        // attempt's copy.
                        var updatedDeletedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                        {
                            string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(AccessPoints).Name + "' and c.CloudReferenceWifiSsid='" + EscapeQueryValue(deletedEntryKey) + "'";
                            var deletedEntry = DictionaryEntries.GetEntry<AccessPoints>(ConfigurationSettings.OutstandingEntriesCollection, query);
                            // An entry already flagged is left alone and yields null, so it is not
                            // reported as newly deleted.
                            if (deletedEntry.IsDeleted == false)
                            {
                                deletedEntry.IsDeleted = true;
                                await DictionaryEntries.UpsertEntryIfNotModified<AccessPoints>(ConfigurationSettings.OutstandingEntriesCollection, deletedEntry);
                                return deletedEntry;
                            }
                            return null;
                        });
                        if (updatedDeletedEntry != null)
                            deletedEntries.Add(updatedDeletedEntry);
                    }
                    else
                    {
                        // The tombstone carries only the SSID and the flag. It reuses the device
                        // entry's id when one exists, so both collections refer to that SSID by
                        // the same id; otherwise it gets a fresh Guid.
                        AccessPoints deleteEntry = new AccessPoints();
                        deleteEntry.CloudReferenceWifiSsid = deletedEntryKey;
                        deleteEntry.IsDeleted = true;
                        string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(AccessPoints).Name + "' and c.CloudReferenceWifiSsid='" + EscapeQueryValue(deletedEntryKey) + "'";
                        AccessPoints existingentry = DictionaryEntries.GetEntry<AccessPoints>(ConfigurationSettings.DeviceEntriesCollection, query);
                        if (existingentry != null)
                            deleteEntry.id = existingentry.id;
                        else
                            deleteEntry.id = Guid.NewGuid();
                        DictionaryEntries.SetEntryMetadata<AccessPoints>(cid, deleteEntry);
                        // This write is not wrapped in Retry.Do, unlike the flagging branch above.
                        await DictionaryEntries.UpsertEntryIfNotModified<AccessPoints>(ConfigurationSettings.OutstandingEntriesCollection, deleteEntry);
                        deletedEntries.Add(deleteEntry);
                    }
                }
            }
            return deletedEntries;
        }

        /// <summary>
        /// Returns the distinct union when both lists exist, the one non-null list itself when only
        /// one does, and null when both are null. Example: [A,B] and [B,C] give [A,B,C]. Callers
        /// treat null as having no candidates.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceWiFiCurrentKeys, List<string> outstandingWiFiCurrentKeys)
        {
            List<string> allEntriesCurrentKeys = null;
            if (deviceWiFiCurrentKeys != null && outstandingWiFiCurrentKeys != null)
                allEntriesCurrentKeys = deviceWiFiCurrentKeys.Union(outstandingWiFiCurrentKeys).ToList();
            else
            if (deviceWiFiCurrentKeys != null)
                allEntriesCurrentKeys = deviceWiFiCurrentKeys;
            else if (outstandingWiFiCurrentKeys != null)
                allEntriesCurrentKeys = outstandingWiFiCurrentKeys;
            return allEntriesCurrentKeys;
        }

        /// <summary>
        /// Merges each incoming entry into its stored counterpart with DocumentMerge.Merge in
        /// SetPartial mode and writes the result back, one retried operation per key. Every key
        /// must already be stored; both callers pass only keys found in their stored snapshot.
        /// IsDeleted is forced to false, so a flagged entry named again is revived.
        /// </summary>
        private static async Task<List<AccessPoints>> UpdateExistingEntries(string cid, List<string> existingEntriesKeys, WiFi data, string collection, bool removePasswords = false)
        {
            List<AccessPoints> updatedEntries = new List<AccessPoints>();
            foreach (var key in existingEntriesKeys)
            {
                var updatedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(AccessPoints).Name + "' and c.CloudReferenceWifiSsid='" + EscapeQueryValue(key) + "'";
                    var dbEntry = DictionaryEntries.GetEntry<AccessPoints>(collection, query);
                    AccessPoints updatedDictionaryEntry = DocumentMerge.Merge<AccessPoints>(dbEntry, data.AccessPoints[key], "", DeviceOperation.OperationEnum.SetPartial, DIResolver.Log, removePasswords);
                    dbEntry = updatedDictionaryEntry;
                    dbEntry.IsDeleted = false;
                    await DictionaryEntries.UpsertEntryIfNotModified<AccessPoints>(collection, dbEntry);
                    return dbEntry;
                });
                updatedEntries.Add(updatedEntry);
            }
            return updatedEntries;
        }

        /// <summary>
        /// Overwrites each stored entry with the incoming one as a whole rather than merging. The
        /// stored id and ETag are kept so the upsert targets the same document. The incoming object
        /// from data.AccessPoints is itself modified and returned.
        /// </summary>
        private static async Task<List<AccessPoints>> ReplaceExistingEntriesInDB(string cid, List<string> existingEntriesKeys, WiFi data, string collection)
        {
            List<AccessPoints> updatedEntries = new List<AccessPoints>();
            foreach (var key in existingEntriesKeys)
            {
                var replacedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    AccessPoints replaceEntry = new AccessPoints();
                    replaceEntry = data.AccessPoints[key];
                    DictionaryEntries.SetEntryMetadata<AccessPoints>(cid, replaceEntry);
                    string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(AccessPoints).Name + "' and c.CloudReferenceWifiSsid='" + EscapeQueryValue(key) + "'";
                    var dbEntry = DictionaryEntries.GetEntry<AccessPoints>(collection, query);
                    replaceEntry.id = dbEntry.id;
                    // Clearing the flag means a replaced entry is always live, whatever the device
                    // sent.
                    replaceEntry.IsDeleted = false;
                    replaceEntry.ETag = dbEntry.ETag;
                    await DictionaryEntries.UpsertEntryIfNotModified<AccessPoints>(collection, replaceEntry);
                    return replaceEntry;
                });
                updatedEntries.Add(replacedEntry);
            }
            return updatedEntries;
        }

        /// <summary>
        /// Adds each new SSID from a portal edit to the given collection. The id comes from the
        /// device collection's entry for the same SSID when there is one, so the entry keeps one id
        /// across both collections; otherwise a new Guid is used. Entries from data.AccessPoints
        /// are modified in place and written without Retry.Do.
        /// </summary>
        private static async Task<List<AccessPoints>> AddEntriesInOutstandingUpdatesDB(string cid, IEnumerable<string> newEntriesKeys, WiFi data, string collection)
        {
            List<AccessPoints> newEntries = new List<AccessPoints>();
            foreach (var key in newEntriesKeys)
            {
                string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(AccessPoints).Name + "' and c.CloudReferenceWifiSsid='" + EscapeQueryValue(key) + "'";
                AccessPoints existingEntry = DictionaryEntries.GetEntry<AccessPoints>(ConfigurationSettings.DeviceEntriesCollection, query);
                AccessPoints newEntry = data.AccessPoints[key];
                if (existingEntry != null)
                    newEntry.id = existingEntry.id;
                else
                    newEntry.id = Guid.NewGuid();
                DictionaryEntries.SetEntryMetadata<AccessPoints>(cid, newEntry);
                newEntry.IsDeleted = false;
                newEntries.Add(newEntry);
                await DictionaryEntries.UpsertEntryIfNotModified<AccessPoints>(collection, newEntry);
            }
            return newEntries;
        }

        /// <summary>
        /// Device-side mirror of AddEntriesInOutstandingUpdatesDB. Here the id lookup runs against
        /// the outstanding collection, so a portal-created entry and its device copy share an id.
        /// </summary>
        private static async Task<List<AccessPoints>> AddEntriesInDeviceDB(string cid, IEnumerable<string> newEntriesKeys, WiFi data, string collection)
        {
            List<AccessPoints> newEntries = new List<AccessPoints>();
            foreach (var key in newEntriesKeys)
            {
                string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(AccessPoints).Name + "' and c.CloudReferenceWifiSsid='" + EscapeQueryValue(key) + "'";
                AccessPoints existingentry = DictionaryEntries.GetEntry<AccessPoints>(ConfigurationSettings.OutstandingEntriesCollection, query);
                AccessPoints newEntry = data.AccessPoints[key];
                if (existingentry != null)
                    newEntry.id = existingentry.id;
                else
                    newEntry.id = Guid.NewGuid();
                DictionaryEntries.SetEntryMetadata<AccessPoints>(cid, newEntry);
                newEntry.IsDeleted = false;
                newEntries.Add(newEntry);
                await DictionaryEntries.UpsertEntryIfNotModified<AccessPoints>(collection, newEntry);
            }
            return newEntries;
        }

        /// <summary>
        /// Deletes, from one collection, each key in deletedEntriesKeys that also appears in
        /// wiFiCurrentKeys. Other keys are skipped without reading the collection, and so is a key
        /// whose entry is no longer found. A null wiFiCurrentKeys deletes nothing. Returns only the
        /// entries actually found and deleted.
        /// </summary>
        private static async Task<List<AccessPoints>> DeleteEntriesFromDB(string cid, string collection, List<string> deletedEntriesKeys, List<string> wiFiCurrentKeys)
        {
            List<AccessPoints> deletedEntries = new List<AccessPoints>();
            string query;
            foreach (var deletedEntryKey in deletedEntriesKeys)
            {
                query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(AccessPoints).Name + "' and c.CloudReferenceWifiSsid='" + EscapeQueryValue(deletedEntryKey) + "'";
                if (wiFiCurrentKeys != null && wiFiCurrentKeys.Contains(deletedEntryKey))
                {
                    var deletedEntry = DictionaryEntries.GetEntry<AccessPoints>(collection, query);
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
        /// Prepares a value for the single-quoted literals in the query strings. Backslashes are
        /// doubled before quotes are escaped; the other order would double the backslash just
        /// added. Example: a\b'c becomes a\\b\'c. A null value stays null, and concatenating null
        /// into a query gives an empty literal.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Creates a fresh document for every entry in wiFi.AccessPoints, assigning a new Guid, the
        /// cid, the type name as PropertyType and IsDeleted false. Any exception, including one
        /// from a null dictionary, becomes a false result, and documents created before the failure
        /// remain.
        /// </summary>
        private async Task<bool> AddDictionaryEntriesInDB(string cid, WiFi wiFi, string collectionName)
        {
            bool success = false;
            try
            {
                var newEntries = wiFi.AccessPoints.Values;
                foreach (var entry in newEntries)
                {
                    entry.id = Guid.NewGuid();
                    entry.cid = cid;
                    entry.PropertyType = typeof(AccessPoints).Name;
                    entry.IsDeleted = false;
                    AccessPoints newDBEntry = await DIResolver.DocDB.Create<AccessPoints>(collectionName, entry);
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
        /// When fullDelete is false, each entry is flagged IsDeleted and written back with
        /// UpdateIfNotModified; when true, its document is deleted by id. The first exception
        /// returns false, leaving entries handled earlier already changed.
        /// </summary>
        private async Task<bool> DeleteDictionaryEntriesInDB(string cid, WiFi wiFi, string collectionName, bool fullDelete)
        {
            bool success = false;
            try
            {
                var deleteEntries = wiFi.AccessPoints.Values;
                foreach (var entry in deleteEntries)
                {
                    if (!fullDelete)
                    {
                        entry.IsDeleted = true;
                        await DIResolver.DocDB.UpdateIfNotModified<AccessPoints>(entry.id.ToString(), collectionName, entry);
                    }
                    else
                    {
                        await DIResolver.DocDB.Delete(entry.id.ToString(), collectionName, null);
                    }
                }

                success = true;
            }
            catch (global::System.Exception)
            {
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Same body as AddDictionaryEntriesInDB: every entry gets a new Guid and is created as a
        /// new document rather than updating a stored one, and any failure returns false.
        /// </summary>
        private async Task<bool> UpdateDictionaryEntriesInDB(string cid, WiFi wiFi, string collectionName)
        {
            bool success = false;
            try
            {
                var newEntries = wiFi.AccessPoints.Values;
                foreach (var entry in newEntries)
                {
                    entry.id = Guid.NewGuid();
                    entry.cid = cid;
                    entry.PropertyType = typeof(AccessPoints).Name;
                    entry.IsDeleted = false;
                    AccessPoints newDBEntry = await DIResolver.DocDB.Create<AccessPoints>(collectionName, entry);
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
