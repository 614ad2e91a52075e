/*
 * Converts the image-management component's LocalImages dictionary between component JSON and
 * per-key stored entries. Reads build a new ImageMgmnt in one of two ways: by filtering supplied
 * consolidated entries whose PropertyType matches LocalImageItem, or from the base class lookups
 * GetDeviceData and GetOutstandingData by cid. Writes deserialize the incoming component and pass
 * LocalImages to ProcessUpdates, ProcessPartialPayload or ProcessFullPayload. They then null the
 * dictionary so the returned JObject carries only the remaining fields. The key-setting methods
 * return their input unchanged.
 */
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
    /// Each call builds its own ImageMgmnt. The only instance state in use is the config and log
    /// given at construction, which the base class also receives.
    /// </summary>
    public class ImageMgmntProcessor : DeviceDictionaryProcessor
    {
        private microservice_configManagerLib.IConfigManager _config;
        private ILog _log;

        string deviceEntriesCollection = "DeviceEntries";

        string outstandingEntriesCollection = "OutstandingEntries";

        /// <summary>
        /// Keeps local copies of config and log; _log is read only by RemoveDictionaryEntries.
        /// </summary>
        public ImageMgmntProcessor(microservice_configManagerLib.IConfigManager config, ILog log)
            : base(config, log)
        {
            _config = config;
            _log = log;
        }

        #region ### Components Get method ###

        #region ### Device consolidated entries Get method (new) ###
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
            // deviceObject is not read; only the entry list shapes the result.
            return internalGetComponentEntries(deviceEntries, cid);
        }
        #endregion

        #region ### Outstanding consolidated entries Get method (new) ###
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
            // outstandingObj is not read; the outstanding entries go through the same filter as
            // device entries.
            return internalGetComponentEntries(outstandingEntries, cid);
        }
        #endregion

        #region ### Get method by consolidated entries ###
        private JObject internalGetComponentEntries(List<JObject> entries, string cid)
        {
            var imageMgmnt = new ImageMgmnt();
            // An entry passes only if it has a PropertyType token whose text equals
            // "LocalImageItem". Entries without the token are skipped rather than throwing.
            IEnumerable<JObject> localImagesEntries = entries.Where(p => p.SelectToken("PropertyType") != null
               && p.SelectToken("PropertyType").ToString() == typeof(LocalImageItem).Name);
            // With no matching entries, LocalImages keeps whatever value the ImageMgmnt
            // constructor set.
            if (localImagesEntries != null && localImagesEntries.Any())
            {
                // Serializing the filtered JObjects into one JSON array lets a single call produce
                // typed DeviceDocumentModel items.
                var localImageItem = JsonConvert.DeserializeObject<List<Models.DeviceDocumentModel<string, LocalImageItem>>>(JsonConvert.SerializeObject(localImagesEntries));
                // Model.Key and Model.Value form each dictionary pair. For example, entries keyed
                // "x" and "y" give two images, while a repeated key makes ToDictionary throw an
                // ArgumentException.
                imageMgmnt.LocalImages = localImageItem.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }
            return JObject.FromObject(imageMgmnt);
        }
        #endregion

        #region ### Get compontent entries from DB ###
        [Obsolete("This GET method is obsolete due to efficiency improvements in alternate methods.  This will be removed soon.")]
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            var imageMgmnt = new ImageMgmnt();
            // The result of the base class's GetDeviceData for cid becomes LocalImages as is.
            imageMgmnt.LocalImages = GetDeviceData<string, LocalImageItem>(cid);
            return JObject.FromObject(imageMgmnt);
        }
        #endregion

        #region ### Get compontent entries from Outstanding DB ###
        [Obsolete("This GET method is obsolete due to efficiency improvements in alternate methods.  This will be removed soon.")]
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            var imageMgmnt = new ImageMgmnt();
            // Same as the device read, but sourced from GetOutstandingData.
            imageMgmnt.LocalImages = GetOutstandingData<string, LocalImageItem>(cid);
            return JObject.FromObject(imageMgmnt);
        }
        #endregion
        #endregion

        #region ### Component Update method ###
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            // updatedComponent must be non-null because ToString is called on it directly.
            var updatedImageMgmt = JsonConvert.DeserializeObject<ImageMgmnt>(updatedComponent.ToString());

            // Without a LocalImages dictionary nothing is processed, and the caller receives the
            // original JObject instance rather than a copy.
            if (updatedImageMgmt == null || updatedImageMgmt.LocalImages == null) return updatedComponent;

            // removePasswords passes through to ProcessUpdates as a named argument.
            await ProcessUpdates(updatedImageMgmt.LocalImages, cid, removePasswords: removePasswords);

            // Nulled after the awaited update, so the response keeps every other field but not the
            // images.
            updatedImageMgmt.LocalImages = null;

            JObject response = JObject.FromObject(updatedImageMgmt);

            return response;
        }
        #endregion

        #region ### Device entry update methods ###
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject imageMgmtJObject)
        {
            ImageMgmnt updatedImageMgmt = null;

            // A null argument or a JSON null token skips processing and yields a null response.
            if (imageMgmtJObject != null && imageMgmtJObject.Type != JTokenType.Null)
            {
                updatedImageMgmt = JsonConvert.DeserializeObject<ImageMgmnt>(imageMgmtJObject.ToString());
                // The dictionary is processed only when present.
                if (updatedImageMgmt.LocalImages != null)
                    await ProcessPartialPayload(updatedImageMgmt.LocalImages, cid);

                // LocalImages is nulled whenever the body was deserialized, whether or not it was
                // processed.
                updatedImageMgmt.LocalImages = null;
            }
            JObject response = updatedImageMgmt != null ? JObject.FromObject(updatedImageMgmt) : null;
            return response;
        }
        #endregion

        #region ### Device entry update methods for Full File Publish ###
        /// <summary>
        /// Same flow as UpdateComponentFromDevice, with LocalImages sent to ProcessFullPayload.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject imageMgmtJObject)
        {
            ImageMgmnt imageMgmt = null;

            if (imageMgmtJObject != null && imageMgmtJObject.Type != JTokenType.Null)
            {
                imageMgmt = JsonConvert.DeserializeObject<ImageMgmnt>(imageMgmtJObject.ToString());
                if (imageMgmt.LocalImages != null)
                    await ProcessFullPayload(imageMgmt.LocalImages, cid);

                imageMgmt.LocalImages = null;
            }

            JObject response = imageMgmt != null ? JObject.FromObject(imageMgmt) : null;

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
            // Null input or a JSON null token comes back as received.
            if (component == null || component.Type == JTokenType.Null)
                return component;

            ImageMgmnt updatedImageMgmnt = null;

            try
            {
                // A fresh object is deserialized, so the incoming JObject is left unmodified.
                updatedImageMgmnt = JsonConvert.DeserializeObject<ImageMgmnt>(component.ToString());
                updatedImageMgmnt.LocalImages = null;
            }
            catch (Exception ex)
            {
                // Failures inside the try are logged with the whole component text and then
                // rethrown to the caller.
                _log.Write("Error while RemoveDictionaryEntries from component ImageMgmnt " + component.ToString());
                _log.WriteException(ex);
                throw ex;
            }

            var response = updatedImageMgmnt != null ? JObject.FromObject(updatedImageMgmnt) : null;

            return response;
        }

        /// <summary>
        /// Set this processors dictionary entries keys through the current database entries
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            // Returns the same instance; LocalImages keys are not rewritten here.
            return component;
        }

        /// <summary>
        /// Sets an uploaded component entries through tje current database entries
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="component"></param>
        /// <returns></returns>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject component)
        {
            // cid is unused and the component is returned unchanged.
            return component;
        }
        #endregion
    }
}
