/*
 * Builds and updates a video conference component whose single keyed collection, ConnectedCalls,
 * maps string keys to CallDetails, using the dictionary helpers inherited from
 * DeviceDictionaryProcessor. The read paths fill ConnectedCalls and return a JObject, taking the
 * values either from loaded entry documents filtered by PropertyType or from the base-class
 * lookups by cid. The update paths deserialize the incoming component and pass ConnectedCalls,
 * when present, to a base-class processing method. They then return the component with
 * ConnectedCalls cleared. RemoveDictionaryEntries strips ConnectedCalls, and the key-setting hooks
 * return their input unchanged.
 */
using Crestron.Component.Models;
using Crestron.Utilities.DictionaryComponents.Models;
using Crestron.Utilities.Models.ObjectComponents.VideoConference;
using microservice_configManagerLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    public class VideoConferenceProcessor : DeviceDictionaryProcessor
    {
        /// <summary>
        /// These keep copies of the constructor arguments, and the error path of
        /// RemoveDictionaryEntries logs through _log.
        /// </summary>
        private IConfigManager _config;
        private ILog _log;

        public VideoConferenceProcessor(IConfigManager config, ILog log) : base(config: config, log: log)
        {
            _config = config;
            _log = log;
        }

        private string deviceEntriesCollection = "DeviceEntries";
        private string outstandingEntriesCollection = "OutstandingEntries";

        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            VideoConference filledComponent = new VideoConference();
            filledComponent.ConnectedCalls = GetDeviceData<string, CallDetails>(cid);
            return JObject.FromObject(filledComponent);
        }
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            VideoConference filledComponent = new VideoConference();
            filledComponent.ConnectedCalls = GetOutstandingData<string, CallDetails>(cid);
            return JObject.FromObject(filledComponent);
        }

        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObj, List<JObject> deviceEntries, string cid)
        {

            return InternalGetComponentEntries(deviceEntries, cid);
        }

        /// <summary>
        /// Keeps only the documents whose PropertyType text is exactly "CallDetails" and turns them
        /// into ConnectedCalls keyed by each document's Model.Key. With no match, ConnectedCalls is
        /// left as the new VideoConference set it.
        /// </summary>
        private JObject InternalGetComponentEntries(List<JObject> entries, string cid)
        {
            VideoConference filledComponent = new VideoConference();

            // Where is lazy, so this filter runs once for Any and runs again when the sequence is
            // serialized.
            var callDetails = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == nameof(CallDetails));
            if (callDetails != null && callDetails.Any())
            {
                // A JSON round trip converts the matching JObjects into typed DeviceDocumentModel
                // instances. For example, call documents with keys "a" and "b" give ConnectedCalls
                // those two keys, while a repeated key makes ToDictionary throw ArgumentException.
                var callArr = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, CallDetails>>>(JsonConvert.SerializeObject(callDetails));
                filledComponent.ConnectedCalls = callArr.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }

            return JObject.FromObject(filledComponent);
        }

        public JObject GetComponentEntriesFromOutstandingDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            return InternalGetComponentEntries(deviceEntries, cid);
        }

        /// <summary>
        /// removePasswords defaults to false and is passed on to ProcessUpdates as given.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords = false)
        {
            var updatedVideoConf = JsonConvert.DeserializeObject<VideoConference>(updatedComponent.ToString());

            // When the payload has no ConnectedCalls, the caller's own JObject instance is
            // returned unchanged rather than a re-serialized copy.
            if (updatedVideoConf is null || updatedVideoConf.ConnectedCalls is null)
                return updatedComponent;

            await ProcessUpdates(updatedVideoConf.ConnectedCalls, cid, removePasswords);

            // Clearing ConnectedCalls after ProcessUpdates keeps the call entries out of the
            // response.
            updatedVideoConf.ConnectedCalls = null;

            JObject response = JObject.FromObject(updatedVideoConf);

            return response;
        }
        /// <summary>
        /// A null input or a JSON null token gives a null response; otherwise ConnectedCalls, when
        /// present, goes to ProcessPartialPayload and is cleared from the returned object.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject VideoConf)
        {
            VideoConference updatedVideoConf = null;
            if (VideoConf != null && VideoConf.Type != JTokenType.Null)
            {
                updatedVideoConf = JsonConvert.DeserializeObject<VideoConference>(VideoConf.ToString());
                if (updatedVideoConf.ConnectedCalls != null)
                    await ProcessPartialPayload(updatedVideoConf.ConnectedCalls, cid);

                updatedVideoConf.ConnectedCalls = null;
            }

            JObject response = updatedVideoConf != null ? JObject.FromObject(updatedVideoConf) : null;
            return response;
        }

        /// <summary>
        /// Follows the same flow as UpdateComponentFromDevice, but the calls are handed to
        /// ProcessFullPayload.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject VideoConfObj)
        {
            VideoConference updatedVideoConf = null;
            if (VideoConfObj != null && VideoConfObj.Type != JTokenType.Null)
            {
                updatedVideoConf = JsonConvert.DeserializeObject<VideoConference>(VideoConfObj.ToString());
                if (updatedVideoConf.ConnectedCalls != null)
                    await ProcessFullPayload(updatedVideoConf.ConnectedCalls, cid);

                updatedVideoConf.ConnectedCalls = null;
            }

            JObject response = updatedVideoConf != null ? JObject.FromObject(updatedVideoConf) : null;
            return response;
        }

        /// <summary>
        /// Returns a copy with ConnectedCalls set to null, and a null input or a JSON null token
        /// comes back as is. If deserialization fails, the error is logged with the component text
        /// and then rethrown.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component == null || component.Type == JTokenType.Null)
                return component;

            VideoConference filledComponent = null;
            try
            {
                filledComponent = JsonConvert.DeserializeObject<VideoConference>(component.ToString());
                filledComponent.ConnectedCalls = null;
            }
            catch (System.Exception ex)
            {
                _log.Write("Error while RemoveDictionaryEntries from component videoconference " + component.ToString(), "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Error, Crestron.Utilities.MessageDirection.NA);
                _log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Exception, Crestron.Utilities.MessageDirection.NA);
                throw ex;
            }

            var entriesRemoved = filledComponent != null ? JObject.FromObject(filledComponent) : null;

            return entriesRemoved;
        }

        /// <summary>
        /// This pass-through returns the given JObject untouched, as does
        /// SetEntriesKeysFromDeviceDB below.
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
