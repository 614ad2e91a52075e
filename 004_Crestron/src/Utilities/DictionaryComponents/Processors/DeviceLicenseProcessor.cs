/*
 * Converts the device license component between its JSON form and the per-license dictionary
 * entries handled by the DeviceDictionaryProcessor base class. Read paths build a fresh
 * DeviceLicense and fill its Licenses map, either from entry documents the caller already loaded
 * or from base-class lookups by cid. Update paths deserialize the incoming JSON and pass the
 * Licenses map to base-class processing for portal updates, partial device payloads or full device
 * payloads. They then set the map to null, so the returned component carries only the other
 * properties. The two SetEntries methods return their input unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using microservice_configManagerLib;
using Crestron.Component.Models;
using Crestron.Device.Models;
using Crestron.Utilities.DictionaryComponents.Models;
using Crestron.Utilities.DictionaryComponents.Helpers;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    public class DeviceLicenseProcessor : DeviceDictionaryProcessor
    {
        IConfigManager _config;
        ILog _log;

        private string deviceEntriesCollection = "DeviceEntries";
        /// <summary>
        /// Collection name passed to DictionaryEntries.DeleteEntry when outstanding entries are
        /// removed by id.
        /// </summary>
        private string outstandingEntriesCollection = "OutstandingEntries";

        /// <summary>
        /// Passes config and log to the base class and also keeps them in fields;
        /// RemoveDictionaryEntries writes its error messages through _log.
        /// </summary>
        public DeviceLicenseProcessor(IConfigManager config, ILog log) : base(config, log) {
            _config = config;
            _log = log;
        }

        /// <summary>
        /// Builds the component from entries already loaded by the caller; only the entry list
        /// affects the result, not deviceObject or cid.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            return InternalGetComponentEntries(deviceEntries, cid);
        }

        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            return InternalGetComponentEntries(outstandingEntries, cid);
        }

        /// <summary>
        /// Keeps the entries whose PropertyType token equals the type name "LincenseObject" and
        /// keys the map by each document's Model.Key. For example, an entry with PropertyType
        /// "LincenseObject" and Key "k1" becomes Licenses["k1"], while an entry with no
        /// PropertyType is dropped. With no match, Licenses keeps the value a new DeviceLicense
        /// gives it. ToDictionary throws if two kept entries share a key or a key is null.
        /// </summary>
        private JObject InternalGetComponentEntries(List<JObject> entries, string cid)
        {
            DeviceLicense deviceLicense = new DeviceLicense();
            IEnumerable<JObject> filteredEntries = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(LincenseObject).Name);

            if (filteredEntries != null && filteredEntries.Any())
            {
                // Serializing the filtered JObjects and then deserializing the text is how the
                // loose JSON entries become typed DeviceDocumentModel instances.
                var filteredEntriesList = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, LincenseObject>>>(JsonConvert.SerializeObject(filteredEntries));
                deviceLicense.Licenses = filteredEntriesList.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }

            return JObject.FromObject(deviceLicense);
        }

        /// <summary>
        /// Fills Licenses from the base class's device-side lookup for this cid rather than from a
        /// supplied list; GetComponentEntriesFromOutstandingDB below does the same with the
        /// outstanding-side lookup.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            DeviceLicense deviceLicense = new DeviceLicense();

            deviceLicense.Licenses = this.GetDeviceData<string, LincenseObject>(cid);

            return JObject.FromObject(deviceLicense);
        }

        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            DeviceLicense deviceLicense = new DeviceLicense();

            deviceLicense.Licenses = this.GetOutstandingData<string, LincenseObject>(cid);

            return JObject.FromObject(deviceLicense);
        }

        /// <summary>
        /// Returns the input unchanged when it has no Licenses map. Otherwise it hands the map to
        /// ProcessUpdates with the caller's removePasswords flag and returns the component with
        /// Licenses set to null.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            DeviceLicense updatedDeviceLicense = JsonConvert.DeserializeObject<DeviceLicense>(updatedComponent.ToString());
            if (updatedDeviceLicense == null || updatedDeviceLicense.Licenses == null)
                return updatedComponent;

            await ProcessUpdates(updatedDeviceLicense.Licenses, cid, true, removePasswords, false);

            updatedDeviceLicense.Licenses = null;
            JObject response = JObject.FromObject(updatedDeviceLicense);
            return response;
        }

        /// <summary>
        /// Null or JSON-null input yields null. Otherwise the method fills in missing feature
        /// arrays, sends the map to ProcessPartialPayload when it exists, and returns the component
        /// without licenses.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject deviceLicenseJObject)
        {
            DeviceLicense deviceLicense = null;

            if (deviceLicenseJObject != null && deviceLicenseJObject.Type != JTokenType.Null)
            {
                deviceLicense = JsonConvert.DeserializeObject<DeviceLicense>(deviceLicenseJObject.ToString());

                if (deviceLicense.Licenses != null)
                {
                    // Ensure that each license has at least one feature, potentially empty.
                    if (deviceLicense.Licenses.Count > 0)
                    {
                        foreach (KeyValuePair<string, LincenseObject> licenseItem in deviceLicense.Licenses)
                        {
                            LincenseObject licenseObject = licenseItem.Value;

                            // Null license values are neither changed nor dropped; they stay in
                            // the map as they are.
                            if (licenseObject == null)
                            {
                                continue;
                            }

                            if ((licenseObject.LicensedFeatures == null) ||
                                (licenseObject.LicensedFeatures == null) ||
                                (licenseObject.LicensedFeatures.Length == 0))
                            {
                                // Replaces a null or empty feature array with one empty string: []
                                // becomes [""], while ["X"] is kept as it is.
                                licenseObject.LicensedFeatures = new string[] { string.Empty };
                            }
                        }
                    }

                    // Runs after the loop, so every non-null license reaching the base class has
                    // at least one feature entry.
                    await ProcessPartialPayload(deviceLicense.Licenses, cid, false);
                }
                // Cleared whether or not a map was present, so the response built below has no
                // licenses.
                deviceLicense.Licenses = null;
            }

            JObject response = (deviceLicense != null) ? JObject.FromObject(deviceLicense) : null;

            return response;
        }

        /// <summary>
        /// Unlike UpdateComponentFromDevice, this does not normalize feature arrays and sends the
        /// map to ProcessFullPayload instead.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject deviceLicenseJObject)
        {
            DeviceLicense deviceLicense = null;

            if (deviceLicenseJObject != null && deviceLicenseJObject.Type != JTokenType.Null)
            {
                deviceLicense = JsonConvert.DeserializeObject<DeviceLicense>(deviceLicenseJObject.ToString());

                if (deviceLicense.Licenses != null)
                    await ProcessFullPayload(deviceLicense.Licenses, cid);
                    
                deviceLicense.Licenses = null;
            }

            JObject response = (deviceLicense != null) ? JObject.FromObject(deviceLicense) : null;

            return response;
        }

        /// <summary>
        /// Deletes each non-empty outstanding entry id returned for cid, awaiting one deletion
        /// before the next. It returns true whenever no exception escapes, including when the
        /// lookup returns null.
        /// </summary>
        public async Task<bool> DeleteNewOutstandingUpdatesEntries(string cid)
        {
            var entries = GetOutstandingDataId<string, Crestron.Device.Models.Device>(cid);
            if (entries != null)
            {
                foreach(var entry in entries)
                {
                    if(!String.IsNullOrEmpty(entry.Value))
                        await DictionaryEntries.DeleteEntry(entry.Value, outstandingEntriesCollection, cid);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null or JSON-null input unchanged. Otherwise it returns the component with
        /// Licenses removed. A deserialization failure is logged together with the full component
        /// text and then rethrown.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component == null || component.Type == JTokenType.Null)
                return component;

            DeviceLicense deviceLicense = null;

            try
            {
                deviceLicense = JsonConvert.DeserializeObject<DeviceLicense>(component.ToString());
                deviceLicense.Licenses = null;
            }
            catch (Exception e)
            {
                this._log.Write($"Error while RemoveDictionaryEntries from component deviceLicense " + component.ToString());
                this._log.WriteException(e);
                throw e;
            }

            JObject response = (deviceLicense != null) ? JObject.FromObject(deviceLicense) : null;
            return response;
        }

        /// <summary>
        /// Both SetEntries methods return the component they receive without changing it.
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
