/*
 * Reconciles LogitechSync component JSON with the copy stored in the device collection.
 * UpdateComponentFromDevice turns incoming JSON into the typed LogitechSync model. ProcessUpdate
 * then merges it over the stored record that GetOriginalLogitechSync finds by cid, and the result
 * goes back out as a JObject. RemoveDictionaryEntries follows the same round trip through the
 * model but clears Devices instead of merging. The lookup and the other public methods keep no
 * state between calls, and several of those methods only return their input or null.
 */
namespace Crestron.Utilities.DictionaryComponents.Processors
{
    using Crestron.Component.Models;
    using Crestron.Utilities.DictionaryComponents.Helpers;
    using Crestron.Utilities.Models.ObjectComponents.LogitechSync;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Threading.Tasks;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class LogitechSyncProcessor
    {
        /// <summary>
        /// Returns null for every cid; nothing is read.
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

        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            JObject result = null;

            return result;
        }

        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObject, List<JObject> outstandingEntries, string cid)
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
            // A null reference or a JSON null token comes back exactly as given, so the caller
            // gets the same kind of null it passed in.
            if (component == null || component.Type == JTokenType.Null)
                return component;

            LogitechSync updatedLogitechSync = null;
            try
            {
                updatedLogitechSync = JsonConvert.DeserializeObject<LogitechSync>(component.ToString());
                // Devices is set to null after deserializing, and with default serializer settings
                // JObject.FromObject then writes it as a JSON null, so the returned object carries
                // no device entries.
                updatedLogitechSync.Devices = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while RemoveDictionaryEntries from component RemoteWebConnection { component.ToString() }");
                DIResolver.Log.WriteException(ex);
                // Logs the component text and the exception, then rethrows so the caller still
                // sees the failure.
                throw ex;
            }

            JObject response = updatedLogitechSync != null ? JObject.FromObject(updatedLogitechSync) : null;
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
            LogitechSync updatedLogitechSync = null;
            try
            {
                // Null or JSON-null input skips all processing, and the method then returns null.
                if (remoteWebConnection != null && remoteWebConnection.Type != JTokenType.Null)
                {
                    // If this returns null, the stored LogitechSync is used unchanged; otherwise
                    // the incoming values are merged over it, so an unknown cid yields null.
                    updatedLogitechSync = JsonConvert.DeserializeObject<LogitechSync>(remoteWebConnection.ToString());

                    //Gets the original Logitech Sync from Crestron.Device.Models.Device with property Cid= {cid}
                    if (updatedLogitechSync == null)
                        updatedLogitechSync = GetOriginalLogitechSync(cid);
                    else
                        updatedLogitechSync = await ProcessUpdate(cid, updatedLogitechSync);
                }
            } catch (Exception ex)
            {
                // The log entry includes the raw incoming JSON and is tagged with the cid before
                // the exception is rethrown.
                DIResolver.Log.Write("Error while updating component RemoteWebConnection from Device: " + remoteWebConnection.ToString() + " from device" , cid: cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }

            // A null model is returned as a null JObject, not as an empty object.
            JObject response = updatedLogitechSync != null ? JObject.FromObject(updatedLogitechSync) : null;
            return response;
        }

        /// <summary>
        /// Merges the incoming component with the original and removes all devices.
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="updatedLogitechSync"></param>
        /// <returns></returns>
        private async Task<LogitechSync> ProcessFullDelete(string cid, LogitechSync updatedLogitechSync)
        {
            // The merge with the stored original runs first, so the merged properties survive and
            // only the device dictionary is replaced afterwards.
            updatedLogitechSync = await ProcessUpdate(cid, updatedLogitechSync);
            SetLogitechDevicesToEmpty(updatedLogitechSync);
            return updatedLogitechSync;
        }

        private static void SetLogitechDevicesToEmpty(LogitechSync updatedLogitechSync)
        {
            // Writes an empty dictionary rather than null, so the serialized result shows an empty
            // Devices object.
            updatedLogitechSync.Devices = new System.Collections.Generic.Dictionary<string, LogitechDevice>();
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
        private async Task<LogitechSync> ProcessUpdate(string cid, LogitechSync remoteWebConnection)
        {
            // The database lookup runs on the calling thread, and only the merge itself is queued
            // with Task.Run.
            LogitechSync originalRemoteWebConnection = GetOriginalLogitechSync(cid);
            LogitechSync mergedLogitechSync = null;

            await Task.Run(() =>
            {
                // With no stored record, merged stays null, so the incoming update is dropped and
                // the caller receives null.
                if (originalRemoteWebConnection != null)
                    mergedLogitechSync = DocumentMerge.Merge<LogitechSync>
                    (originalRemoteWebConnection, remoteWebConnection, String.Empty, DeviceOperation.OperationEnum.SetPartial, DIResolver.Log, false);
            });

            return mergedLogitechSync;
        }     

        /// <summary>
        /// Gets the Logitech Sync entity from device collection using DictionaryEntries property cid
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        private LogitechSync GetOriginalLogitechSync(string cid)
        {
            // Backslashes are doubled first, then single quotes get a backslash, so the added
            // escapes are not doubled again; a cid of a'b becomes a\'b, giving the query select *
            // from c where c.cid = 'a\'b'. A null cid leaves safeCid null, and the query compares
            // against ''.
            string safeCid = cid?.Replace("\\", "\\\\").Replace("'", "\\'");
            string query = "select * from c where c.cid = " + "'" + safeCid + "'";

            // Fetches one Device entry from the configured device collection that matches the
            // query.
            Crestron.Device.Models.Device iotDevice = DictionaryEntries.GetEntry<Crestron.Device.Models.Device>(ConfigurationSettings.DeviceCollection, query);
            LogitechSync originalRemoteWebConnection = null;
            // Returns null when no device matches or when the matching device has no LogitechSync.
            if (iotDevice != null && iotDevice.LogitechSync != null) originalRemoteWebConnection = iotDevice.LogitechSync;

            return originalRemoteWebConnection;
        }
    }
}
