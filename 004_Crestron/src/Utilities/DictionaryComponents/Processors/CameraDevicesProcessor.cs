/*
 * Builds and updates a camera devices component that holds two keyed collections, Cameras of
 * CameraX and CameraIntelligentVideo, using the dictionary helpers inherited from
 * DeviceDictionaryProcessor. The read paths fill both dictionaries and return the result as a
 * JObject. They take the values either from a supplied list of stored entry documents, picked out
 * by their PropertyType, or from the base-class lookups by cid. The update paths deserialize an
 * incoming component, hand each non-null dictionary to a base-class processing method, then clear
 * the dictionaries so the returned JObject carries only the remaining properties.
 */
using microservice_configManagerLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security;
using Crestron.Utilities.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Crestron.Utilities.DictionaryComponents.Models;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    public class CameraDevicesProcessor : DeviceDictionaryProcessor
    {
        public CameraDevicesProcessor(IConfigManager config, ILog log) : base(config: config, log: log)
        {
        }
        /// <summary>
        /// Builds the component from device entry documents that are already loaded; the filtering
        /// is done in InternalGetComponentEntries.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            return InternalGetComponentEntries(deviceEntries, cid);
        }

        /// <summary>
        /// Uses the same builder as the device variant, fed with outstanding entry documents
        /// instead.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {

            return InternalGetComponentEntries(outstandingEntries, cid);
        }

        /// <summary>
        /// Groups the documents by PropertyType and turns each matching group into a dictionary
        /// keyed by the document's Model.Key; a dictionary whose group is empty is left as the new
        /// CameraDevices instance set it.
        /// </summary>
        private JObject InternalGetComponentEntries(List<JObject> entries, string cid)
        {
            CameraDevices cameraDevices = new CameraDevices();

            // nameof(CameraX) is the literal text "CameraX", so a document qualifies only on an
            // exact match, and documents without a PropertyType token are skipped before ToString
            // is called on them.
            var cameraXEntries = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == nameof(CameraX)).ToArray();
            if (cameraXEntries.Any())
            {
                // Serializing the JObjects and reading them back turns loose documents into typed
                // DeviceDocumentModel instances in one step. For example, a "CameraX" document
                // whose Model has Key "cam1" becomes Cameras["cam1"] holding its Model.Value.
                var cameraArr = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, CameraX>>>(JsonConvert.SerializeObject(cameraXEntries));
                // ToDictionary throws ArgumentException if two camera documents share a Model.Key,
                // which aborts the whole build.
                cameraDevices.Cameras = cameraArr.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }

            // Applies the same exact-text PropertyType filter, this time against
            // "CameraIntelligentVideo".
            var CameraIntelligentVideoEntries = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == nameof(CameraIntelligentVideo)).ToArray();
            if (CameraIntelligentVideoEntries.Any())
            {
                var cameraIntelligentVideoEntriesArr = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, CameraIntelligentVideo>>>(JsonConvert.SerializeObject(CameraIntelligentVideoEntries));
                cameraDevices.CameraIntelligentVideo = cameraIntelligentVideoEntriesArr.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }

            return JObject.FromObject(cameraDevices);
        }

        /// <summary>
        /// Fills each dictionary with its own base-class GetDeviceData call for cid, one call per
        /// value type.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            CameraDevices filledComponent = new CameraDevices();
            filledComponent.Cameras = GetDeviceData<string, CameraX>(cid);
            filledComponent.CameraIntelligentVideo = GetDeviceData<string, CameraIntelligentVideo>(cid);
            return JObject.FromObject(filledComponent);
        }
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            CameraDevices filledComponent = new CameraDevices();
            filledComponent.Cameras = GetOutstandingData<string, CameraX>(cid);
            filledComponent.CameraIntelligentVideo = GetOutstandingData<string, CameraIntelligentVideo>(cid);
            return JObject.FromObject(filledComponent);
        }

        /// <summary>
        /// Each dictionary present in the portal payload is awaited through ProcessUpdates in turn,
        /// cameras first, with the third argument fixed to true.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent)
        {
            var updatedCameraDevices = JsonConvert.DeserializeObject<CameraDevices>(updatedComponent.ToString());
            if (updatedCameraDevices?.Cameras != null)
            {
                await ProcessUpdates(updatedCameraDevices.Cameras, cid, true);
                // Clearing the dictionary after processing keeps its entries out of the returned
                // JObject, so the response holds only the non-dictionary properties.
                updatedCameraDevices.Cameras = null;
            }
            if (updatedCameraDevices?.CameraIntelligentVideo != null)
            {
                await ProcessUpdates(updatedCameraDevices.CameraIntelligentVideo, cid, true);
                updatedCameraDevices.CameraIntelligentVideo = null;
            }

            JObject response = JObject.FromObject(updatedCameraDevices);
            return response;
        }
        /// <summary>
        /// A null input or a JSON null token gives a null response and processes nothing; otherwise
        /// each present dictionary goes to ProcessPartialPayload, and both are cleared in the
        /// result.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject cameraDevicesJObject)
        {
            CameraDevices updatedCameraDevices = null;
            if (cameraDevicesJObject != null && cameraDevicesJObject.Type != JTokenType.Null)
            {
                updatedCameraDevices = JsonConvert.DeserializeObject<CameraDevices>(cameraDevicesJObject.ToString());
                if (updatedCameraDevices.Cameras != null)
                {
                    await ProcessPartialPayload(updatedCameraDevices.Cameras, cid);
                }
                if (updatedCameraDevices.CameraIntelligentVideo != null)
                {
                    await ProcessPartialPayload(updatedCameraDevices.CameraIntelligentVideo, cid);
                }
                updatedCameraDevices.Cameras = null;
                updatedCameraDevices.CameraIntelligentVideo = null;
            }

            JObject response = updatedCameraDevices != null ? JObject.FromObject(updatedCameraDevices) : null;
            return response;
        }

        /// <summary>
        /// Follows the same flow as UpdateComponentFromDevice, but sends each present dictionary to
        /// ProcessFullPayload.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject cameraDevicesJObject)
        {
            CameraDevices cameraDevices = null;
            if (cameraDevicesJObject != null && cameraDevicesJObject.Type != JTokenType.Null)
            {
                cameraDevices = JsonConvert.DeserializeObject<CameraDevices>(cameraDevicesJObject.ToString());
                if (cameraDevices.Cameras != null)
                {
                    await ProcessFullPayload(cameraDevices.Cameras, cid);
                }
                if (cameraDevices.CameraIntelligentVideo != null)
                {
                    await ProcessFullPayload(cameraDevices.CameraIntelligentVideo, cid);
                }
                cameraDevices.Cameras = null;
                cameraDevices.CameraIntelligentVideo = null;
            }

            JObject response = cameraDevices != null ? JObject.FromObject(cameraDevices) : null;
            return response;
        }

        /// <summary>
        /// Returns a copy of the component with both dictionary properties set to null; a null
        /// input or a JSON null token is returned as is.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component == null || component.Type == JTokenType.Null)
            {
                return component;
            }

            CameraDevices filledComponent = null;
            try
            {
                filledComponent = JsonConvert.DeserializeObject<CameraDevices>(component.ToString());
                filledComponent.Cameras = null;
                filledComponent.CameraIntelligentVideo = null;
            }
            catch (Exception ex)
            {
                log.Write(string.Format("Error while RemoveDictionaryEntries from component CameraDevices {0}", component), "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Error, Crestron.Utilities.MessageDirection.NA);
                log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Exception, Crestron.Utilities.MessageDirection.NA);
                // The failure is logged along with the component text, then rethrown with its
                // original stack trace.
                throw;
            }

            var entriesRemoved = JObject.FromObject(filledComponent);

            return entriesRemoved;
        }

        /// <summary>
        /// This pass-through returns the same JObject instance unchanged, as does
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
