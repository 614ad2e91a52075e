/*
 * Converts the SubDevices component between JSON and the per-entry dictionary documents that the
 * DeviceDictionaryProcessor base keeps for a cid, with each entry being a Device keyed by string.
 * Readers build a SubDevices whose DeviceList comes from base lookups by cid or from pre-fetched
 * entry documents filtered to PropertyType "Device". Writers deserialize the incoming JSON and
 * send DeviceList to the base routine for portal, partial device or full device updates, then
 * return the component with DeviceList nulled. One extra method deletes the outstanding entry
 * documents for a cid by their stored ids.
 */
using Crestron.Device.Models;
using Crestron.Utilities.DictionaryComponents.Models;
using Crestron.Utilities.Models.ObjectComponents.SubDevices;
using microservice_configManagerLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Crestron.Utilities.Log;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    using Device = Crestron.Device.Models.Device;

    public class SubDevicesProcessor : DeviceDictionaryProcessor
    {
        IConfigManager _config;
        ILog _log;

        string deviceEntriesCollection = "DeviceEntries";
        string outstandingEntriesCollection = "OutstandingEntries";

        public SubDevicesProcessor(IConfigManager config, ILog log) : base(config, log)
        {
            _config = config;
            _log = log;
        }

        /// <summary>
        /// Builds from entry documents the caller has already loaded rather than querying by cid.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            return InternalGetComponentEntries(deviceEntries, cid);
        }

        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            return InternalGetComponentEntries(outstandingEntries, cid);
        }

        JObject InternalGetComponentEntries(List<JObject> entries, string cid)
        {
            SubDevices subDevices = new SubDevices();
            // Matches on typeof(Device).Name, which is "Device" through the alias above. An entry
            // tagged "OIDEntryObject" or lacking PropertyType is dropped.
            IEnumerable<JObject> jArray = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(Device).Name);

            if (jArray != null && jArray.Any())
            {
                // A JSON round trip turns the filtered JObjects into typed DeviceDocumentModel
                // records.
                List<DeviceDocumentModel<string, Device>> ddmList = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, Device>>>(JsonConvert.SerializeObject(jArray));

                // A duplicate or null Model.Key makes ToDictionary throw, so each kept document
                // must carry a distinct key.
                subDevices.DeviceList = ddmList.ToDictionary(x => x.Model.Key,x => x.Model.Value);
            }

            return JObject.FromObject(subDevices);
        }

        /// <summary>
        /// Only DeviceList is filled; other SubDevices fields keep their constructed values.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            SubDevices subDevices = new SubDevices();
            subDevices.DeviceList = GetDeviceData<string,Device>(cid);
            return JObject.FromObject(subDevices);
        }

        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            SubDevices subDevices = new SubDevices();
            subDevices.DeviceList = GetOutstandingData<string,Device>(cid);
            return JObject.FromObject(subDevices);
        }

        /// <summary>
        /// When DeviceList is absent, the original JObject is returned and nothing is stored.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            SubDevices updatedSubDevices = JsonConvert.DeserializeObject<SubDevices>(updatedComponent.ToString());

            if (updatedSubDevices == null || updatedSubDevices.DeviceList == null)
                return updatedComponent;

            // Here the two literal true flags come before removePasswords, which is passed in the
            // last position.
            await ProcessUpdates(updatedSubDevices.DeviceList,cid,true, true, removePasswords);

            // Stripping DeviceList keeps device entries out of the returned component, since they
            // are stored as separate documents.
            updatedSubDevices.DeviceList = null;

            JObject response = JObject.FromObject(updatedSubDevices);

            return response;
        }

        /// <summary>
        /// A missing or JSON-null payload yields null. A payload without DeviceList is returned
        /// stripped without calling the base.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject subDevicesJObject)
        {
            SubDevices updatedSubDevices = null;

            if (subDevicesJObject != null && subDevicesJObject.Type != JTokenType.Null) 
            {
                updatedSubDevices = JsonConvert.DeserializeObject<SubDevices>(subDevicesJObject.ToString());

                if (updatedSubDevices.DeviceList != null )
                    await ProcessPartialPayload(updatedSubDevices.DeviceList, cid, false);

                updatedSubDevices.DeviceList = null;
            }

            JObject response = updatedSubDevices != null ? JObject.FromObject(updatedSubDevices) : null;

            return response;
        }

        /// <summary>
        /// Uses ProcessFullPayload, which receives only the device map and cid.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject subDevicesJObject)
        {
            SubDevices subDevices = null;
            if (subDevicesJObject != null && subDevicesJObject.Type != JTokenType.Null)
            {
                subDevices = JsonConvert.DeserializeObject<SubDevices>(subDevicesJObject.ToString());

                if (subDevices.DeviceList != null)
                    await ProcessFullPayload(subDevices.DeviceList, cid);

                subDevices.DeviceList = null;
            }
            JObject response = subDevices != null ? JObject.FromObject(subDevices) : null;

            return response;
        }

        /// <summary>
        /// Looks up the key-to-id map of outstanding Device entries for cid and deletes each
        /// document by id from the OutstandingEntries collection, one awaited call at a time.
        /// </summary>
        public async Task<bool> DeleteNewOutstandingUpdatesEntries(string cid)
        {
            Dictionary<string, string> entries = GetOutstandingDataId<string, Device>(cid);
            
            if (entries != null)
            {
                foreach (KeyValuePair<string, string> entry in entries)
                {
                    // Entries with a null or empty id are skipped, because there is no document to
                    // delete for them.
                    if (!string.IsNullOrEmpty(entry.Value))
                        await Helpers.DictionaryEntries.DeleteEntry(entry.Value, outstandingEntriesCollection, cid);
                }
            }
            // Returns true even when the map is null or empty; a failed DeleteEntry surfaces as an
            // exception instead.
            return true;
        }

        /// <summary>
        /// Returns null or JSON-null input as it is. Otherwise it yields the component without
        /// DeviceList and touches no store.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component == null || component.Type == JTokenType.Null) return component;

            SubDevices subDevices = null;

            try 
            {
                subDevices = JsonConvert.DeserializeObject<SubDevices>(component.ToString());
                subDevices.DeviceList = null;
            }
            catch (Exception e) 
            {
                // Logs at Trace severity before rethrowing, so callers still see the failure.
                _log.Write("Error while RemoveDictionaryEntries from component SubDevices " + component.ToString(), "", "", "", "", "", "", "", "", "", "", null, Severity.Trace, MessageDirection.NA);
                _log.WriteException(e);
                throw e;
            }
            JObject component1 = subDevices != null ? JObject.FromObject(subDevices) : null;
            return component1;
        }

        /// <summary>
        /// Keys need no adjustment here; both key methods return the component unchanged.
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
