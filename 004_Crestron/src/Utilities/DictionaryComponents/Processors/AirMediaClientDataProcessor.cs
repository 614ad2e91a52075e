/*
 * Converts the AirMedia component's connected-client dictionary between component JSON and per-key
 * stored entries. Read paths build a new AirMedia object and fill ClientData.ConnectedClients in
 * one of two ways: from a supplied list of consolidated entries filtered by PropertyType, or from
 * the base class lookups GetDeviceData and GetOutstandingData by cid. Write paths deserialize an
 * incoming component and pass ConnectedClients to a base class method: ProcessUpdates,
 * ProcessPartialPayload or ProcessFullPayload. They then null the dictionary, so the JObject they
 * return carries the rest of the component without the client entries. The two key-setting methods
 * return their input untouched.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    /// <summary>
    /// Every public method builds its own AirMedia and ClientData objects per call. The only
    /// instance state it uses is the config and log given at construction, which are also handed to
    /// the base class.
    /// </summary>
    public class AirMediaClientDataProcessor : DeviceDictionaryProcessor
    {
        private microservice_configManagerLib.IConfigManager _config;
        private ILog _log;

        string deviceEntriesCollection = "DeviceEntries";

        string outstandingEntriesCollection = "OutstandingEntries";

        /// <summary>
        /// Keeps its own references besides passing them to the base constructor; _log is used by
        /// RemoveDictionaryEntries when deserialization fails.
        /// </summary>
        public AirMediaClientDataProcessor(microservice_configManagerLib.IConfigManager config, ILog log)
            : base(config, log)
        {
            _config = config;
            _log = log;
        }

        #region ### Components Get method ###

        [Obsolete("This GET method is obsolete due to efficiency improvements in alternate methods.  This will be removed soon.")]
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            // The dictionary returned by the base class's GetDeviceData for cid is assigned
            // straight to ConnectedClients, with no filtering here.
            var clientData = new AirMedia();
            clientData.ClientData = new ClientData();
            clientData.ClientData.ConnectedClients = GetDeviceData<string, ConnectedClientEntry>(cid);
            return JObject.FromObject(clientData);
        }

        #region ### Components Get method (new) ###
        /// <summary>
        /// GetCompontentEntries
        /// This get method has been modified to take in consolidated entries within Device Document for 
        /// individual devices and filter to derive the required components in an efficient manner
        /// </summary>
        /// <param name="deviceObject"></param>
        /// <param name="deviceEntries"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            // deviceObject is not read; the result depends only on the entry list, so device and
            // outstanding documents share one filtering path.
            return internalGetComponentEntries(deviceEntries, cid);
        }
        #endregion

        #region ### Components Outstanding Get method (new) ###
        /// <summary>
        /// GetCompontentEntriesFromOutstandingDBNew
        /// This get method has been modified to take in consolidated entries within Outstanding Document for 
        /// individual devices and filter to derive the required components in an efficient manner
        /// </summary>
        /// <param name="outstandingObj"></param>
        /// <param name="outstandingEntries"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            // Same as the device variant: outstandingObj is not read and only the entry list is
            // filtered.
            return internalGetComponentEntries(outstandingEntries, cid);
        }
        #endregion

        #region ### Components consolidated entries Get method (new) ###
        /// <summary>
        /// internalGetCompontentEntries
        /// This Get method has been modified to filter the entries for AirMedia Client
        /// exposed via this processor using the filters provided from device and outstanding document entries and return the same
        /// </summary>
        /// <param name="entries"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        private JObject internalGetComponentEntries(List<JObject> entries, string cid)
        {
            var clientData = new AirMedia();
            clientData.ClientData = new ClientData();
            // An entry is kept only if it has a PropertyType token whose string equals the class
            // name "ConnectedClientEntry". Entries without the token are skipped instead of
            // throwing. For example, of three entries typed ConnectedClientEntry,
            // ConnectedClientEntry and another class name, two pass.
            IEnumerable<JObject> connClientEntries = entries.Where(p => p.SelectToken("PropertyType") != null
                && p.SelectToken("PropertyType").ToString() == typeof(ConnectedClientEntry).Name);
            // With no matching entries, ConnectedClients keeps whatever value the ClientData
            // constructor gave it.
            if (connClientEntries != null && connClientEntries.Any())
            {
                // Serializing the matching JObjects yields one JSON array string, which
                // deserializes in a single call into typed DeviceDocumentModel items.
                var connectedClient = JsonConvert.DeserializeObject<List<Models.DeviceDocumentModel<string, ConnectedClientEntry>>>(JsonConvert.SerializeObject(connClientEntries));
                // Each item's Model.Key becomes the dictionary key and Model.Value the value. For
                // example, entries keyed "a" and "b" give a two-item dictionary, while two entries
                // sharing a key make ToDictionary throw an ArgumentException.
                clientData.ClientData.ConnectedClients = connectedClient.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }
            return JObject.FromObject(clientData);
        }
        #endregion

        #region ### Components Outstanding Get method ###

        [Obsolete("This GET method is obsolete due to efficiency improvements in alternate methods.  This will be removed soon.")]
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            var clientData = new AirMedia();
            clientData.ClientData = new ClientData();
            // Same shape as the device read, but the dictionary comes from GetOutstandingData.
            clientData.ClientData.ConnectedClients = GetOutstandingData<string, ConnectedClientEntry>(cid);
            return JObject.FromObject(clientData);
        }
        #endregion

        #region ### Component Update method ###
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            // updatedComponent is dereferenced directly, so callers must pass a non-null object.
            var updatedClientData = JsonConvert.DeserializeObject<AirMedia>(updatedComponent.ToString());

            // If the body has no ClientData or no ConnectedClients, nothing is processed and the
            // caller gets back the original JObject instance, not a copy.
            if (updatedClientData?.ClientData?.ConnectedClients == null) return updatedComponent;

            // removePasswords is forwarded unchanged to ProcessUpdates as a named argument.
            await ProcessUpdates(updatedClientData.ClientData.ConnectedClients, cid, removePasswords: removePasswords);

            // Cleared only after the awaited call finishes, so the response omits the entries that
            // were handed on while keeping every other field.
            updatedClientData.ClientData.ConnectedClients = null;

            JObject response = JObject.FromObject(updatedClientData);

            return response;
        }
        #endregion

        #region ### Device entry update methods ###
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject clientDataJObject)
        {
            AirMedia updatedClientData = null;

            // A null argument or a JSON null token skips all work and yields a null response.
            if (clientDataJObject != null && clientDataJObject.Type != JTokenType.Null)
            {
                updatedClientData = JsonConvert.DeserializeObject<AirMedia>(clientDataJObject.ToString());
                // The null-conditional chain lets a body lacking ClientData through: it is still
                // returned, reserialized, with nothing processed.
                if (updatedClientData?.ClientData?.ConnectedClients != null)
                {
                    // Explicit type arguments bind the call to string keys and
                    // ConnectedClientEntry values.
                    await ProcessPartialPayload<string, ConnectedClientEntry>(updatedClientData.ClientData.ConnectedClients, cid);

                    updatedClientData.ClientData.ConnectedClients = null;
                }
            }
            JObject response = updatedClientData != null ? JObject.FromObject(updatedClientData) : null;
            return response;
        }
        #endregion

        #region ### Device entry update methods for Full File Publish ###
        /// <summary>
        /// Follows UpdateComponentFromDevice step for step, except that the dictionary is passed to
        /// ProcessFullPayload.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject airmediaClientDataJObject)
        {
            AirMedia airmediaClientData = null;

            if (airmediaClientDataJObject != null && airmediaClientDataJObject.Type != JTokenType.Null)
            {
                airmediaClientData = JsonConvert.DeserializeObject<AirMedia>(airmediaClientDataJObject.ToString());
                if (airmediaClientData?.ClientData?.ConnectedClients != null)
                {
                    await ProcessFullPayload<string, ConnectedClientEntry>(airmediaClientData.ClientData.ConnectedClients, cid);

                    airmediaClientData.ClientData.ConnectedClients = null;
                }
            }

            JObject response = airmediaClientData != null ? JObject.FromObject(airmediaClientData) : null;

            return response;
        }
        #endregion
        #endregion

        #region ### Data Remove ###
        /// <summary>
        /// Removes objects (keyed dictionaries) from entries
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            // Null input or a JSON null token is returned as received.
            if (component == null || component.Type == JTokenType.Null)
                return component;

            AirMedia updatedAirmedia = null;

            try
            {
                // The component is deserialized into a fresh object, so the input JObject itself
                // is never modified.
                updatedAirmedia = JsonConvert.DeserializeObject<AirMedia>(component.ToString());

                if (updatedAirmedia?.ClientData?.ConnectedClients != null)
                    updatedAirmedia.ClientData.ConnectedClients = null;
            }
            catch (Exception ex)
            {
                // A deserialization failure is logged together with the full component text and
                // then rethrown to the caller.
                _log.Write("Error while RemoveDictionaryEntries from component Airmedia ClientData " + component.ToString());
                _log.WriteException(ex);
                throw ex;
            }

            // The JObject is built outside the try, so a failure here is not logged by this
            // method.
            var response = updatedAirmedia != null ? JObject.FromObject(updatedAirmedia) : null;

            return response;
        }

        /// <summary>
        /// Sets entries keys through current db entries based on arg
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            // Returns the same instance it receives; no keys are rewritten for AirMedia client
            // entries.
            return component;
        }

        /// <summary>
        /// SetEntriesKeysFromDeviceDB
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject component)
        {
            // cid is not used; the component comes back unchanged.
            return component;
        }

        #endregion
    }

}
