using Crestron.Component.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.Models.ObjectComponents.ImageMgmnt;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    /// <summary>
    /// Splits the CustomEdidList dictionary of an EdidMgmnt component into separate keyed entries
    /// and rebuilds it from them. The other EDID settings pass through in the returned JObject.
    /// </summary>
    public class EdidMgmntProcessor : DeviceDictionaryProcessor
    {
        private microservice_configManagerLib.IConfigManager _config;
        private ILog _log;

        string deviceEntriesCollection = "DeviceEntries";

        string outstandingEntriesCollection = "OutstandingEntries";

        public EdidMgmntProcessor(microservice_configManagerLib.IConfigManager config, ILog log)
            : base(config, log)
        {
            _config = config;
            _log = log;
        }

        #region ### Components Get method ###

        #region ### Device entry Get method (new) ###
        /// <summary>
        /// GetCompontentEntriesFromDeviceDBNew
        /// This get method has been modified to take in consolidated entries within Device Document for 
        /// individual devices and filter to derive the required components in an efficient manner
        /// </summary>
        /// <param name="deviceObject"></param>
        /// <param name="deviceEntries"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            return internalGetComponentEntries(deviceEntries, cid);
        }
        #endregion

        #region ### Outstanding dentry Get method (new) ###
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
            return internalGetComponentEntries(outstandingEntries, cid);
        }
        #endregion

        #region ### Device and Outstanding entry Get method ###
        /// <summary>
        /// internalGetCompontentEntries
        /// This Get method has been modified to filter the entries for EDID Management 
        /// exposed via this processor using the filters provided from device and outstanding document entries and return the same
        /// </summary>
        /// <param name="entries"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        private JObject internalGetComponentEntries(List<JObject> entries, string cid)
        {
            var edidMgmnt = new EdidMgmnt();
            // Matches entries whose PropertyType equals "CustomEdidList", the name of the value
            // type stored under each key. Entries with no PropertyType are skipped.
            IEnumerable<JObject> edidMgmntEntries = entries.Where(p => p.SelectToken("PropertyType") != null
               && p.SelectToken("PropertyType").ToString() == typeof(CustomEdidList).Name);
            if (edidMgmntEntries != null && edidMgmntEntries.Any())
            {
                // Converts the matching JObjects into typed document models by serializing and
                // deserializing them in one pass.
                var customEdidItem = JsonConvert.DeserializeObject<List<Models.DeviceDocumentModel<string, CustomEdidList>>>(JsonConvert.SerializeObject(edidMgmntEntries));
                // Duplicate keys among the matching entries make ToDictionary throw
                // ArgumentException. With none, CustomEdidList keeps its initial value.
                edidMgmnt.CustomEdidList = customEdidItem.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }
            return JObject.FromObject(edidMgmnt);
        }
        #endregion

        #region ### Device entry Get method (new) ###
        [Obsolete("This GET method is obsolete due to efficiency improvements in alternate methods.  This will be removed soon.")]
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            var edidMgmnt = new EdidMgmnt();
            edidMgmnt.CustomEdidList = GetDeviceData<string, CustomEdidList>(cid);
            return JObject.FromObject(edidMgmnt);
        }
        #endregion

        #region ### Components Outstanding Get method ###
        [Obsolete("This GET method is obsolete due to efficiency improvements in alternate methods.  This will be removed soon.")]
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            var edidMgmnt = new EdidMgmnt();
            edidMgmnt.CustomEdidList = GetOutstandingData<string, CustomEdidList>(cid);
            return JObject.FromObject(edidMgmnt);
        }
        #endregion
        #endregion

        #region ### Component Update method ###
        /// <summary>
        /// updatedComponent must be non-null, because ToString is called on it first.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            var updatedEdidMgmt = JsonConvert.DeserializeObject<EdidMgmnt>(updatedComponent.ToString());

            // With no EDID dictionary the caller's object comes back untouched. The upload fields
            // are then kept as sent.
            if (updatedEdidMgmt == null || updatedEdidMgmt.CustomEdidList == null) return updatedComponent;

            // Portal edits always go through as non-full updates. removePasswords is passed on as
            // given.
            await ProcessUpdates(updatedEdidMgmt.CustomEdidList, cid, removePasswords: removePasswords);

            // Cleared only after the save completes, so the returned object holds just the
            // settings kept outside the dictionary entries.
            updatedEdidMgmt.CustomEdidList = null;
            //This part of code needs to be set null while the api request is from EDID Management UI
            //Because of this the edid file the Edid List is not posted to the Device DB
            updatedEdidMgmt.UploadFile = null;
            // The upload fields are cleared only on this portal path. Device partial and full
            // updates keep them in their result.
            updatedEdidMgmt.UploadFilePath = null;

            JObject response = JObject.FromObject(updatedEdidMgmt);

            return response;
        }
        #endregion

        #region ### Device entry update methods ###
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject edidMgmtJObject)
        {
            EdidMgmnt updatedEdidMgmt = null;

            // A missing or JSON-null payload gives a null result and saves nothing.
            if (edidMgmtJObject != null && edidMgmtJObject.Type != JTokenType.Null)
            {
                updatedEdidMgmt = JsonConvert.DeserializeObject<EdidMgmnt>(edidMgmtJObject.ToString());
                if (updatedEdidMgmt.CustomEdidList != null)
                    await ProcessPartialPayload(updatedEdidMgmt.CustomEdidList, cid);

                // Cleared whether or not a list was sent, so the result never carries a
                // CustomEdidList dictionary.
                updatedEdidMgmt.CustomEdidList = null;
            }
            JObject response = updatedEdidMgmt != null ? JObject.FromObject(updatedEdidMgmt) : null;
            return response;
        }
        #endregion

        #region ### Device entry update methods for Full File Publish ###
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject edidMgmtJObject)
        {
            EdidMgmnt edidMgmt = null;

            if (edidMgmtJObject != null && edidMgmtJObject.Type != JTokenType.Null)
            {
                edidMgmt = JsonConvert.DeserializeObject<EdidMgmnt>(edidMgmtJObject.ToString());
                if (edidMgmt.CustomEdidList != null)
                    await ProcessFullPayload((edidMgmt.CustomEdidList), cid);

                edidMgmt.CustomEdidList = null;
            }

            JObject response = edidMgmt != null ? JObject.FromObject(edidMgmt) : null;

            return response;
        }
        #endregion

        #region ### Data Remove ###
        /// <summary>
        /// Removes objects (keyed dictionaries) from entries
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            // Null and JSON null come back as given rather than as a new object.
            if (component == null || component.Type == JTokenType.Null)
                return component;

            EdidMgmnt updatedEdidMgmnt = null;

            try
            {
                updatedEdidMgmnt = JsonConvert.DeserializeObject<EdidMgmnt>(component.ToString());
                updatedEdidMgmnt.CustomEdidList = null;
            }
            catch (Exception ex)
            {
                // Logs the whole component JSON before rethrowing, so the failing payload can be
                // traced.
                _log.Write("Error while RemoveDictionaryEntries from component EdidMgmt " + component.ToString());
                _log.WriteException(ex);
                throw ex;
            }

            var response = updatedEdidMgmnt != null ? JObject.FromObject(updatedEdidMgmnt) : null;

            return response;
        }

        /// <summary>
        /// Sets entries keys through current db entries based on arg
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            // Returns the component as given. No keys are rewritten for this processor.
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
            // Returns the component unchanged. cid is not consulted.
            return component;
        }

        #endregion
    }
}
