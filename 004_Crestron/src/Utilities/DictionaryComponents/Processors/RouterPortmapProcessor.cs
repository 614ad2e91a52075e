/*
 * Keeps a router's port-map entries in step between two entry collections, device and outstanding,
 * with the Router object on the device document holding a list of current keys. Each PortMapObject
 * is stored as its own document, tagged with the cid and a PropertyType of "PortMapObject", and is
 * looked up by its PortMapId. Device-side updates merge, replace or hard-delete device entries.
 * Portal-side updates merge into outstanding entries and record removals as IsDeleted tombstones.
 * Reads rebuild a Router whose PortMap is keyed by PortMapId, and most entry points return the
 * component with PortMap stripped so the dictionary lives only in the entry collections.
 */
using Crestron.Component.Models;
using Crestron.Utilities.DictionaryComponents.Helpers;
using Crestron.Utilities.Helpers;
using Microsoft.Azure.Documents.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    /// <summary>
    /// Turns Router JSON components into per-entry documents and back. Every database step runs
    /// through DIResolver and DictionaryEntries.
    /// </summary>
    public class RouterPortmapProcessor
    {
        /// <summary>
        /// Read once when the type initializes and shared by every Retry.Do call below; a missing
        /// setting converts to 0.
        /// </summary>
        static int _retryCount = Convert.ToInt32(DIResolver.Config["OperationRetryCount"]);
        /// <summary>
        /// Seconds between attempts, used with TimeSpan.FromSeconds.
        /// </summary>
        static int _retryInterval = Convert.ToInt32(DIResolver.Config["OperationRetryInterval"]);

        /// <summary>
        /// Loads the Router stored on the device document and attaches its port map from the device
        /// entries collection. If the device document has no Router, a new one is used. Unlike
        /// GetEntriesFromDB, this yields an empty dictionary and an empty key list rather than null
        /// when no entries exist.
        /// </summary>
        public Router BuildFromDatabase(string cid)
        {
            // cid is escaped before it is concatenated into the query, so a quote in it cannot end
            // the string literal.
            Router router = DIResolver.DocDB.Get<Router>("Devices", "select value c.Router from c where c.cid = '" + EscapeQueryValue(cid) + "'").AsEnumerable().FirstOrDefault() ?? new Router();

            string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(PortMapObject).Name + "'";
            List<PortMapObject> entries = DictionaryEntries.GetEntries<PortMapObject>(ConfigurationSettings.DeviceEntriesCollection, query);

            GenericDictionary<string, PortMapObject> entriesDictionary = new GenericDictionary<string, PortMapObject>();
            foreach (PortMapObject item in entries)
            {
                // Entries without a PortMapId cannot be keyed and are left out of the map.
                if (!string.IsNullOrEmpty(item.PortMapId))
                {
                    entriesDictionary.Add(item.PortMapId, item);
                }
            }
            router.PortMap = entriesDictionary;
            // The key list mirrors exactly the keys that made it into PortMap, so entries skipped
            // for an empty id are missing here too.
            router.PortMapCurrentKeyList = router.PortMap.Select(x => x.Key).ToList();
            return router;
        }

        /// <summary>
        /// Builds a fresh Router holding only the outstanding entries for cid.
        /// PortMapCurrentKeyList is left unset, and PortMap is null when there are none.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            Router router = new Router();
            try
            {
                router.PortMap = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            }
            catch (Exception ex)
            {
                // The error is logged with cid as origin and then rethrown to the caller.
                DIResolver.Log.Write($"Error while getting component Router from outstandingupdates DB", logOrigin: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }

            return JObject.FromObject(router);
        }

        /// <summary>
        /// Same as the outstanding read but from the device collection, and it also fills
        /// PortMapCurrentKeyList, which is null rather than empty when no entries exist.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            Router router = new Router();

            try
            {
                router.PortMap = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
                router.PortMapCurrentKeyList = router.PortMap != null && router.PortMap.Any()
                                                ? router.PortMap.Keys.ToList() : null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while getting component Router from Device DB", logOrigin: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }

            return JObject.FromObject(router);
        }

        /// <summary>
        /// Variant that works from entry documents already loaded by the caller instead of
        /// querying. Only outstandingEntries is read; the other arguments serve the log message or
        /// are not touched.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj,List<JObject> outstandingEntries,string cid)
        {
            Router router = new Router();
            try
            {
                router.PortMap = GetEntriesFromDBNew(outstandingEntries);
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while getting component Router from outstandingupdates DB", logOrigin: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }

            return JObject.FromObject(router);
        }

        /// <summary>
        /// Device-side counterpart of the preloaded variant. It sets the key list from the filtered
        /// entries, or null when none match.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries,string cid)
        {
            Router router = new Router();

            try
            {
                router.PortMap = GetEntriesFromDBNew(deviceEntries);
                router.PortMapCurrentKeyList = router.PortMap != null && router.PortMap.Any()
                                                ? router.PortMap.Keys.ToList() : null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while getting component Router from Device DB", logOrigin: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }

            return JObject.FromObject(router);
        }

        /// <summary>
        /// Recomputes PortMapCurrentKeyList from the component's own PortMap and keeps PortMap in
        /// the result. A null or JSON-null component is returned unchanged.
        /// </summary>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            Router routerObject = null;
            try
            {
                if (component == null || component.Type == JTokenType.Null)
                    return component;

                routerObject = JsonConvert.DeserializeObject<Router>(component.ToString());
                // A component with no PortMap ends up with a null key list, which discards any
                // list it arrived with.
                routerObject.PortMapCurrentKeyList = routerObject.PortMap != null ? routerObject.PortMap.Keys.ToList() : null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while SetEntriesCurrentKeys for component Router " + JsonConvert.SerializeObject(component));
                DIResolver.Log.WriteException(ex);
                throw ex;
            }

            return JObject.FromObject(routerObject);
        }

        /// <summary>
        /// Returns the component with both dictionary parts cleared, leaving only the Router's
        /// other fields. A null or JSON-null input is passed through as is.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component == null || component.Type == JTokenType.Null)
                return component;
            else
            {
                Router router = null;
                try
                {
                    router = JsonConvert.DeserializeObject<Router>(component.ToString());
                    router.PortMap = null;
                    router.PortMapCurrentKeyList = null;
                }
                catch (Exception ex)
                {
                    DIResolver.Log.Write($"Error while RemoveDictionaryEntries from component Router " + component.ToString());
                    DIResolver.Log.WriteException(ex);
                    throw ex;
                }
                return router != null ? JObject.FromObject(router) : null;
            }
        }

        /// <summary>
        /// Applies a portal edit to the outstanding collection only and returns the component
        /// without PortMap and key list. When both are absent, there is nothing to write and the
        /// input is returned untouched.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            Router updatedRouter;
            try
            {
                updatedRouter = JsonConvert.DeserializeObject<Router>(updatedComponent.ToString());
                if (updatedRouter.PortMap == null && updatedRouter.PortMapCurrentKeyList == null)
                    return updatedComponent;

                // The returned snapshot of the outstanding entries is not used further here.
                Router outstandingIpTable = await UpdateOutstandingEntriesInDB(cid, updatedRouter, removePasswords);
                // Both dictionary parts are cleared after the write, so the returned JSON never
                // carries entries or keys.
                updatedRouter.PortMap = null;               
                updatedRouter.PortMapCurrentKeyList = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating component Router from Portal : " + updatedComponent.ToString() + " from device", logOrigin: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            JObject response = updatedRouter != null ? JObject.FromObject(updatedRouter) : null;
            return response;
        }

        /// <summary>
        /// Applies a device report as a partial update of the device collection. PortMap is removed
        /// from the response, but PortMapCurrentKeyList is kept. A null or JSON-null input returns
        /// null and writes nothing.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject routerJObject)
        {
            Router updatedRouter = null;
            try
            {
                if (routerJObject != null && routerJObject.Type != JTokenType.Null)
                {
                    updatedRouter = JsonConvert.DeserializeObject<Router>(routerJObject.ToString());

                    // Either part alone is enough to act on: PortMap drives upserts and the key
                    // list drives deletions inside UpdateDeviceEntriesInDB.
                    if (updatedRouter.PortMapCurrentKeyList != null || updatedRouter.PortMap != null)
                    {
                        await UpdateDeviceEntriesInDB(cid, updatedRouter);
                    }
                    updatedRouter.PortMap = null;
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating component Router from Device: " + routerJObject.ToString() + " from device", logOrigin: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            JObject response = updatedRouter != null ? JObject.FromObject(updatedRouter) : null;
            return response;
        }
        /// <summary>
        /// Replaces the component's key list with the keys currently stored in the device
        /// collection and drops PortMap. A null input yields a new Router carrying just those keys.
        /// Example: device entries A and B give PortMapCurrentKeyList [A, B], and no entries give
        /// null.
        /// </summary>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject routerJObject)
        {
            Router updatedRouter = null;
            try
            {
                if (routerJObject != null && routerJObject.Type != JTokenType.Null)
                    updatedRouter = JsonConvert.DeserializeObject<Router>(routerJObject.ToString());
                else
                    updatedRouter = new Router();

                GenericDictionary<string, PortMapObject> entries = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);

                updatedRouter.PortMapCurrentKeyList = entries != null && entries.Any()
                                                        ? entries.Keys.ToList() : null;
                updatedRouter.PortMap = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating component Router from Device: " + routerJObject.ToString() + " from device", logOrigin: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            JObject response = updatedRouter != null ? JObject.FromObject(updatedRouter) : null;
            return response;
        }
        /// <summary>
        /// Treats the device report as the full truth. A null component, or one missing either
        /// PortMap or the key list, deletes every device entry for cid; otherwise
        /// ReplaceDeviceEntriesInDB makes the device collection match the report.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject routerJObject)
        {
            Router updatedRouter = null;
            try
            {
                if (routerJObject == null || routerJObject.Type == JTokenType.Null)
                {
                    await DeleteAllEntriesFromDeviceDB(cid);
                }
                else if (routerJObject != null && routerJObject.Type != JTokenType.Null)
                {
                    // ToObject is used here, while the other methods round-trip through a string;
                    // both produce a Router from the same JSON.
                    updatedRouter = routerJObject.ToObject<Router>();

                    // Both parts are required for a replace, because ReplaceDeviceEntriesInDB
                    // needs the entries to write and the key list to decide deletions.
                    if (updatedRouter.PortMap == null || updatedRouter.PortMapCurrentKeyList == null)
                        await DeleteAllEntriesFromDeviceDB(cid);
                    else
                        await ReplaceDeviceEntriesInDB(cid, updatedRouter);

                    updatedRouter.PortMap = null;
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating Full component Router from Device : " + routerJObject.ToString() + " from device", logOrigin: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            JObject response = updatedRouter != null ? JObject.FromObject(updatedRouter) : null;
            return response;
        }

        /// <summary>
        /// Hard-deletes every outstanding entry for cid, tombstones included, one document at a
        /// time. It returns true whether or not anything existed; a failure surfaces as an
        /// exception.
        /// </summary>
        public async Task<bool> DeleteOutstandinUpdatesEntries(string cid)
        {
            GenericDictionary<string, PortMapObject> entries = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            if (entries != null)
            {
                foreach (KeyValuePair<string, PortMapObject> entry in entries)
                    await DictionaryEntries.DeleteEntry(entry.Value.id.ToString(), ConfigurationSettings.OutstandingEntriesCollection, cid);
            }
            return true;
        }

        /// <summary>
        /// Writes a full device report into the device collection. Input keys already stored are
        /// replaced wholesale, other keys are added, and stored keys missing from the input key
        /// list are deleted. Example: stored {A, B} with input PortMap {B, C} and key list [B, C]
        /// replaces B, adds C and deletes A. The returned Router is the snapshot read before any
        /// change.
        /// </summary>
        private async Task<Router> ReplaceDeviceEntriesInDB(string cid, Router inputData)
        {
            Router deviceRouter = new Router();
            deviceRouter.PortMap = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceRouter.PortMapCurrentKeyList = deviceRouter.PortMap != null && deviceRouter.PortMap.Any()
                                            ? deviceRouter.PortMap.Keys.ToList() : null;
            List<PortMapObject> updatedEntries = new List<PortMapObject>();

            // An empty or null input PortMap skips all writes, but deletions still run when the
            // key list is present.
            if (inputData.PortMap != null && inputData.PortMap.Any())
            {
                if (deviceRouter.PortMap != null && deviceRouter.PortMap.Any())
                {
                    // Keys are split against the stored snapshot, so an entry added by another
                    // writer after the read is handled as new.
                    IEnumerable<string> updatedEntriesKeys = inputData.PortMap.Keys.Where(x => deviceRouter.PortMap.Keys.Contains(x));
                    updatedEntries = await ReplaceExistingEntriesInDB(cid, updatedEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    IEnumerable<string> newEntriesKeys = inputData.PortMap.Keys.Where(x => !deviceRouter.PortMap.Keys.Contains(x));
                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                {
                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, inputData.PortMap.Keys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
            }
            // Without a key list no deletions are made, so a PortMap-only report can only add or
            // change entries.
            if (inputData.PortMapCurrentKeyList != null)
            {
                List<PortMapObject> deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceRouter);
                updatedEntries.AddRange(deletedEntries);
            }
            return deviceRouter;
        }

        /// <summary>
        /// Filters preloaded JObjects to those whose PropertyType is "PortMapObject" and keys them
        /// by PortMapId. It returns null, not an empty dictionary, when the list is empty or
        /// nothing matches. An entry with no PropertyType token is skipped rather than failing.
        /// </summary>
        private GenericDictionary<string, PortMapObject> GetEntriesFromDBNew(List<JObject> entries)
        {
            if (entries != null && entries.Count > 0)
            {
                IEnumerable<JObject> SublistJobject = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(PortMapObject).Name);

                if (SublistJobject != null && SublistJobject.Any())
                {
                    // Serializing the filtered JObjects and deserializing them as a list converts
                    // them all to PortMapObject in one pass.
                    List<PortMapObject> entry = JsonConvert.DeserializeObject<List<PortMapObject>>(JsonConvert.SerializeObject(SublistJobject));
                    GenericDictionary<string, PortMapObject> entryDictionary = new GenericDictionary<string, PortMapObject>();
                    foreach (PortMapObject item in entry)
                    {
                        if (!string.IsNullOrEmpty(item.PortMapId))
                        {
                            entryDictionary.Add(item.PortMapId, item);
                        }
                    }
                    return entryDictionary;
                }
            }
            return null;
        }
     
        /// <summary>
        /// Queries one collection for all port-map entries of cid and keys them by PortMapId. It
        /// returns null when the query finds nothing, and callers test for null before using the
        /// result.
        /// </summary>
        private GenericDictionary<string, PortMapObject> GetEntriesFromDB(string cid, string collectionName)
        {
            string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(PortMapObject).Name + "'";
            List<PortMapObject> entries = DictionaryEntries.GetEntries<PortMapObject>(collectionName, query);
            if (entries != null && entries.Any())
            {
                GenericDictionary<string, PortMapObject> entryDictionary = new GenericDictionary<string, PortMapObject>();
                foreach (PortMapObject item in entries)
                {
                    if (!string.IsNullOrEmpty(item.PortMapId))
                    {
                        entryDictionary.Add(item.PortMapId, item);
                    }
                }
                return entryDictionary;
            }
            return null;
        }


        /// <summary>
        /// Records a portal edit in the outstanding collection. Keys already outstanding are merged
        /// with SetPartial, new keys are added (merged over the device copy if one exists), and
        /// keys dropped from the input key list become tombstones. Example: outstanding {A}, input
        /// PortMap {A, B}, key list [A, B] merges A and adds B; a key list of [A] alone would
        /// tombstone B.
        /// </summary>
        private async Task<Router> UpdateOutstandingEntriesInDB(string cid, Router inputData, bool removePasswords)
        {
            Router outstandingRouter = new Router();
            outstandingRouter.PortMap = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            outstandingRouter.PortMapCurrentKeyList = outstandingRouter.PortMap != null && outstandingRouter.PortMap.Any()
                                            ? outstandingRouter.PortMap.Select(x=>x.Key).ToList() : null;

            List<PortMapObject> updatedEntries = new List<PortMapObject>();

            if (inputData.PortMap != null && inputData.PortMap.Any())
            {
                if (outstandingRouter.PortMap != null && outstandingRouter.PortMap.Any())
                {
                    IEnumerable<string> updatedEntriesKeys = inputData.PortMap.Keys.Where(x => outstandingRouter.PortMap.Keys.Contains(x));
                    // Existing outstanding entries are merged, not replaced, so fields the portal
                    // did not send keep their stored values.
                    updatedEntries = await UpdateOutstandingExistingEntries(cid, updatedEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection, removePasswords);
                    IEnumerable<string> newEntriesKeys = inputData.PortMap.Keys.Where(x => !outstandingRouter.PortMap.Keys.Contains(x));
                    updatedEntries.AddRange(await AddEntriesInOutstandingUpdatesDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection, removePasswords));
                }
                else
                {
                    var newEntriesKeys = inputData.PortMap.Keys;
                    List<PortMapObject> newEntries = await AddEntriesInOutstandingUpdatesDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection, removePasswords);
                    updatedEntries.AddRange(newEntries);
                }
            }
            // Portal removals are not hard deletes. UpdateDeletedEntriesInDB marks them IsDeleted
            // in the outstanding collection.
            if (inputData.PortMapCurrentKeyList != null)
            {
                List<PortMapObject> deletedEntries = await UpdateDeletedEntriesInDB(cid, inputData, outstandingRouter);
                updatedEntries.AddRange(deletedEntries);

            }
            // The returned Router holds the outstanding entries as read before the writes.
            return outstandingRouter;
        }

        /// <summary>
        /// Applies a device report as a partial update: stored keys are merged with SetPartial,
        /// unknown keys are added, and keys missing from the input key list are hard-deleted from
        /// both collections through DeleteEntriesInDB.
        /// </summary>
        private async Task<Router> UpdateDeviceEntriesInDB(string cid, Router inputData)
        {
            Router deviceRouter = new Router();
            deviceRouter.PortMap = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceRouter.PortMapCurrentKeyList = deviceRouter.PortMap != null && deviceRouter.PortMap.Any()
                                            ? deviceRouter.PortMap.Keys.ToList() : null;
            List<PortMapObject> updatedEntries = new List<PortMapObject>();

            if (inputData.PortMap != null && inputData.PortMap.Any())
            {
                if (deviceRouter.PortMap != null && deviceRouter.PortMap.Any())
                {
                    IEnumerable<string> updatedEntriesKeys = inputData.PortMap.Keys.Where(x => deviceRouter.PortMap.Keys.Contains(x));
                    updatedEntries = await UpdateDeviceExistingEntries(cid, updatedEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    IEnumerable<string> newEntriesKeys = inputData.PortMap.Keys.Where(x => !deviceRouter.PortMap.Keys.Contains(x));
                    updatedEntries.AddRange(await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                {
                    var newEntriesKeys = inputData.PortMap.Keys;
                    List<PortMapObject> newEntries = await AddEntriesInDeviceDB(cid, newEntriesKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    updatedEntries.AddRange(newEntries);
                }
            }
            if (inputData.PortMapCurrentKeyList != null)
            {
                List<PortMapObject> deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceRouter);
                // Entries deleted in this pass are taken out of the running list of written
                // entries. The list is local and is not returned.
                updatedEntries.RemoveAll(x => deletedEntries.Exists(d => d.PortMapId == x.PortMapId));
            }

            return deviceRouter;
        }

        /// <summary>
        /// Hard-deletes every device entry for cid and returns the entries as they were read before
        /// deletion, or an empty list when there were none.
        /// </summary>
        private async Task<List<PortMapObject>> DeleteAllEntriesFromDeviceDB(string cid)
        {
            List<PortMapObject> deletedEntries = new List<PortMapObject>();
            Router deviceRouter = new Router();
            deviceRouter.PortMap = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceRouter.PortMapCurrentKeyList = deviceRouter.PortMap != null && deviceRouter.PortMap.Any()
                                            ? deviceRouter.PortMap.Keys.ToList() : null;
            if (deviceRouter.PortMapCurrentKeyList != null && deviceRouter.PortMapCurrentKeyList.Any())
            {
                // The same key list is passed as both the keys to delete and the allowed keys, so
                // every stored key passes the filter in DeleteEntriesFromDB.
                await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deviceRouter.PortMapCurrentKeyList, deviceRouter.PortMapCurrentKeyList);
            }
            if (deviceRouter.PortMap != null && deviceRouter.PortMap.Any())
            {
                foreach (KeyValuePair<string, PortMapObject> entry in deviceRouter.PortMap)
                    deletedEntries.Add(entry.Value);
            }
            return deletedEntries;
        }

        /// <summary>
        /// Finds keys to hard-delete: every key present in the device snapshot or tombstoned in the
        /// outstanding collection that is not in the input key list. It deletes each key only from
        /// the collection that holds it. Example: device {A, B}, outstanding tombstone {C}, key
        /// list [B] gives deleted keys A and C; the device collection drops A and the outstanding
        /// collection drops C. Callers must pass a non-null PortMapCurrentKeyList.
        /// </summary>
        private async Task<List<PortMapObject>> DeleteEntriesInDB(string cid, Router data, Router deviceRouter)
        {
            List<string> inputDataRouterPortmapCurrentKeys = null;
            List<string> deviceRouterPortmapCurrentKeys = null;
            List<string> deletedEntriesKeys = null;
            List<PortMapObject> deletedEntries = new List<PortMapObject>();
            
            if (data.PortMap != null)
                inputDataRouterPortmapCurrentKeys = data.PortMap.Keys.ToList();
            Router oustandingUpdatesIpTable = new Router();
            oustandingUpdatesIpTable.PortMap = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            // Only outstanding entries already marked IsDeleted count here; live outstanding edits
            // are left for the portal flow.
            List<string> outstandingRouterPortmapDeletedKeys = oustandingUpdatesIpTable.PortMap != null && oustandingUpdatesIpTable.PortMap.Any()
                                                            ? oustandingUpdatesIpTable.PortMap.Where(x=>x.Value.IsDeleted==true).Select(x=>x.Key).ToList() : null;
            if (deviceRouter.PortMap != null)
                deviceRouterPortmapCurrentKeys = deviceRouter.PortMap.Keys.ToList();

            // Null from the union means neither side has keys, so nothing is deleted.
            List<string> allEntriesCurrentKeys = GetUnionOfCurrentKeys(deviceRouterPortmapCurrentKeys, outstandingRouterPortmapDeletedKeys);

            if (allEntriesCurrentKeys != null)
                deletedEntriesKeys = allEntriesCurrentKeys.ToList().Where(x => !data.PortMapCurrentKeyList.Contains(x)).ToList();

            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Each call receives its own collection's key list, which stops a delete from
                // running against a collection that does not hold that key.
                List<PortMapObject> deletedEntriesInDeviceDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deletedEntriesKeys, deviceRouterPortmapCurrentKeys);
                List<PortMapObject> deletedEntriesInOustandingDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection, deletedEntriesKeys, outstandingRouterPortmapDeletedKeys);
                deletedEntries.AddRange(deletedEntriesInDeviceDB);
                deletedEntries.AddRange(deletedEntriesInOustandingDB);
            }
            return deletedEntries;
        }

        /// <summary>
        /// Portal-side removal. Keys known to the device Router or held in the outstanding
        /// collection, but absent from the input key list, become IsDeleted entries in the
        /// outstanding collection. Device keys come from the PortMapCurrentKeyList stored on the
        /// device document, not from the device entries collection. Example: stored key list [A,
        /// B], outstanding {C}, input key list [A] gives tombstones for B (new document) and C
        /// (flagged in place).
        /// </summary>
        private static async Task<List<PortMapObject>> UpdateDeletedEntriesInDB(string cid, Router data, Router outstandingRouter)
        {
            List<string> deviceRouterPortmapCurrentKeys = null;
            List<string> outstandingPortmapCurrentKeys = null;
            List<string> deletedEntriesKeys = null;
            List<PortMapObject> deletedEntries = new List<PortMapObject>();
            string query;
            JObject device = DIResolver.DocDB.Get<JObject>("Devices", "SELECT * FROM c where c.cid ='" + EscapeQueryValue(cid) + "'").ToList().FirstOrDefault();

            Router deviceRouter = null;
            if (device != null && device.Type != JTokenType.Null)
                deviceRouter = JsonConvert.DeserializeObject<Router>(JsonConvert.SerializeObject(device["Router"]));

            if (deviceRouter != null && deviceRouter.PortMapCurrentKeyList != null)
                deviceRouterPortmapCurrentKeys = deviceRouter.PortMapCurrentKeyList.ToList();
            if (outstandingRouter.PortMap != null)
                outstandingPortmapCurrentKeys = outstandingRouter.PortMap.Keys.ToList();

            List<string> allEntriesCurrentKeys = GetUnionOfCurrentKeys(deviceRouterPortmapCurrentKeys, outstandingPortmapCurrentKeys);

            if (allEntriesCurrentKeys != null)
                deletedEntriesKeys = allEntriesCurrentKeys.ToList().Where(x => !data.PortMapCurrentKeyList.Contains(x)).ToList();

            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                foreach (string deletedEntryKey in deletedEntriesKeys)
                {
                    // A key already held in the outstanding collection is flagged in place rather
                    // than written as a second document.
                    if (outstandingPortmapCurrentKeys != null && outstandingPortmapCurrentKeys.Contains(deletedEntryKey))
                    {
                        // The read, flag and upsert sit inside the retried delegate, so each
                        // attempt works on a freshly read copy of the entry.
                        PortMapObject updatedDeletedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                        {
                            query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(PortMapObject).Name + "' and c.PortMapId='" + EscapeQueryValue(deletedEntryKey) + "'";
                            PortMapObject deletedEntry = DictionaryEntries.GetEntry<PortMapObject>(ConfigurationSettings.OutstandingEntriesCollection, query);
                            // An entry that is already a tombstone returns null and is not
                            // reported again.
                            if (deletedEntry.IsDeleted == false)
                            {
                                deletedEntry.IsDeleted = true;
                                await DictionaryEntries.UpsertEntryIfNotModified(ConfigurationSettings.OutstandingEntriesCollection, deletedEntry);
                                return deletedEntry;
                            }
                            else
                                return null;
                        });
                        if (updatedDeletedEntry!=null)
                            deletedEntries.Add(updatedDeletedEntry);
                    }
                    else
                    {
                        // A key known only on the device side gets a new tombstone document
                        // carrying just the key and the deleted flag.
                        PortMapObject deleteEntry = new PortMapObject();
                        deleteEntry.PortMapId = deletedEntryKey;
                        deleteEntry.IsDeleted = true;
                        query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(PortMapObject).Name + "' and c.PortMapId='" + EscapeQueryValue(deletedEntryKey) + "'";
                        PortMapObject existingentry = DictionaryEntries.GetEntry<PortMapObject>(ConfigurationSettings.DeviceEntriesCollection, query);
                        // Reusing the device entry's id keeps the tombstone and the device entry
                        // under the same id; a new Guid is used when the device has no entry.
                        if (existingentry != null)
                            deleteEntry.id = existingentry.id;
                        else
                            deleteEntry.id = Guid.NewGuid();

                        DictionaryEntries.SetEntryMetadata(cid, deleteEntry);
                        await DictionaryEntries.UpsertEntryIfNotModified(ConfigurationSettings.OutstandingEntriesCollection, deleteEntry);
                        deletedEntries.Add(deleteEntry);
                    }
                }
            }
            return deletedEntries;
        }

        /// <summary>
        /// Returns the union of the two key lists, or either list alone when the other is null, or
        /// null when both are null. Union drops duplicates: [A, B] and [B, C] give [A, B, C]. When
        /// only one list is non-null, the same list instance is returned, not a copy.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceRouterPortmapCurrentKeys, List<string> outstandingRouterPortmapCurrentKeys)
        {
            List<string> allEntriesCurrentKeys = null;

            if (deviceRouterPortmapCurrentKeys != null && outstandingRouterPortmapCurrentKeys != null)
                allEntriesCurrentKeys = deviceRouterPortmapCurrentKeys.Union(outstandingRouterPortmapCurrentKeys).ToList();
            else if (deviceRouterPortmapCurrentKeys != null)
                allEntriesCurrentKeys = deviceRouterPortmapCurrentKeys;
            else if (outstandingRouterPortmapCurrentKeys != null)
                allEntriesCurrentKeys = outstandingRouterPortmapCurrentKeys;
            return allEntriesCurrentKeys;
        }

        /// <summary>
        /// Escapes a value for a single-quoted query literal. Backslashes are doubled first so the
        /// backslash added before each quote is not doubled again. Example: a\b'c becomes a\\b\'c.
        /// A null value stays null, and concatenating it into a query gives an empty literal.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Merges each incoming entry into its stored outstanding copy with SetPartial, clears
        /// IsDeleted so a re-sent key revives a tombstone, and upserts. removePasswords is passed
        /// to the merge, and each key is retried on its own.
        /// </summary>
        private static async Task<List<PortMapObject>> UpdateOutstandingExistingEntries(string cid, List<string> existingEntriesKeys, Router data, string collection, bool removePasswords)
        {
            List<PortMapObject> updatedEntries = new List<PortMapObject>();
            string query;
            foreach (string key in existingEntriesKeys)
            {
                PortMapObject updatedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(PortMapObject).Name + "' and c.PortMapId='" + EscapeQueryValue(key) + "'";
                    PortMapObject dbEntry = DictionaryEntries.GetEntry<PortMapObject>(collection, query);
                    // The merge result replaces dbEntry, so the upsert writes the merged object.
                    PortMapObject updatedDictionaryEntry = DocumentMerge.Merge<PortMapObject>(dbEntry, data.PortMap[key], "", DeviceOperation.OperationEnum.SetPartial, DIResolver.Log, removePasswords);
                    dbEntry = updatedDictionaryEntry;
                    dbEntry.IsDeleted = false;
                    await DictionaryEntries.UpsertEntryIfNotModified(collection, dbEntry);
                    return dbEntry;
                });
                updatedEntries.Add(updatedEntry);
            }
            return updatedEntries;
        }

        /// <summary>
        /// Device-side counterpart of the outstanding merge. It always passes false for
        /// removePasswords and also clears IsDeleted before the upsert.
        /// </summary>
        private static async Task<List<PortMapObject>> UpdateDeviceExistingEntries(string cid, List<string> existingEntriesKeys, Router data, string collection)
        {
            List<PortMapObject> updatedEntries = new List<PortMapObject>();
            string query;

            foreach (string key in existingEntriesKeys)
            {
                PortMapObject newEntry = data.PortMap[key];
                PortMapObject updatedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(PortMapObject).Name + "' and c.PortMapId='" + EscapeQueryValue(key) + "'";
                    PortMapObject dbEntry = DictionaryEntries.GetEntry<PortMapObject>(collection, query);
                    PortMapObject updatedDictionaryEntry = DocumentMerge.Merge<PortMapObject>(dbEntry, data.PortMap[key], "", DeviceOperation.OperationEnum.SetPartial, DIResolver.Log, false);
                    dbEntry = updatedDictionaryEntry;
                    dbEntry.IsDeleted = false;
                    await DictionaryEntries.UpsertEntryIfNotModified(collection, dbEntry);
                    return dbEntry;
                });
                updatedEntries.Add(updatedEntry);
            }
            return updatedEntries;
        }

        /// <summary>
        /// Replaces each stored device entry with the incoming object as sent, keeping only the
        /// stored id and ETag, so the upsert overwrites the same document instead of creating one.
        /// The incoming object in data.PortMap is modified and written directly.
        /// </summary>
        private static async Task<List<PortMapObject>> ReplaceExistingEntriesInDB(string cid, List<string> existingEntriesKeys, Router data, string collection)
        {
            List<PortMapObject> updatedEntries = new List<PortMapObject>();
            string query;
            foreach (string key in existingEntriesKeys)
            {
                PortMapObject newEntry = data.PortMap[key];
                PortMapObject replacedEntry = await Retry.Do(_retryCount, TimeSpan.FromSeconds(_retryInterval), DIResolver.Log, async () =>
                {
                    PortMapObject replaceEntry = new PortMapObject();

                    replaceEntry = data.PortMap[key];

                    // Metadata is set on the incoming object before the stored copy is read, and
                    // the id and ETag are then taken from the stored copy.
                    DictionaryEntries.SetEntryMetadata(cid, replaceEntry);

                    query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(PortMapObject).Name + "' and c.PortMapId='" + EscapeQueryValue(key) + "'";
                    PortMapObject dbEntry = DictionaryEntries.GetEntry<PortMapObject>(collection, query);
                    replaceEntry.id = dbEntry.id;
                    replaceEntry.IsDeleted = false;
                    replaceEntry.ETag = dbEntry.ETag;
                    await DictionaryEntries.UpsertEntryIfNotModified(collection, replaceEntry);

                    return replaceEntry;
                });
                updatedEntries.Add(replacedEntry);
            }
            return updatedEntries;
        }

        /// <summary>
        /// Adds keys new to the outstanding collection. When the device collection already has the
        /// key, the incoming entry is merged over the device copy and keeps its id. Otherwise it
        /// gets a fresh id. These writes run once each, outside Retry.Do.
        /// </summary>
        private static async Task<List<PortMapObject>> AddEntriesInOutstandingUpdatesDB(string cid, IEnumerable<string> newEntriesKeys, Router data, string collection, bool removePasswords)
        {
            List<PortMapObject> newEntries = new List<PortMapObject>();
            foreach (string key in newEntriesKeys)
            {
                string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(PortMapObject).Name + "' and c.PortMapId='" + EscapeQueryValue(key) + "'";
                PortMapObject existingEntry = DictionaryEntries.GetEntry<PortMapObject>(ConfigurationSettings.DeviceEntriesCollection, query);
                PortMapObject newEntry = data.PortMap[key];
                if (existingEntry != null)
                {
                    // Merging over the device copy fills fields the portal omitted, so the
                    // outstanding entry holds a complete object.
                    PortMapObject updatedDictionaryEntry = DocumentMerge.Merge<PortMapObject>(existingEntry, newEntry, "", DeviceOperation.OperationEnum.SetPartial, DIResolver.Log, removePasswords);
                    newEntry = updatedDictionaryEntry;
                }
                else
                    newEntry.id = Guid.NewGuid();

                DictionaryEntries.SetEntryMetadata(cid, newEntry);
                newEntry.IsDeleted = false;
                newEntries.Add(newEntry);
                await DictionaryEntries.UpsertEntryIfNotModified(collection, newEntry);
            }
            return newEntries;
        }

        /// <summary>
        /// Adds keys new to the device collection, reusing the id of a matching outstanding entry
        /// when there is one, so both copies of a key share an id. Entries whose own PortMapId is
        /// null or empty are not written or returned.
        /// </summary>
        private static async Task<List<PortMapObject>> AddEntriesInDeviceDB(string cid, IEnumerable<string> newEntriesKeys, Router data, string collection)
        {
            List<PortMapObject> newEntries = new List<PortMapObject>();
            foreach (string key in newEntriesKeys)
            {
                string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(PortMapObject).Name + "' and c.PortMapId='" + EscapeQueryValue(key) + "'";
                PortMapObject existingentry = DictionaryEntries.GetEntry<PortMapObject>(ConfigurationSettings.OutstandingEntriesCollection, query);
                PortMapObject newEntry = data.PortMap[key];
                if (string.IsNullOrEmpty(newEntry.PortMapId))
                {

                }
                else
                {
                    if (existingentry != null)
                        newEntry.id = existingentry.id;
                    else
                        newEntry.id = Guid.NewGuid();

                    DictionaryEntries.SetEntryMetadata(cid, newEntry);
                    newEntry.IsDeleted = false;
                    newEntries.Add(newEntry);
                    await DictionaryEntries.UpsertEntryIfNotModified(collection, newEntry);
                }
            }
            return newEntries;
        }

        /// <summary>
        /// Hard-deletes each key from one collection, but only keys listed in
        /// routerPortmapCurrentKeys; a null list deletes nothing. Keys whose query finds no
        /// document are skipped. It returns the documents as read before deletion.
        /// </summary>
        private static async Task<List<PortMapObject>> DeleteEntriesFromDB(string cid, string collection, List<string> deletedEntriesKeys, List<string> routerPortmapCurrentKeys)
        {
            List<PortMapObject> deletedEntries = new List<PortMapObject>();
            string query;
            foreach (string deletedEntryKey in deletedEntriesKeys)
            {
                query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(PortMapObject).Name + "' and c.PortMapId='" + EscapeQueryValue(deletedEntryKey) + "'";
                if (routerPortmapCurrentKeys != null && routerPortmapCurrentKeys.Contains(deletedEntryKey))
                {
                    PortMapObject deletedEntry = DictionaryEntries.GetEntry<PortMapObject>(collection, query);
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
        /// Creates a new document for every PortMap value with a fresh id, the cid, the
        /// PropertyType tag and IsDeleted cleared. Any exception ends the loop and returns false,
        /// and documents created before the failure stay in place. A null PortMap also returns
        /// false.
        /// </summary>
        private async Task<bool> AddDictionaryEntriesInDB(string cid, Router router, string collectionName)
        {
            bool success = false;
            try
            {
                var newEntries = router.PortMap.Values;
                foreach (PortMapObject entry in newEntries)
                {
                    entry.id = Guid.NewGuid();
                    entry.cid = cid;
                    entry.PropertyType = typeof(PortMapObject).Name;
                    entry.IsDeleted = false;

                    PortMapObject newDBEntry = await DIResolver.DocDB.Create(collectionName, entry);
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
        /// Removes every PortMap value from one collection: as a soft delete through an IsDeleted
        /// update when fullDelete is false, otherwise as a hard delete by id. It returns false on
        /// the first exception, leaving earlier changes applied.
        /// </summary>
        private async Task<bool> DeleteDictionaryEntriesInDB(string cid, Router router, string collectionName, bool fullDelete)
        {
            bool success = false;
            try
            {
                var deleteEntries = router.PortMap.Values;
                foreach (PortMapObject entry in deleteEntries)
                {
                    if (!fullDelete)
                    {
                        entry.IsDeleted = true;
                        await DIResolver.DocDB.UpdateIfNotModified(entry.id.ToString(), collectionName, entry);
                    }
                    else
                    {
                        await DIResolver.DocDB.Delete(entry.id.ToString(), collectionName);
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
        /// Acts the same way as AddDictionaryEntriesInDB. Every entry gets a fresh id and is
        /// created as a new document, so stored documents are not updated in place.
        /// </summary>
        private async Task<bool> UpdateDictionaryEntriesInDB(string cid, Router router, string collectionName)
        {
            bool success = false;
            try
            {
                var newEntries = router.PortMap.Values;
                foreach (PortMapObject entry in newEntries)
                {
                    entry.id = Guid.NewGuid();
                    entry.cid = cid;
                    entry.PropertyType = typeof(PortMapObject).Name;
                    entry.IsDeleted = false;

                    PortMapObject newDBEntry = await DIResolver.DocDB.Create(collectionName, entry);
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
