/*
 * Handles the ConnectedCalls dictionary inside a PolyComVideoConference component. Reads rebuild
 * the dictionary in one of two ways: through the inherited GetDeviceData or GetOutstandingData, or
 * from entry JObjects already fetched and filtered by PropertyType. Writes from the portal or the
 * device pass the calls to the inherited ProcessUpdates, ProcessPartialPayload or
 * ProcessFullPayload. They then return the component with ConnectedCalls set to null, so the
 * response no longer carries the calls.
 */
using Crestron.Component.Models;
using Crestron.Utilities.DictionaryComponents.Models;
using Crestron.Utilities.Models.ObjectComponents.PolyComVideoConference;
using microservice_configManagerLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    public class PolyComVideoConferenceProcessor : DeviceDictionaryProcessor
    {
        private IConfigManager _config;
        private ILog _log;
        string deviceEntriesCollection = "DeviceEntries";
        string outstandingEntriesCollection = "OutstandingEntries";

        public PolyComVideoConferenceProcessor(IConfigManager config, ILog log) : base(config, log)
        {
            _config = config;
            _log = log;
        }

        //Called when a GET request for the /devices/{deviceId} is received and gets the components/properties from DevicesDB.
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            var polyComVideoConf = new PolyComVideoConference();
            // The calls come from the inherited GetDeviceData, keyed by string.
            polyComVideoConf.ConnectedCalls = GetDeviceData<string, PolyComCallDetails>(cid);
            return JObject.FromObject(polyComVideoConf);
        }

        //Called when a GET request for the /devices/{deviceId} is received and gets the components/properties from OutstandingDB.
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            var polyComVideoConf = new PolyComVideoConference();
            // Same as the DeviceDB read, except the calls come from the inherited
            // GetOutstandingData.
            polyComVideoConf.ConnectedCalls = GetOutstandingData<string, PolyComCallDetails>(cid);
            return JObject.FromObject(polyComVideoConf);
        }

        //Called when a GET request for the /devices/{deviceId} is received and gets the components/properties from DevicesDB.
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            var polyComVideoConf = InternalGetComponentEntries(deviceEntries, cid);
            return polyComVideoConf;
        }

        private JObject InternalGetComponentEntries(List<JObject> entries, string cid)
        {
            var polyComVideoConf = new PolyComVideoConference();

            // Keeps only entries whose PropertyType equals the PolyComCallDetails type name;
            // entries without that token are skipped.
            var connectedCallEntries = entries
                .Where(p => p.SelectToken("PropertyType") != null && 
                    p.SelectToken("PropertyType").ToString() == typeof(PolyComCallDetails).Name);

            if (connectedCallEntries != null && connectedCallEntries.Any())
            {
                // Serializing the JObjects and reading them back gives typed models whose
                // Model.Key and Model.Value build the dictionary.
                var connectedCallsDeviceDocument =
                    JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, PolyComCallDetails>>>(JsonConvert.SerializeObject(connectedCallEntries));

                // Duplicate call keys make ToDictionary throw. With no matching entries,
                // ConnectedCalls keeps whatever the PolyComVideoConference constructor gave it.
                polyComVideoConf.ConnectedCalls = connectedCallsDeviceDocument.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }

            return JObject.FromObject(polyComVideoConf);
        }

        //Called when a GET request for the /devices/{deviceId} is received and gets the components/properties from OutstandingDB.
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outStandingObject, List<JObject> outStandingEntries, string cid)
        {
            var polyComVideoConf = InternalGetComponentEntries(outStandingEntries, cid);
            return polyComVideoConf;
        }

        //Called when a POST/PATCH requests for the /devices/{deviceId} call is received.
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords = false)
        {
            var updatedPolyComVideoConf = JsonConvert.DeserializeObject<PolyComVideoConference>(updatedComponent.ToString());

            // With nothing to store, the input is returned as given.
            if (updatedPolyComVideoConf == null || updatedPolyComVideoConf.ConnectedCalls == null) return updatedComponent;

            // The calls are handed to ProcessUpdates, together with removePasswords, before they
            // are cleared. The response is then rebuilt from the typed object with ConnectedCalls
            // set to null.
            await ProcessUpdates(updatedPolyComVideoConf.ConnectedCalls, cid, removePasswords);
            updatedPolyComVideoConf.ConnectedCalls = null;

            JObject response = JObject.FromObject(updatedPolyComVideoConf);
            return response;

        }
        //Called when a POST requests for the /devices/{deviceId} call is received.
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject polyComVideoConf)
        {
            PolyComVideoConference updatedPolyComVideoConf = null;

            // A missing or JSON-null component gives a null response; otherwise any calls go
            // through ProcessPartialPayload.
            if (polyComVideoConf != null && polyComVideoConf.Type != JTokenType.Null)
            {
                updatedPolyComVideoConf = JsonConvert.DeserializeObject<PolyComVideoConference>(polyComVideoConf.ToString());
                if (updatedPolyComVideoConf.ConnectedCalls != null) await ProcessPartialPayload(updatedPolyComVideoConf.ConnectedCalls, cid);
                updatedPolyComVideoConf.ConnectedCalls = null;
            }

            JObject response = updatedPolyComVideoConf != null ? JObject.FromObject(updatedPolyComVideoConf) : null;

            return response;
        }
        //Called after the syndication server is restarted and the full payload is sent from the device
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject polyComVideoConfObj)
        {
            PolyComVideoConference polyComVideoConf = null;
            if (polyComVideoConfObj != null && polyComVideoConfObj.Type != JTokenType.Null)
            {
                polyComVideoConf = JsonConvert.DeserializeObject<PolyComVideoConference>(polyComVideoConfObj.ToString());
                // Same flow as UpdateComponentFromDevice, except that the calls go to
                // ProcessFullPayload.
                if (polyComVideoConf.ConnectedCalls != null) await ProcessFullPayload(polyComVideoConf.ConnectedCalls, cid);
                polyComVideoConf.ConnectedCalls = null;
            }

            JObject response = polyComVideoConf != null ? JObject.FromObject(polyComVideoConf) : null;

            return response;
        }
        //Called when a GET requests for the /devices/{deviceId} call is received.
        public JObject RemoveDictionaryEntries(JObject component)
        {
            // Null or JSON-null input comes back unchanged.
            if (component == null || component.Type == JTokenType.Null) return component;

            PolyComVideoConference polyComVideoConf = null;

            // A failed deserialization is logged with the component text, and the exception is
            // then thrown again to the caller.
            try
            {
                polyComVideoConf = JsonConvert.DeserializeObject<PolyComVideoConference>(component.ToString());
                polyComVideoConf.ConnectedCalls = null;
            }
            catch (Exception ex)
            {
                _log.Write("Error while RemoveDictionaryEntries from component polyComVideoConf " + component.ToString());
                _log.WriteException(ex);
                throw ex;
            }

            // The result is the component without its ConnectedCalls.
            JObject response = polyComVideoConf != null ? JObject.FromObject(polyComVideoConf) : null;

            return response;


        }

        public JObject SetEntriesCurrentKeys(JObject component)
        {

            // Returns the component as given, with no key handling for this component type.
            return component;
        }

        public JObject SetEntriesKeysFromDeviceDB(String cid,   JObject component)
        {


            // Returns the component unchanged; cid is not used.
            return component;
        }


    }
}
