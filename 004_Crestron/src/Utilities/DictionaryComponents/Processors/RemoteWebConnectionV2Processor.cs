/*
 * Converts the RemoteWebConnectionV2 component between its JSON form and the per-device dictionary
 * entries handled by the DeviceDictionaryProcessor base class. Read paths build a new
 * RemoteWebConnectionV2 and fill its RemoteDevices map, either from entry documents already loaded
 * or from base-class lookups by cid. Update paths deserialize the incoming JSON and pass
 * RemoteDevices to the base-class portal, partial or full processing. They then null the map, so
 * the response holds only the other properties. RemoveDictionaryEntries strips the map without
 * storing anything, and the SetEntries methods return the component as given.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using microservice_configManagerLib;
using Crestron.Device.Models;
using Crestron.Utilities.DictionaryComponents.Models;
using Crestron.Utilities.Models.ObjectComponents;
using Crestron.Utilities.Models.ObjectComponents.RemoteWebConnectionV2;
using Crestron.Utilities.DictionaryComponents.Helpers;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    public class RemoteWebConnectionV2Processor : DeviceDictionaryProcessor
    {
        IConfigManager _config;
        ILog _log;

        private string deviceEntriesCollection = "DeviceEntries";
        /// <summary>
        /// Collection name used by DeleteNewOutstandingUpdatesEntries when deleting outstanding
        /// entries by id.
        /// </summary>
        private string outstandingEntriesCollection = "OutstandingEntries";

        /// <summary>
        /// Keeps config and log in fields as well as passing them to the base; _log records
        /// RemoveDictionaryEntries failures.
        /// </summary>
        public RemoteWebConnectionV2Processor(IConfigManager config, ILog log) : base(config, log) {
            _config = config;
            _log = log;
        }

        /// <summary>
        /// Only the entry list affects the result; deviceObject and cid are not read on this path.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            return InternalGetComponentEntries(deviceEntries, cid);
        }

        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            return InternalGetComponentEntries(outstandingEntries, cid);
        }

        /// <summary>
        /// Keeps the entries whose PropertyType equals the type name "Device", turns them into
        /// typed documents holding RemoteDevices values, and keys the map by Model.Key. For
        /// example, entries keyed "a" and "b" give RemoteDevices with keys "a" and "b". With no
        /// match, RemoteDevices keeps the value a new instance gives it. A repeated or null key
        /// makes ToDictionary throw.
        /// </summary>
        private JObject InternalGetComponentEntries(List<JObject> entries, string cid)
        {
            RemoteWebConnectionV2 remoteWebConnectionV2 = new RemoteWebConnectionV2();
            IEnumerable<JObject> filteredEntries = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(Crestron.Device.Models.Device).Name);

            if (filteredEntries != null && filteredEntries.Any())
            {
                // The serialize-then-deserialize round trip converts the filtered JObjects into
                // DeviceDocumentModel<string, RemoteDevices> objects.
                var filteredEntriesList = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, RemoteDevices>>>(JsonConvert.SerializeObject(filteredEntries));
                remoteWebConnectionV2.RemoteDevices = filteredEntriesList.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }

            return JObject.FromObject(remoteWebConnectionV2);
        }

        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            RemoteWebConnectionV2 remoteWebConnectionV2 = new RemoteWebConnectionV2();

            // Fills the map from the base class's device-side lookup for cid; the outstanding
            // variant below differs only in the lookup it calls.
            remoteWebConnectionV2.RemoteDevices = this.GetDeviceData<string, RemoteDevices>(cid);

            return JObject.FromObject(remoteWebConnectionV2);
        }

        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            RemoteWebConnectionV2 remoteWebConnectionV2 = new RemoteWebConnectionV2();

            remoteWebConnectionV2.RemoteDevices = this.GetOutstandingData<string, RemoteDevices>(cid);

            return JObject.FromObject(remoteWebConnectionV2);
        }

        /// <summary>
        /// Returns the input as is when RemoteDevices is absent. Otherwise it sends the map to
        /// ProcessUpdates and returns the component with RemoteDevices nulled.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            RemoteWebConnectionV2 updatedRemoteWebConnectionV2 = JsonConvert.DeserializeObject<RemoteWebConnectionV2>(updatedComponent.ToString());
            if (updatedRemoteWebConnectionV2 == null || updatedRemoteWebConnectionV2.RemoteDevices == null)
                return updatedComponent;

            // The fourth argument is the literal true here, so the removePasswords parameter of
            // this method is not passed on.
            await ProcessUpdates(updatedRemoteWebConnectionV2.RemoteDevices, cid, true, true, false);

            updatedRemoteWebConnectionV2.RemoteDevices = null;
            JObject response = JObject.FromObject(updatedRemoteWebConnectionV2);
            return response;
        }

        /// <summary>
        /// Null or JSON-null input yields null. Otherwise any RemoteDevices map goes to
        /// ProcessPartialPayload unchanged, with no per-item normalization, and the response omits
        /// the map.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject remoteWebConnectionV2JObject)
        {
            RemoteWebConnectionV2 updatedRemoteWebConnectionV2 = null;

            if (remoteWebConnectionV2JObject != null && remoteWebConnectionV2JObject.Type != JTokenType.Null)
            {
                updatedRemoteWebConnectionV2 = JsonConvert.DeserializeObject<RemoteWebConnectionV2>(remoteWebConnectionV2JObject.ToString());

                if (updatedRemoteWebConnectionV2.RemoteDevices != null)
                    await ProcessPartialPayload(updatedRemoteWebConnectionV2.RemoteDevices, cid, false);
                
                // Nulled even when no map arrived, so the serialized response never includes
                // RemoteDevices.
                updatedRemoteWebConnectionV2.RemoteDevices = null;
            }

            JObject response = (updatedRemoteWebConnectionV2 != null) ? JObject.FromObject(updatedRemoteWebConnectionV2) : null;

            return response;
        }

        /// <summary>
        /// Same flow as UpdateComponentFromDevice, except the map is handed to ProcessFullPayload.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject remoteWebConnectionV2JObject)
        {
            RemoteWebConnectionV2 remoteWebConnectionV2 = null;

            if (remoteWebConnectionV2JObject != null && remoteWebConnectionV2JObject.Type != JTokenType.Null)
            {
                remoteWebConnectionV2 = JsonConvert.DeserializeObject<RemoteWebConnectionV2>(remoteWebConnectionV2JObject.ToString());

                if (remoteWebConnectionV2.RemoteDevices != null)
                    await ProcessFullPayload(remoteWebConnectionV2.RemoteDevices, cid);

                remoteWebConnectionV2.RemoteDevices = null;
            }

            JObject response = (remoteWebConnectionV2 != null) ? JObject.FromObject(remoteWebConnectionV2) : null;

            return response;
        }

        /// <summary>
        /// Looks up outstanding entry ids for cid and deletes each one that is non-empty,
        /// sequentially. A null lookup result skips the loop. The method returns true unless a
        /// deletion throws.
        /// </summary>
        public async Task<bool> DeleteNewOutstandingUpdatesEntries(string cid)
        {
            var entries = GetOutstandingDataId<string, RemoteDevices>(cid);
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    if (!String.IsNullOrEmpty(entry.Value))
                        await DictionaryEntries.DeleteEntry(entry.Value, outstandingEntriesCollection, cid);
                }
            }
            return true;
        }

        /// <summary>
        /// Null or JSON-null input is returned unchanged. If deserialization throws, the component
        /// text and the exception are logged before rethrowing. Otherwise the copy without
        /// RemoteDevices is returned.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component == null || component.Type == JTokenType.Null)
                return component;

            RemoteWebConnectionV2 remoteWebConnectionV2 = null;

            try
            {
                remoteWebConnectionV2 = JsonConvert.DeserializeObject<RemoteWebConnectionV2>(component.ToString());
                remoteWebConnectionV2.RemoteDevices = null;
            }
            catch (Exception e)
            {
                this._log.Write($"Error while RemoveDictionaryEntries from component RemoteWebConnectionV2 " + component.ToString());
                this._log.WriteException(e);
                throw e;
            }

            JObject response = (remoteWebConnectionV2 != null) ? JObject.FromObject(remoteWebConnectionV2) : null;
            return response;
        }

        /// <summary>
        /// Returns the component unchanged, as SetEntriesKeysFromDeviceDB does below.
        /// </summary>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            return component;
        }

        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject component)
        {
            return component;
        }
    }
}
