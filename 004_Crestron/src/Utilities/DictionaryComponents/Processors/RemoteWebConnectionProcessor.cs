/*
 * Reconciles RemoteWebConnection component JSON with the copy stored in the device collection
 * under the same cid. UpdateComponentFromDevice deserializes the incoming JSON and picks a path
 * based on RemoteDeviceCurrentKeyList. An empty list triggers ProcessFullDelete: it merges with
 * the stored original and then clears every remote device. Otherwise ProcessUpdate merges the
 * incoming values over the original found by GetOriginalRemoteWebConnection.
 * RemoveDictionaryEntries strips the key list and devices, and several other public methods only
 * return their input or null.
 */
namespace Crestron.Utilities.DictionaryComponents.Processors
{
    using Crestron.Component.Models;
    using Crestron.Utilities.DictionaryComponents.Helpers;
    using Crestron.Utilities.Models.ObjectComponents.RemoteWebConnection;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Threading.Tasks;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class RemoteWebConnectionProcessor
    {
        /// <summary>
        /// Returns null for every cid; nothing is looked up.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            JObject result = null;

            return result;
        }

        /// <summary>
        /// Returns null whatever it is given; none of the arguments are read.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            JObject result = null;

            return result;
        }

        /// <summary>
        /// Returns the same JObject it receives, unchanged.
        /// </summary>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            return component;
        }

        /// <summary>
        /// Returns null for every cid.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            JObject result = null;

            return result;
        }

        /// <summary>
        /// Returns null; none of the arguments are read.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            JObject result = null;

            return result;
        }

        /// <summary>
        /// Updates the component from portal.
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="updatedComponent"></param>
        /// <returns></returns>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            // Hands back the same updatedComponent through Task.Run; cid and removePasswords are
            // not read.
            return await Task.Run(() => updatedComponent);
        }

        public JObject RemoveDictionaryEntries(JObject component)
        {
            // A null reference or a JSON null token is returned exactly as given.
            if (component == null || component.Type == JTokenType.Null)  
                return component;
            
            RemoteWebConnection updatedRemoteWebConnection = null;
            try
            {

                updatedRemoteWebConnection = JsonConvert.DeserializeObject<RemoteWebConnection>(component.ToString());
                // Both the key list and the device dictionary are set to null, so with default
                // serializer settings they appear as JSON nulls in the returned object.
                updatedRemoteWebConnection.RemoteDeviceCurrentKeyList = null;
                updatedRemoteWebConnection.RemoteDevices = null;
            }
            catch(Exception ex)
            {
                DIResolver.Log.Write($"Error while RemoveDictionaryEntries from component RemoteWebConnection { component.ToString() }");
                DIResolver.Log.WriteException(ex);
                // Logs the component text and the exception, then rethrows to the caller.
                throw ex;
            }

            JObject response = updatedRemoteWebConnection != null ? JObject.FromObject(updatedRemoteWebConnection) : null;
            return response;
        }

        /// <summary>
        /// Updates the component from devices, merged with the stored original.
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="remoteWebConnection"></param>
        /// <returns></returns>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject remoteWebConnection)
        {
            RemoteWebConnection updatedRemoteWebConnection = null;
            try
            {
                // Null or JSON-null input skips processing, and the method then returns null.
                if (remoteWebConnection != null && remoteWebConnection.Type != JTokenType.Null)
                {
                    // Ignoring null values leaves model properties at their defaults instead of
                    // setting them from JSON nulls, and properties not present in the model are
                    // skipped rather than raising an error.
                    var settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };

                    // The branches below cover every non-null result. An empty
                    // RemoteDeviceCurrentKeyList, as in {"RemoteDeviceCurrentKeyList": []}, means
                    // delete all devices. A missing list or a list with at least one key means a
                    // partial merge with the stored original. A null result falls back to the
                    // stored original as it is.
                    updatedRemoteWebConnection = JsonConvert.DeserializeObject<RemoteWebConnection>(remoteWebConnection.ToString(), settings);

                    //Gets Orginal Remote Web Connection from Crestron.Device.Models.Device with property Cid= {cid}
                    if (updatedRemoteWebConnection == null)
                        updatedRemoteWebConnection = GetOriginalRemoteWebConnection(cid);
                    else if (updatedRemoteWebConnection.RemoteDeviceCurrentKeyList != null && updatedRemoteWebConnection.RemoteDeviceCurrentKeyList.Count() == 0)
                        updatedRemoteWebConnection = await ProcessFullDelete(cid, updatedRemoteWebConnection);
                    else if (updatedRemoteWebConnection.RemoteDeviceCurrentKeyList == null || (updatedRemoteWebConnection.RemoteDeviceCurrentKeyList != null && updatedRemoteWebConnection.RemoteDeviceCurrentKeyList.Any()))
                        updatedRemoteWebConnection = await ProcessUpdate(cid, updatedRemoteWebConnection);
                }
            } catch (Exception ex)
            {
                // The log entry includes the raw incoming JSON and is tagged with the cid before
                // the exception is rethrown.
                DIResolver.Log.Write("Error while updating component RemoteWebConnection from Device: " + remoteWebConnection.ToString() + " from device" , cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }

            // A null model is returned as a null JObject.
            JObject response = updatedRemoteWebConnection != null ? JObject.FromObject(updatedRemoteWebConnection) : null;
            return response;
        }

        /// <summary>
        /// Updates the component from devices, when the incoming remoteWebConnection contains RemoteDeviceCurrentKey empty list
        /// We should remove all devices and merge with orginial component
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="updatedRemoteWebConnection"></param>
        /// <returns></returns>
        private async Task<RemoteWebConnection> ProcessFullDelete(string cid, RemoteWebConnection updatedRemoteWebConnection)
        {
            // Merging comes first so that every other property takes the combined values; the
            // emptying afterwards overrides whatever devices the merge produced.
            updatedRemoteWebConnection = await ProcessUpdate(cid, updatedRemoteWebConnection);
            SetRemoteDevicesToEmpty(updatedRemoteWebConnection);
            return updatedRemoteWebConnection;
        }

        private static void SetRemoteDevicesToEmpty(RemoteWebConnection updatedRemoteWebConnection)
        {
            // ProcessUpdate returns null when no stored record exists, and this guard then leaves
            // the result null instead of throwing.
            if (updatedRemoteWebConnection != null)
            {
                // Empty collections rather than nulls, so the serialized result shows an empty key
                // list and an empty device dictionary.
                updatedRemoteWebConnection.RemoteDeviceCurrentKeyList = new List<string>();
                updatedRemoteWebConnection.RemoteDevices = new GenericDictionary<string, RemoteDevices>();
            }                
        }

        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject remoteWebConnection)
        {
            // Returns the input JObject unchanged through Task.Run.
            return await Task.Run(() => remoteWebConnection);
        }

        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject remoteWebConnection)
        {
            // Returns remoteWebConnection unchanged; cid is not read.
            return remoteWebConnection;
        }        

        /// <summary>
        /// Process the Update and always merge with orginal.
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="remoteWebConnection"></param>
        /// <returns></returns>
        private async Task<RemoteWebConnection> ProcessUpdate(string cid, RemoteWebConnection remoteWebConnection)
        {
            // The lookup runs on the calling thread, and only the merge is queued with Task.Run.
            RemoteWebConnection originalRemoteWebConnection = GetOriginalRemoteWebConnection(cid);
            RemoteWebConnection mergedRemoteWebConnection = null;

            await Task.Run(() =>
            {
                // With no stored original, the merged result stays null, so the incoming values
                // are discarded and null is returned.
                if (originalRemoteWebConnection != null)
                    mergedRemoteWebConnection = DocumentMerge.Merge<RemoteWebConnection>
                    (originalRemoteWebConnection, remoteWebConnection, String.Empty, DeviceOperation.OperationEnum.SetPartial, DIResolver.Log, false);
            });

            return mergedRemoteWebConnection;
        }     

        /// <summary>
        /// Gets remote Web Connection entities from device collection using DictionaryEntries property cid
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        private RemoteWebConnection GetOriginalRemoteWebConnection(string cid)
        {
            // Backslashes are doubled before quotes are escaped, so an input of x\'y becomes
            // x\\\'y and the quote stays escaped inside the query literal. A null cid gives the
            // literal ''.
            string safeCid = cid?.Replace("\\", "\\\\").Replace("'", "\\'");
            string query = "select * from c where c.cid = " + "'" + safeCid + "'";

            // Fetches one Device entry from the configured device collection that matches the cid
            // query.
            Crestron.Device.Models.Device iotDevice = DictionaryEntries.GetEntry<Crestron.Device.Models.Device>(ConfigurationSettings.DeviceCollection, query);
            RemoteWebConnection originalRemoteWebConnection = null;
            // Returns null when no device matches or when the matching device carries no
            // RemoteWebConnection.
            if (iotDevice != null && iotDevice.RemoteWebConnection != null) originalRemoteWebConnection = iotDevice.RemoteWebConnection;

            return originalRemoteWebConnection;
        }
    }
}
