/*
 * Converts the SNMP monitoring component between its JSON form and the separate per-entry
 * dictionary documents that the DeviceDictionaryProcessor base stores for a cid. Reads build a
 * fresh SnmpMonitoring whose OidEntries come either from base lookups by cid or from entry
 * documents the caller has already fetched and filtered by PropertyType. Writes deserialize the
 * incoming JSON and pass OidEntries to one of three base routines: portal updates, partial device
 * payloads or full device payloads. They then return the component with OidEntries set to null, so
 * the entries are not kept inline.
 */
using Crestron.Component.Models;
using Crestron.Utilities.DictionaryComponents.Models;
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
    public class SnmpMonitoringProcessor : DeviceDictionaryProcessor
    {
        IConfigManager _config;
        ILog _log;

        string deviceEntriesCollection = "DeviceEntries";
        string outstandingEntriesCollection = "OutstandingEntries";

        public SnmpMonitoringProcessor(IConfigManager config, ILog log) : base(config, log)
        {
            _config = config;
            _log = log;
        }

        /// <summary>
        /// Fills only OidEntries from the base lookup; every other SnmpMonitoring field keeps its
        /// constructed value.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            SnmpMonitoring snmpMonitoring = new SnmpMonitoring();
            snmpMonitoring.OidEntries = GetDeviceData<string, OIDEntryObject>(cid);
            return JObject.FromObject(snmpMonitoring);
        }

        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            SnmpMonitoring snmpMonitoring = new SnmpMonitoring();
            snmpMonitoring.OidEntries = GetOutstandingData<string, OIDEntryObject>(cid);
            return JObject.FromObject(snmpMonitoring);
        }

        /// <summary>
        /// Unlike the cid-based readers, this builds from entry documents the caller has already
        /// loaded.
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
            SnmpMonitoring snmpMonitoring = new SnmpMonitoring();
            // Keeps only documents whose PropertyType text equals "OIDEntryObject". For example,
            // if there are three entries and two are tagged OIDEntryObject, the result has those
            // two keys, and documents with no PropertyType are skipped.
            IEnumerable<JObject> jArray = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(OIDEntryObject).Name);

            // When nothing matches, OidEntries is left as the SnmpMonitoring constructor set it.
            if (jArray != null && jArray.Any())
            {
                // Serializing the filtered JObjects and deserializing them again turns loose JSON
                // into typed DeviceDocumentModel records in one step.
                List<DeviceDocumentModel<string, OIDEntryObject>> ddmList = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, OIDEntryObject>>>(JsonConvert.SerializeObject(jArray));

                // ToDictionary throws if two documents share a Model.Key or a key is null, so
                // every kept document needs a Model with a unique key.
                snmpMonitoring.OidEntries = ddmList.ToDictionary(x => x.Model.Key,x => x.Model.Value);
            }
                
            return JObject.FromObject(snmpMonitoring);
        }

        /// <summary>
        /// If the payload has no OidEntries, it is returned unchanged and nothing is written.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            SnmpMonitoring updatedSnmpMonitoring = JsonConvert.DeserializeObject<SnmpMonitoring>(updatedComponent.ToString());

            if (updatedSnmpMonitoring == null || updatedSnmpMonitoring.OidEntries == null)
                return updatedComponent;

            // The entries are written before the response is built, so any failure here propagates
            // and no stripped component is returned.
            await ProcessUpdates(updatedSnmpMonitoring.OidEntries, cid, removePasswords, false, false);
 
            // Removes the entries from the returned JSON because they now live in their own
            // documents.
            updatedSnmpMonitoring.OidEntries = null;

            JObject response = JObject.FromObject(updatedSnmpMonitoring);

            return response;
        }

        /// <summary>
        /// Returns null when the payload is missing or is a JSON null. Otherwise it returns the
        /// component without its OID entries.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject snmpMonitoringJObject)
        {
            SnmpMonitoring updatedSnmpMonitoring = null;

            if (snmpMonitoringJObject != null && snmpMonitoringJObject.Type != JTokenType.Null)
            {
                updatedSnmpMonitoring = JsonConvert.DeserializeObject<SnmpMonitoring>(snmpMonitoringJObject.ToString());

                // A component without OidEntries is still returned, stripped, and the base is not
                // called.
                if (updatedSnmpMonitoring.OidEntries != null)
                    await ProcessPartialPayload(updatedSnmpMonitoring.OidEntries, cid, false);

                updatedSnmpMonitoring.OidEntries = null;
            }

            JObject response = updatedSnmpMonitoring != null ? JObject.FromObject(updatedSnmpMonitoring) : null;

            return response;
        }

        /// <summary>
        /// Same flow as UpdateComponentFromDevice, but the entries go to ProcessFullPayload, which
        /// takes only the map and cid.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject snmpMonitoringJObject)
        {
            SnmpMonitoring snmpMonitoring = null;

            if (snmpMonitoringJObject != null && snmpMonitoringJObject.Type != JTokenType.Null)
            {
                snmpMonitoring = JsonConvert.DeserializeObject<SnmpMonitoring>(snmpMonitoringJObject.ToString());

                if (snmpMonitoring.OidEntries != null)
                    await ProcessFullPayload(snmpMonitoring.OidEntries, cid);
                
                snmpMonitoring.OidEntries = null;
            }
                

            JObject response = snmpMonitoring != null ? JObject.FromObject(snmpMonitoring) : null;

            return response;
        }

        /// <summary>
        /// Returns a null or JSON-null input as it is. Otherwise it rebuilds the component without
        /// OidEntries, and no store is touched.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component == null || component.Type == JTokenType.Null) return component;

            SnmpMonitoring snmpMonitoring = null;

            try 
            {
                snmpMonitoring = JsonConvert.DeserializeObject<SnmpMonitoring>(component.ToString());
                snmpMonitoring.OidEntries = null;
            }
            catch (Exception e) 
            {
                // Logs at Error severity and rethrows, so the caller receives the deserialization
                // failure.
                _log.Write("Error while RemoveDictionaryEntries from component SnmpMonitoring " + component.ToString(), "", "", "", "", "", "", "", "", "", "", null, Severity.Error, MessageDirection.NA);
                _log.WriteException(e);
                throw e;
            }
            JObject component1 = snmpMonitoring != null ? JObject.FromObject(snmpMonitoring) : null;
            return component1;
        }

        /// <summary>
        /// Keys are not adjusted for this component; both key methods return their input as is.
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
