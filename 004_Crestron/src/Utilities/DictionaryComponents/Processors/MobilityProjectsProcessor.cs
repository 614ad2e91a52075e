/*
 * Keeps per-project entries, one document per project keyed by cid and FileName, in two
 * collections: the device entries collection and the outstanding entries collection. It also
 * converts between those entries and a UiMobilityProjects component that carries a Projects
 * dictionary and a ProjectsCurrentKeys list. Read paths either query a collection or filter
 * JObjects the caller already loaded, build a dictionary keyed by FileName, and serialize the
 * component to a JObject. Update paths first snapshot what is stored. They then split the incoming
 * keys into stored ones (merged or replaced) and new ones (inserted, reusing the id held in the
 * other collection). Finally they compare ProjectsCurrentKeys with the stored keys to delete
 * entries, or mark them deleted. The update methods clear Projects on the component they return,
 * and every retried write shares the two static retry settings.
 */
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

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    /// <summary>
    /// Holds no per-instance state; each public method takes the device cid and works only on that
    /// cid's entries and component.
    /// </summary>
    public class MobilityProjectsProcessor
    {
        /// <summary>
        /// Read from configuration once, when the class is first used; Convert.ToInt32 turns a
        /// missing (null) setting into 0 and throws on non-numeric text, which would fail type
        /// initialization.
        /// </summary>
        private static int _retryCount = Convert.ToInt32(DIResolver.Config["OperationRetryCount"]);
        /// <summary>
        /// Interval in seconds; each Retry.Do call below wraps it with TimeSpan.FromSeconds.
        /// </summary>
        private static int _retryInterval = Convert.ToInt32(DIResolver.Config["OperationRetryInterval"]);

        /// <summary>
        /// Starts from the UiMobilityProjects stored on the cid's document in "Devices", or a new
        /// one if there is none, then overwrites its Projects with the device entries. Unlike
        /// GetEntriesFromDB, no matches here give an empty dictionary and an empty key list, not
        /// null.
        /// </summary>
        public UiMobilityProjects BuildFromDatabase(string cid)
        {
            // EscapeQueryValue keeps a quote inside cid from ending the string literal in the
            // query text; "select value" returns the embedded component itself, not the whole
            // document.
            UiMobilityProjects uiMobilityProjectsComponent = DIResolver.DocDB.Get<UiMobilityProjects>("Devices", "select value c.UiMobilityProjects from c where c.cid = '" + EscapeQueryValue(cid) + "'").AsEnumerable().FirstOrDefault() ?? new UiMobilityProjects();
            List<MobilityProjectObject> mobilityProjectsList;
            // The PropertyType filter matches the class name, so other entry types stored for the
            // same cid in this collection are excluded.
            string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(MobilityProjectObject).Name + "'";
            mobilityProjectsList = DictionaryEntries.GetEntries<MobilityProjectObject>(ConfigurationSettings.DeviceEntriesCollection, query);

            GenericDictionary<string, MobilityProjectObject> projects = new GenericDictionary<string, MobilityProjectObject>();

            // FileName is the dictionary key, so entries with a null or empty FileName are dropped
            // and never appear in Projects or ProjectsCurrentKeys.
            foreach(var project in mobilityProjectsList)
            {
                if (!string.IsNullOrEmpty(project.FileName))
                    projects.Add(project.FileName, project);
            }

            uiMobilityProjectsComponent.Projects = projects;
            // The key list follows the dictionary's enumeration order, e.g. entries "a" and "b"
            // give ["a","b"].
            uiMobilityProjectsComponent.ProjectsCurrentKeys = (from x in uiMobilityProjectsComponent.Projects select x.Key).ToList();
            return uiMobilityProjectsComponent;
        }

        /// <summary>
        /// Returns only Projects from the outstanding entries collection, null when nothing is
        /// stored; ProjectsCurrentKeys is left unset, unlike the device-side read. Failures are
        /// logged with the cid and rethrown.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            UiMobilityProjects uiMobilityProjectsComponent = new UiMobilityProjects();
            try
            {
                uiMobilityProjectsComponent.Projects = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            }
            catch (Exception e)
            {
                DIResolver.Log.Write("Error while getting component UiMobilityProjects from outstandingupdates DB", "", "", "", cid);
                DIResolver.Log.WriteException(e);
                throw e;
            }
            return JObject.FromObject(uiMobilityProjectsComponent);
        }

        /// <summary>
        /// Does no query: it reads only outstandingEntries, which the caller already fetched, and
        /// picks out this entry type through GetEntriesFromDBNew. ProjectsCurrentKeys stays unset.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            UiMobilityProjects uiMobilityProjectsComponent = new UiMobilityProjects();
            try
            {
                uiMobilityProjectsComponent.Projects = GetEntriesFromDBNew(outstandingEntries);
            }
            catch (Exception e)
            {
                DIResolver.Log.Write("Error while getting component UiMobilityProjects from outstandingupdates DB", "", "", "", cid);
                DIResolver.Log.WriteException(e);
                throw e;
            }
            return JObject.FromObject(uiMobilityProjectsComponent);
        }

        /// <summary>
        /// Device-side counterpart of the in-memory read; only deviceEntries is used to build
        /// Projects, and ProjectsCurrentKeys is not filled here, unlike
        /// GetComponentEntriesFromDeviceDB.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObj, List<JObject> deviceEntries, string cid)
        {
            UiMobilityProjects uiMobilityProjectsComponent = new UiMobilityProjects();
            try
            {
                uiMobilityProjectsComponent.Projects = GetEntriesFromDBNew(deviceEntries);
            }
            catch (Exception e)
            {
                DIResolver.Log.Write("Error while getting component UiMobilityProjects from outstandingupdates DB", "", "", "", cid);
                DIResolver.Log.WriteException(e);
                throw e;
            }
            return JObject.FromObject(uiMobilityProjectsComponent);
        }

        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            UiMobilityProjects uiMobilityProjectsComponent = new UiMobilityProjects();
            try
            {
                uiMobilityProjectsComponent.Projects = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
                // With no stored entries the key list is null rather than empty, so an empty store
                // serializes as a null ProjectsCurrentKeys.
                uiMobilityProjectsComponent.ProjectsCurrentKeys = (uiMobilityProjectsComponent.Projects != null && uiMobilityProjectsComponent.Projects.Any()) ? uiMobilityProjectsComponent.Projects.Keys.ToList() : null;
            }
            catch (Exception e)
            {
                DIResolver.Log.Write("Error while getting component UiMobilityProjects from Device DB", "", "", "", cid);
                DIResolver.Log.WriteException(e);
                throw e;
            }
            return JObject.FromObject(uiMobilityProjectsComponent);
        }

        /// <summary>
        /// Round-trips through the typed model so that ProjectsCurrentKeys matches the keys of the
        /// Projects already inside the JObject, e.g. Projects {"a","b"} gives ["a","b"]. A null
        /// reference or JSON null is returned unchanged, and a missing Projects gives null keys.
        /// </summary>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            UiMobilityProjects uiMobilityProjectsComponent = null;
            try
            {
                // Returning here skips JObject.FromObject, so the caller gets back the same
                // instance it passed in.
                if (component == null || component.Type == JTokenType.Null)
                    return component;
                uiMobilityProjectsComponent = JsonConvert.DeserializeObject<UiMobilityProjects>(component.ToString());
                uiMobilityProjectsComponent.ProjectsCurrentKeys = uiMobilityProjectsComponent.Projects != null ? uiMobilityProjectsComponent.Projects.Keys.ToList() : null;
            }
            catch (Exception e)
            {
                DIResolver.Log.Write("Error while SetEntriesCurrentKeys for component UiMobilityProjects " + JsonConvert.SerializeObject(component));
                DIResolver.Log.WriteException(e);
                throw e;
            }
            return JObject.FromObject(uiMobilityProjectsComponent);
        }

        /// <summary>
        /// Strips both dictionary fields and keeps every other property of the component; null or
        /// JSON null input is returned as is, before any deserializing.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            UiMobilityProjects uiMobilityProjectsComponent = null;
            if (component == null || component.Type == JTokenType.Null)
                return component;
            JObject jobjRetVal;
            try
            {
                uiMobilityProjectsComponent = JsonConvert.DeserializeObject<UiMobilityProjects>(component.ToString());
                uiMobilityProjectsComponent.Projects = null;
                uiMobilityProjectsComponent.ProjectsCurrentKeys = null;
            }
            catch (Exception e)
            {
                DIResolver.Log.Write("Error while RemoveDictionaryEntries from component UiMobilityProjects " + component.ToString());
                DIResolver.Log.WriteException(e);
                throw e;
            }
            jobjRetVal = uiMobilityProjectsComponent != null ? JObject.FromObject(uiMobilityProjectsComponent) : null;
            return jobjRetVal;
        }

        /// <summary>
        /// Applies portal changes to the outstanding entries collection, passing removePasswords on
        /// to merging and masking. The returned component has both dictionary fields cleared, so
        /// only the remaining properties are returned.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            UiMobilityProjects updatedMobilityProjects;
            try
            {
                updatedMobilityProjects = JsonConvert.DeserializeObject<UiMobilityProjects>(updatedComponent.ToString());

                // With neither field present there is nothing to sync, so the input JObject itself
                // comes back untouched.
                if (updatedMobilityProjects.Projects == null && updatedMobilityProjects.ProjectsCurrentKeys == null)
                    return updatedComponent;

                // Inserts, merges and marks deletions in the outstanding collection; this must
                // finish before the fields are cleared below, because it reads inputData.Projects
                // and ProjectsCurrentKeys.
                var outstandingMobilityProjects = await UpdateOutstandingProjectsInDB(cid, updatedMobilityProjects, removePasswords);

                updatedMobilityProjects.Projects = null;
                updatedMobilityProjects.ProjectsCurrentKeys = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating component UiMobilityProjects from Portal : " + updatedComponent.ToString() + " from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = updatedMobilityProjects != null ? JObject.FromObject(updatedMobilityProjects) : null;
            return response;
        }

        /// <summary>
        /// Partial update from the device: only the keys the device sends are touched, and
        /// deletions run only when it also sends ProjectsCurrentKeys. The response keeps
        /// ProjectsCurrentKeys but drops Projects; null input gives a null response without
        /// touching storage.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject mobilityProjectsJObject)
        {
            UiMobilityProjects updatedMobilityProjects = null;
            try
            {
                if (mobilityProjectsJObject != null && mobilityProjectsJObject.Type != JTokenType.Null)
                {
                    updatedMobilityProjects = JsonConvert.DeserializeObject<UiMobilityProjects>(mobilityProjectsJObject.ToString());
                    // Either field alone is enough. With only ProjectsCurrentKeys, nothing is
                    // inserted or merged and only the deletion pass in UpdateDeviceProjectsInDB
                    // runs.
                    if (updatedMobilityProjects.ProjectsCurrentKeys != null || updatedMobilityProjects.Projects != null)
                    {
                        await UpdateDeviceProjectsInDB(cid, updatedMobilityProjects);
                    }
                    // Cleared even when no sync ran, so the response never carries the dictionary.
                    updatedMobilityProjects.Projects = null;
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating component UiMobilityProjects from Device: " + mobilityProjectsJObject.ToString() + " from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = updatedMobilityProjects != null ? JObject.FromObject(updatedMobilityProjects) : null;
            return response;
        }

        /// <summary>
        /// Ignores whatever keys the caller sent and recomputes ProjectsCurrentKeys from the device
        /// entries collection; null input starts from an empty component. For example, stored
        /// entries "a" and "b" give ["a","b"], and no stored entries give null.
        /// </summary>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject mobilityProjectsJObject)
        {
            UiMobilityProjects updatedMobilityProjects = null;
            try
            {
                if (mobilityProjectsJObject != null && mobilityProjectsJObject.Type != JTokenType.Null)
                    updatedMobilityProjects = JsonConvert.DeserializeObject<UiMobilityProjects>(mobilityProjectsJObject.ToString());
                else
                    updatedMobilityProjects = new UiMobilityProjects();
                var deviceMobilityProjects = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
                updatedMobilityProjects.ProjectsCurrentKeys = (deviceMobilityProjects != null && deviceMobilityProjects.Any()) ? deviceMobilityProjects.Keys.ToList() : null;
                updatedMobilityProjects.Projects = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating component UiMobilityProjects from Device: " + mobilityProjectsJObject.ToString() + " from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = updatedMobilityProjects != null ? JObject.FromObject(updatedMobilityProjects) : null;
            return response;
        }

        /// <summary>
        /// Treats the input as the device's complete state. Null input, or a component missing
        /// either Projects or ProjectsCurrentKeys, deletes every device entry for the cid.
        /// Otherwise the stored entries are replaced so they match the input.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject mobilityProjectsJObject)
        {
            UiMobilityProjects updatedMobilityProjects = null;
            try
            {
                // Null input leaves updatedMobilityProjects null, so the method returns null after
                // clearing the store.
                if (mobilityProjectsJObject == null || mobilityProjectsJObject.Type == JTokenType.Null)
                {
                    await DeleteAllEntriesFromDeviceDB(cid);
                }
                else if (mobilityProjectsJObject != null && mobilityProjectsJObject.Type != JTokenType.Null)
                {
                    updatedMobilityProjects = mobilityProjectsJObject.ToObject<UiMobilityProjects>();
                    // Both fields are required: Projects {"a"} with null ProjectsCurrentKeys still
                    // deletes everything, including "a".
                    if (updatedMobilityProjects.Projects == null || updatedMobilityProjects.ProjectsCurrentKeys == null)
                        await DeleteAllEntriesFromDeviceDB(cid);
                    else
                        await ReplaceDeviceEntriesInDB(cid, updatedMobilityProjects);
                    updatedMobilityProjects.Projects = null;
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write("Error while updating Full component UiMobilityProjects from Device : " + mobilityProjectsJObject.ToString() + " from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = updatedMobilityProjects != null ? JObject.FromObject(updatedMobilityProjects) : null;
            return response;
        }

        /// <summary>
        /// Replaces rather than merges. It snapshots the device entries, overwrites the keys that
        /// exist in both, adds keys found only in the input, then deletes stored keys missing from
        /// ProjectsCurrentKeys. For example, stored {a,b} with input Projects {b,c} and keys {b,c}:
        /// b is replaced, c is added, a is deleted. The snapshot from before the changes is
        /// returned.
        /// </summary>
        private async Task<UiMobilityProjects> ReplaceDeviceEntriesInDB(string cid, UiMobilityProjects inputData)
        {
            UiMobilityProjects deviceMobilityProjects = new UiMobilityProjects();
            deviceMobilityProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            // The snapshot must be taken before any writes; the key split and the deletion pass
            // both rely on it reflecting the prior state.
            deviceMobilityProjects.ProjectsCurrentKeys = (deviceMobilityProjects.Projects != null && deviceMobilityProjects.Projects.Any()) ? deviceMobilityProjects.Projects.Keys.ToList() : null;

            List<MobilityProjectObject> updatedProjects = new List<MobilityProjectObject>();

            if (inputData.Projects != null && inputData.Projects.Any())
            {
                if (deviceMobilityProjects.Projects != null && deviceMobilityProjects.Projects.Any())
                {
                    // Keys present both in the input and in the store are overwritten whole
                    // through ReplaceExistingEntriesInDB.
                    IEnumerable<string> updatedProjectKeys = inputData.Projects.Keys.Where(x => deviceMobilityProjects.Projects.Keys.Contains(x));
                    updatedProjects = await ReplaceExistingEntriesInDB(cid, updatedProjectKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);

                    // Keys not yet stored get new entries; their ids come from the outstanding
                    // collection when it already holds the same FileName.
                    IEnumerable<string> newProjectKeys = inputData.Projects.Keys.Where(x => !deviceMobilityProjects.Projects.Keys.Contains(x));
                    updatedProjects.AddRange(await AddEntriesInDeviceDB(cid, newProjectKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                    updatedProjects.AddRange(await AddEntriesInDeviceDB(cid, inputData.Projects.Keys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
            }
            // Keys added just above are not in the snapshot, so the deletion pass cannot remove
            // them even if ProjectsCurrentKeys omits them.
            if (inputData.ProjectsCurrentKeys != null)
            {
                List<MobilityProjectObject> deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceMobilityProjects);
                updatedProjects.AddRange(deletedEntries);
            }
            return deviceMobilityProjects;
        }

        /// <summary>
        /// Queries one collection for this cid and entry type and keys the results by FileName. It
        /// returns null, not an empty dictionary, when the query finds nothing, which is why
        /// callers test both null and Any(); if every entry lacks a FileName, the result is an
        /// empty dictionary.
        /// </summary>
        private GenericDictionary<string, MobilityProjectObject> GetEntriesFromDB(string cid, string collectionName)
        {
            List<MobilityProjectObject> mobilityProjectsList;
            string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(MobilityProjectObject).Name + "'";
            mobilityProjectsList = DictionaryEntries.GetEntries<MobilityProjectObject>(collectionName, query);
            if (mobilityProjectsList != null && mobilityProjectsList.Any())
            {
                GenericDictionary<string, MobilityProjectObject> projects = new GenericDictionary<string, MobilityProjectObject>();
                foreach (var project in mobilityProjectsList)
                {
                    if (!string.IsNullOrEmpty(project.FileName))
                        projects.Add(project.FileName, project);
                }
                return projects;
            }
            return null;
        }

        /// <summary>
        /// In-memory counterpart of GetEntriesFromDB. It keeps the JObjects whose top-level
        /// PropertyType equals the class name and converts them through a serialize/deserialize
        /// round trip. For example, entries of types "X" and MobilityProjectObject give a one-entry
        /// dictionary; null, empty or non-matching input gives null.
        /// </summary>
        private GenericDictionary<string, MobilityProjectObject> GetEntriesFromDBNew(List<JObject> entries)
        {
            if (entries != null && entries.Count > 0)
            {
                IEnumerable<JObject> mobilityProjectsList = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(MobilityProjectObject).Name);

                if (mobilityProjectsList != null && mobilityProjectsList.Any())
                {
                    // Serializing the filtered JObjects and reading them back as a typed list lets
                    // Json.NET map every matching document in one step.
                    List<MobilityProjectObject> results = JsonConvert.DeserializeObject<List<MobilityProjectObject>>(JsonConvert.SerializeObject(mobilityProjectsList));

                    GenericDictionary<string, MobilityProjectObject> projects = new GenericDictionary<string, MobilityProjectObject>();

                    foreach (var project in results)
                    {
                        if (!string.IsNullOrEmpty(project.FileName))
                            projects.Add(project.FileName, project);
                    }
                    return projects;
                }
            }
            return null;
        }

        /// <summary>
        /// Portal-side sync into the outstanding entries collection. Keys already stored are merged
        /// with SetPartial rather than replaced, and new keys are added. Keys dropped from
        /// ProjectsCurrentKeys are marked IsDeleted instead of being removed. The snapshot from
        /// before the changes is returned.
        /// </summary>
        private async Task<UiMobilityProjects> UpdateOutstandingProjectsInDB(string cid, UiMobilityProjects inputData, bool removePasswords)
        {
            UiMobilityProjects outstandingMobilityProjects = new UiMobilityProjects();
            outstandingMobilityProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            // Null when the outstanding store is empty; UpdateDeletedEntriesInDB then reads the
            // keys from the device document instead.
            outstandingMobilityProjects.ProjectsCurrentKeys = (outstandingMobilityProjects.Projects != null && outstandingMobilityProjects.Projects.Any()) ?
                outstandingMobilityProjects.Projects.Select(x => x.Key).ToList() : null;

            List<MobilityProjectObject> updatedProjects = new List<MobilityProjectObject>();

            if (inputData.Projects != null && inputData.Projects.Any())
            {
                if (outstandingMobilityProjects.Projects != null && outstandingMobilityProjects.Projects.Any())
                {
                    IEnumerable<string> updatedProjectsKeys = inputData.Projects.Keys.Where(x => outstandingMobilityProjects.Projects.Keys.Contains(x));
                    // removePasswords reaches DocumentMerge, so the merged outstanding entry can
                    // have its password fields handled during the merge.
                    updatedProjects = await UpdateExistingEntries(cid, updatedProjectsKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection, removePasswords);

                    IEnumerable<string> newProjectsKeys = inputData.Projects.Keys.Where(x => !outstandingMobilityProjects.Projects.Keys.Contains(x));
                    updatedProjects.AddRange(await AddEntriesInOutstandingUpdatesDB(cid, newProjectsKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection));//update isDeleted false
                }
                else
                {
                    // With nothing stored in the outstanding collection, every incoming key counts
                    // as new.
                    var newProjectsKeys = inputData.Projects.Keys;
                    var newProjects = await AddEntriesInOutstandingUpdatesDB(cid, newProjectsKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection);
                    updatedProjects.AddRange(newProjects);
                }
            }
            // A null list skips deletion entirely, while an empty list marks every known key as
            // deleted.
            if (inputData.ProjectsCurrentKeys != null)
            {
                List<MobilityProjectObject> deletedEntries = await UpdateDeletedEntriesInDB(cid, inputData, outstandingMobilityProjects, removePasswords);
                updatedProjects.AddRange(deletedEntries);
            }
            return outstandingMobilityProjects;
        }

        /// <summary>
        /// Device-side partial sync. Existing device entries are merged, with removePasswords left
        /// at its default of false, and new keys are added. Entries dropped from
        /// ProjectsCurrentKeys are then physically deleted from both collections through
        /// DeleteEntriesInDB. The snapshot from before the changes is returned.
        /// </summary>
        private async Task<UiMobilityProjects> UpdateDeviceProjectsInDB(string cid, UiMobilityProjects inputData)
        {
            UiMobilityProjects deviceMobilityProjects = new UiMobilityProjects();
            deviceMobilityProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceMobilityProjects.ProjectsCurrentKeys = (deviceMobilityProjects.Projects != null && deviceMobilityProjects.Projects.Any()) ?
                deviceMobilityProjects.Projects.Keys.ToList() : null;

            List<MobilityProjectObject> updatedProjects = new List<MobilityProjectObject>();

            if (inputData.Projects != null && inputData.Projects.Any())
            {
                if (deviceMobilityProjects.Projects != null && deviceMobilityProjects.Projects.Any())
                {
                    IEnumerable<string> updatedProjectsKeys = inputData.Projects.Keys.Where(x => deviceMobilityProjects.Projects.Keys.Contains(x));
                    updatedProjects = await UpdateExistingEntries(cid, updatedProjectsKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    IEnumerable<string> newProjectsKeys = inputData.Projects.Keys.Where(x => !deviceMobilityProjects.Projects.Keys.Contains(x));
                    updatedProjects.AddRange(await AddEntriesInDeviceDB(cid, newProjectsKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                {
                    var newProjectsKeys = inputData.Projects.Keys;
                    var newProjects = await AddEntriesInDeviceDB(cid, newProjectsKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    updatedProjects.AddRange(newProjects);
                }
            }
            if (inputData.ProjectsCurrentKeys != null)
            {
                List<MobilityProjectObject> deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceMobilityProjects);
                var deletedProjects = deletedEntries;
                // Removes from the local result list any entry whose FileName was just deleted, so
                // it holds only surviving entries.
                updatedProjects.RemoveAll(x => deletedProjects.Exists(d => d.FileName == x.FileName));
            }
            return deviceMobilityProjects;
        }

        /// <summary>
        /// Removes every device entry stored for the cid and leaves the outstanding collection
        /// untouched. It returns the entries as they were loaded before deletion, or an empty list
        /// when none were stored.
        /// </summary>
        private async Task<List<MobilityProjectObject>> DeleteAllEntriesFromDeviceDB(string cid)
        {
            var deletedProjects = new List<MobilityProjectObject>();

            UiMobilityProjects deviceMobilityProjects = new UiMobilityProjects();
            deviceMobilityProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceMobilityProjects.ProjectsCurrentKeys = (deviceMobilityProjects.Projects != null && deviceMobilityProjects.Projects.Any()) ?
                deviceMobilityProjects.Projects.Keys.ToList() : null;

            if (deviceMobilityProjects.ProjectsCurrentKeys != null && deviceMobilityProjects.ProjectsCurrentKeys.Any())
            {
                var deletedProjectsKeys = deviceMobilityProjects.ProjectsCurrentKeys;
                // The same list is passed as both the keys to delete and the allowed keys, so
                // every key passes the membership check in DeleteEntriesFromDB.
                var deletedEntriesInDeviceDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deletedProjectsKeys, deletedProjectsKeys);
            }

            if (deviceMobilityProjects.Projects != null && deviceMobilityProjects.Projects.Any())
            {
                foreach (var entry in deviceMobilityProjects.Projects)
                    deletedProjects.Add(entry.Value);
            }
            return deletedProjects;
        }

        /// <summary>
        /// Finds the candidate keys as the union of the device snapshot's keys and the outstanding
        /// keys already marked IsDeleted. Any candidate missing from data.ProjectsCurrentKeys is
        /// deleted, and each collection removes only the keys it holds. For example, device {a,b},
        /// outstanding-deleted {c} and current {b} give {a,c}: a leaves the device collection and c
        /// leaves the outstanding one. Callers reach this only when ProjectsCurrentKeys is
        /// non-null, which the filter below relies on.
        /// </summary>
        private async Task<List<MobilityProjectObject>> DeleteEntriesInDB(string cid, UiMobilityProjects data, UiMobilityProjects deviceMobilityProjects)
        {
            List<string> deviceMobilityProjectsCurrentKeys = null;
            List<string> deletedProjectsKeys = null;
            var deletedProjects = new List<MobilityProjectObject>();

            List<string> inputDataMobilityProjectsCurrentKeys;
            if (data.Projects != null)
                inputDataMobilityProjectsCurrentKeys = data.Projects.Keys.ToList();

            UiMobilityProjects oustandingUpdatesMobilityProjects = new UiMobilityProjects();
            oustandingUpdatesMobilityProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            // Only outstanding entries already flagged IsDeleted count as candidates; outstanding
            // entries not flagged stay in place even when their key is dropped.
            var outstandingMobilityProjectsDeletedKeys = (oustandingUpdatesMobilityProjects.Projects != null && oustandingUpdatesMobilityProjects.Projects.Any()) ?
                oustandingUpdatesMobilityProjects.Projects.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList() : null;

            if (deviceMobilityProjects.Projects != null)
                deviceMobilityProjectsCurrentKeys = deviceMobilityProjects.Projects.Keys.ToList();

            var allProjectsCurrentKeys = GetUnionOfCurrentKeys(deviceMobilityProjectsCurrentKeys, outstandingMobilityProjectsDeletedKeys);

            if (allProjectsCurrentKeys != null)
                deletedProjectsKeys = allProjectsCurrentKeys.ToList().Where(x => !data.ProjectsCurrentKeys.Contains(x)).ToList();

            if(deletedProjectsKeys != null && deletedProjectsKeys.Any())
            {
                var deletedEntriesInDeviceDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deletedProjectsKeys, deviceMobilityProjectsCurrentKeys);
                // Each DeleteEntriesFromDB call gets its own collection's key list, so a key
                // stored in only one collection is removed only there.
                var deletedEntriesInOustandingDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection, deletedProjectsKeys, outstandingMobilityProjectsDeletedKeys);
                deletedProjects.AddRange(deletedEntriesInDeviceDB);
                deletedProjects.AddRange(deletedEntriesInOustandingDB);
            }
            return deletedProjects;
        }

        /// <summary>
        /// Marks portal deletions in the outstanding collection without removing any documents. It
        /// takes the union of the ProjectsCurrentKeys stored on the cid's "Devices" document and
        /// all outstanding keys, and every key missing from data.ProjectsCurrentKeys is flagged.
        /// For example, device keys {a,b}, outstanding {b,c} and input {b}: c's outstanding entry
        /// is flagged, and a gets a new tombstone entry.
        /// </summary>
        private static async Task<List<MobilityProjectObject>> UpdateDeletedEntriesInDB(string cid, UiMobilityProjects data, UiMobilityProjects outstandingMobilityProjects, bool removePasswords)
        {
            List<string> deviceMobilityProjectCurrentKeys = null;
            List<string> outstandingMobilityProjectCurrentKeys = null;
            List<string> deletedProjectsKeys = null;

            var deletedProjects = new List<MobilityProjectObject>();

            var device = DIResolver.DocDB.Get<JObject>("Devices", "SELECT * FROM c where c.cid ='" + EscapeQueryValue(cid) + "'").ToList().FirstOrDefault();
            UiMobilityProjects deviceMobilityProjects = null;
            if (device != null && device.Type != JTokenType.Null)
                deviceMobilityProjects = JsonConvert.DeserializeObject<UiMobilityProjects>(JsonConvert.SerializeObject(device["UiMobilityProjects"]));

            if (deviceMobilityProjects != null && deviceMobilityProjects.ProjectsCurrentKeys != null)
                deviceMobilityProjectCurrentKeys = deviceMobilityProjects.ProjectsCurrentKeys.ToList();
            if (outstandingMobilityProjects.Projects != null)
                outstandingMobilityProjectCurrentKeys = outstandingMobilityProjects.Projects.Keys.ToList();

            var allProjectsCurrentKeys = GetUnionOfCurrentKeys(deviceMobilityProjectCurrentKeys, outstandingMobilityProjectCurrentKeys);

            if (allProjectsCurrentKeys != null)
                deletedProjectsKeys = allProjectsCurrentKeys.ToList().Where(x => !data.ProjectsCurrentKeys.Contains(x)).ToList();

            if (deletedProjectsKeys != null && deletedProjectsKeys.Any())
            {
                string query;
                foreach (var deletedProjectKey in deletedProjectsKeys)
                {
                    if (outstandingMobilityProjectCurrentKeys != null && outstandingMobilityProjectCurrentKeys.Contains(deletedProjectKey))
                    {
                        // The read sits inside the retried block, so each attempt works from a
                        // freshly loaded copy before writing.
                        MobilityProjectObject updatedDeletedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                        {
                            query = "select * from c where c.cid = '" + EscapeQueryValue(cid)
                            + "' and c.PropertyType = '" + typeof(MobilityProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(deletedProjectKey) + "'";
                            MobilityProjectObject deletedEntry = DictionaryEntries.GetEntry<MobilityProjectObject>(ConfigurationSettings.OutstandingEntriesCollection, query);
                            // An entry that is already flagged is not rewritten and returns null,
                            // so it is left out of the result.
                            if (deletedEntry.IsDeleted == false)
                            {
                                deletedEntry.IsDeleted = true;
                                // Masking runs after the flag is set and applies only to the copy
                                // written to the outstanding collection.
                                if (removePasswords)
                                    deletedEntry = MaskPasswordFields.MaskPassword<MobilityProjectObject>(deletedEntry, DIResolver.Log);
                                await DictionaryEntries.UpsertEntryIfNotModified<MobilityProjectObject>(ConfigurationSettings.OutstandingEntriesCollection, deletedEntry);
                                return deletedEntry;
                            }
                            return null;
                        });
                        if (updatedDeletedEntry != null)
                            deletedProjects.Add(updatedDeletedEntry);
                    }
                    else
                    {
                        // Key known only from the device side: a tombstone is written carrying
                        // just the FileName, the IsDeleted flag, an id and the metadata that
                        // SetEntryMetadata adds.
                        MobilityProjectObject deleteEntry = new MobilityProjectObject();
                        deleteEntry.FileName = deletedProjectKey;
                        deleteEntry.IsDeleted = true;
                        query = "select * from c where c.cid = '" + EscapeQueryValue(cid)
                            + "' and c.PropertyType = '" + typeof(MobilityProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(deletedProjectKey) + "'";
                        // Reusing the device entry's id keeps one id for this FileName across both
                        // collections; a new Guid is used only when the device collection has no
                        // such entry.
                        var existingentry = DictionaryEntries.GetEntry<MobilityProjectObject>(ConfigurationSettings.DeviceEntriesCollection, query);
                        if (existingentry != null)
                            deleteEntry.id = existingentry.id;
                        else
                            deleteEntry.id = Guid.NewGuid();
                        DictionaryEntries.SetEntryMetadata(cid, deleteEntry);
                        if (removePasswords)
                            deleteEntry = MaskPasswordFields.MaskPassword<MobilityProjectObject>(deleteEntry, DIResolver.Log);
                        await DictionaryEntries.UpsertEntryIfNotModified<MobilityProjectObject>(ConfigurationSettings.OutstandingEntriesCollection, deleteEntry);
                        deletedProjects.Add(deleteEntry);
                    }
                }
            }
            return deletedProjects;
        }

        /// <summary>
        /// Merges two key lists without duplicates, e.g. {a,b} and {b,c} give {a,b,c}. When only
        /// one list is non-null, that same list instance is returned rather than a copy, and when
        /// both are null the result is null.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceMobilityProjectsCurrentKeys, List<string> outstandingMobilityProjectsCurrentKeys)
        {
            List<string> allProjectsCurrentKeys = null;

            if (deviceMobilityProjectsCurrentKeys != null && outstandingMobilityProjectsCurrentKeys != null)
                allProjectsCurrentKeys = deviceMobilityProjectsCurrentKeys.ToList().Union(outstandingMobilityProjectsCurrentKeys).ToList();
            else if (deviceMobilityProjectsCurrentKeys != null)
                allProjectsCurrentKeys = deviceMobilityProjectsCurrentKeys;
            else if (outstandingMobilityProjectsCurrentKeys != null)
                allProjectsCurrentKeys = outstandingMobilityProjectsCurrentKeys;
            return allProjectsCurrentKeys;
        }

        /// <summary>
        /// For each key, reloads the stored entry and merges the incoming one over it with
        /// SetPartial. It then clears IsDeleted, so a previously flagged entry comes back, and
        /// upserts the result. The keys come from data.Projects, so the lookup data.Projects[key]
        /// succeeds.
        /// </summary>
        private static async Task<List<MobilityProjectObject>> UpdateExistingEntries(string cid, List<string> existingProjectsKeys, UiMobilityProjects data, string collection, bool removePasswords = false)
        {
            string query;
            var updatedProjects = new List<MobilityProjectObject>();
            foreach (var key in existingProjectsKeys)
            {
                MobilityProjectObject updatedProject = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    query = "select * from c where c.cid = '" + EscapeQueryValue(cid)
                    + "' and c.PropertyType = '" + typeof(MobilityProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(key) + "'";
                    var dbEntry = DictionaryEntries.GetEntry<MobilityProjectObject>(collection, query);
                    // The merge result replaces the loaded entry, so whatever DocumentMerge
                    // returns is what gets upserted and returned.
                    MobilityProjectObject updatedDictionaryEntry = DocumentMerge.Merge(dbEntry, data.Projects[key], "", DeviceOperation.OperationEnum.SetPartial, DIResolver.Log, removePasswords);
                    dbEntry = updatedDictionaryEntry;
                    dbEntry.IsDeleted = false;
                    await DictionaryEntries.UpsertEntryIfNotModified<MobilityProjectObject>(collection, dbEntry);
                    return dbEntry;
                });
                updatedProjects.Add(updatedProject);
            }
            return updatedProjects;
        }

        /// <summary>
        /// Overwrites each existing entry with the incoming object as a whole, with no merge. Only
        /// the id and ETag are carried over from the stored entry, so the upsert targets the same
        /// document.
        /// </summary>
        private static async Task<List<MobilityProjectObject>> ReplaceExistingEntriesInDB(string cid, List<string> existingProjectsKeys, UiMobilityProjects data, string collection)
        {
            string query;
            var updatedProjects = new List<MobilityProjectObject>();
            foreach (var key in existingProjectsKeys)
            {
                MobilityProjectObject replacedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    MobilityProjectObject replaceEntry = new MobilityProjectObject();
                    replaceEntry = data.Projects[key];
                    DictionaryEntries.SetEntryMetadata(cid, replaceEntry);
                    query = "select * from c where c.cid = '" + EscapeQueryValue(cid)
                    + "' and c.PropertyType = '" + typeof(MobilityProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(key) + "'";
                    var dbEntry = DictionaryEntries.GetEntry<MobilityProjectObject>(collection, query);
                    replaceEntry.id = dbEntry.id;
                    replaceEntry.IsDeleted = false;
                    // Copying the stored ETag into the upsert ties the write to the version read
                    // in this same attempt; a retry reloads it.
                    replaceEntry.ETag = dbEntry.ETag;
                    await DictionaryEntries.UpsertEntryIfNotModified<MobilityProjectObject>(collection, replaceEntry);
                    return replaceEntry;
                });
                updatedProjects.Add(replacedEntry);
            }
            return updatedProjects;
        }

        /// <summary>
        /// Inserts new keys into the given collection, taking the id from the device entries
        /// collection when that already holds the same FileName and using a new Guid otherwise.
        /// This keeps one id per FileName across both collections. Each entry is cleared of
        /// IsDeleted and added to the result before its upsert runs.
        /// </summary>
        private static async Task<List<MobilityProjectObject>> AddEntriesInOutstandingUpdatesDB(string cid, IEnumerable<string> newProjectsKeys, UiMobilityProjects data, string collection)
        {
            var newProjects = new List<MobilityProjectObject>();
            foreach (var key in newProjectsKeys)
            {
                var query = "select * from c where c.cid = '" + EscapeQueryValue(cid)
                         + "' and c.PropertyType = '" + typeof(MobilityProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(key) + "'";
                var existingEntry = DictionaryEntries.GetEntry<MobilityProjectObject>(ConfigurationSettings.DeviceEntriesCollection, query);
                MobilityProjectObject newEntry = data.Projects[key];
                if (existingEntry != null)
                    newEntry.id = existingEntry.id;
                else
                    newEntry.id = Guid.NewGuid();
                DictionaryEntries.SetEntryMetadata(cid, newEntry);
                newEntry.IsDeleted = false;
                newProjects.Add(newEntry);
                await DictionaryEntries.UpsertEntryIfNotModified<MobilityProjectObject>(collection, newEntry);
            }
            return newProjects;
        }

        /// <summary>
        /// Mirror of the outstanding insert: the id is taken from the outstanding collection when
        /// it already holds the FileName, e.g. a project first sent from the portal, so the device
        /// entry gets the same id.
        /// </summary>
        private static async Task<List<MobilityProjectObject>> AddEntriesInDeviceDB(string cid, IEnumerable<string> newProjectsKeys, UiMobilityProjects data, string collection)
        {
            var newProjects = new List<MobilityProjectObject>();
            foreach (var key in newProjectsKeys)
            {
                var query = "select * from c where c.cid = '" + EscapeQueryValue(cid)
                         + "' and c.PropertyType = '" + typeof(MobilityProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(key) + "'";
                var existingentry = DictionaryEntries.GetEntry<MobilityProjectObject>(ConfigurationSettings.OutstandingEntriesCollection, query);
                MobilityProjectObject newEntry = data.Projects[key];
                if (existingentry != null)
                    newEntry.id = existingentry.id;
                else
                    newEntry.id = Guid.NewGuid();
                DictionaryEntries.SetEntryMetadata(cid, newEntry);
                newEntry.IsDeleted = false;
                newProjects.Add(newEntry);
                await DictionaryEntries.UpsertEntryIfNotModified<MobilityProjectObject>(collection, newEntry);
            }
            return newProjects;
        }

        /// <summary>
        /// Deletes only the keys that also appear in mobilityProjectsCurrentKeys; a null list
        /// deletes nothing, and a key whose lookup finds no document is skipped. It returns the
        /// entries as read just before their deletion.
        /// </summary>
        private static async Task<List<MobilityProjectObject>> DeleteEntriesFromDB(string cid, string collection,
            List<string> deletedProjectsKeys, List<string> mobilityProjectsCurrentKeys)
        {
            var deletedProjects = new List<MobilityProjectObject>();
            string query;
            foreach (var deletedProjectKey in deletedProjectsKeys)
            {
                query = "select * from c where c.cid = '" + EscapeQueryValue(cid)
                           + "' and c.PropertyType = '" + typeof(MobilityProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(deletedProjectKey) + "'";
                if (mobilityProjectsCurrentKeys != null && mobilityProjectsCurrentKeys.Contains(deletedProjectKey))
                {
                    var deletedEntry = DictionaryEntries.GetEntry<MobilityProjectObject>(collection, query);
                    if (deletedEntry != null)
                    {
                        await DictionaryEntries.DeleteEntry(deletedEntry.id.ToString(), collection, cid);
                        deletedProjects.Add(deletedEntry);
                    }
                }
            }
            return deletedProjects;
        }

        /// <summary>
        /// Escapes text for a single-quoted query literal. Backslashes are doubled first so the
        /// backslashes added before quotes are not doubled again, e.g. a\b'c becomes a\\b\'c. Null
        /// stays null, which string concatenation then inserts as empty text.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
