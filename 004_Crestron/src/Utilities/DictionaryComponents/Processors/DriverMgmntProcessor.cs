/*
 * Converts a driver-management component between its JSON form and the keyed CustomDrivers entries
 * handled by the inherited DeviceDictionaryProcessor helpers. Read paths build a new DriverMgmnt
 * whose CustomDrivers come either from base-class lookups by cid or from pre-fetched JObject
 * entries filtered by PropertyType. Update paths deserialize the incoming JSON, pass CustomDrivers
 * to a base-class processing call, then null the dictionary so the returned JObject carries only
 * the remaining component fields. UpdateFullComponentFromDevice awaits HandleOfflineDeletion
 * before the full-payload call, so that step reads outstanding entries before the full payload is
 * applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using microservice_configManagerLib;
using Crestron.Utilities;
using Crestron.Utilities.DictionaryComponents.Models;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    public class DriverMgmntProcessor : DeviceDictionaryProcessor
    {
        IConfigManager _config;

        string deviceEntriesCollection = "DeviceEntries";
        /// <summary>
        /// Collection name that HandleOfflineDeletion passes to UpdateDocuments when it writes
        /// outstanding entries back.
        /// </summary>
        string outstandingEntriesCollection = "OutstandingEntries";
      
        ILog _log;

        public DriverMgmntProcessor(IConfigManager config, ILog log) : base(config, log)
        {
            _config = config;
            _log = log;
        }

        /// <summary>
        /// Only CustomDrivers is filled, from the base-class device lookup for cid; every other
        /// DriverMgmnt property keeps its default.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            Component.Models.DriverMgmnt driverMgmnt = new Component.Models.DriverMgmnt();

            driverMgmnt.CustomDrivers = GetDeviceData<string, Crestron.Utilities.Models.ObjectComponents.DriverMgmnt.DriversEntry>(cid);

             return JObject.FromObject(driverMgmnt);
        }

        /// <summary>
        /// Delegates to InternalGetComponentEntries with the caller's pre-fetched device entries.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            return InternalGetComponentEntries(deviceEntries, cid);
        }

        /// <summary>
        /// Same as the device variant but over pre-fetched outstanding entries.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            return InternalGetComponentEntries(outstandingEntries, cid);
        }

        JObject InternalGetComponentEntries(List<JObject> entries, string cid)
        {
            Component.Models.DriverMgmnt driverMgmnt = new Component.Models.DriverMgmnt();
            // Keeps only entries whose PropertyType text equals the type name "DriversEntry";
            // entries with no PropertyType token are skipped rather than failing.
            var driverEntries = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(Crestron.Utilities.Models.ObjectComponents.DriverMgmnt.DriversEntry).Name);
            if (driverEntries != null && driverEntries.Any())
            {
                // Round-trips the matching JObjects through JSON to get typed DeviceDocumentModel
                // items, then keys them by Model.Key; two entries with the same key make
                // ToDictionary throw. With no matches CustomDrivers keeps its default.
                var result = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, Crestron.Utilities.Models.ObjectComponents.DriverMgmnt.DriversEntry>>>(JsonConvert.SerializeObject(driverEntries));
                driverMgmnt.CustomDrivers = result.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }

            return JObject.FromObject(driverMgmnt);
        }
        /// <summary>
        /// Like GetComponentEntriesFromDeviceDB but reads through the base-class outstanding
        /// lookup; HandleOfflineDeletion also uses it.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            Component.Models.DriverMgmnt driverMgmnt = new Component.Models.DriverMgmnt();

            driverMgmnt.CustomDrivers = GetOutstandingData<string, Crestron.Utilities.Models.ObjectComponents.DriverMgmnt.DriversEntry>(cid);

            return JObject.FromObject(driverMgmnt);
        }

        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            Component.Models.DriverMgmnt updatedDriverMgmt =  JsonConvert.DeserializeObject<Component.Models.DriverMgmnt>(updatedComponent.ToString());

            // When the payload has no CustomDrivers the original JObject is returned untouched,
            // with no processing.
            if (updatedDriverMgmt?.CustomDrivers != null)
            {


                await ProcessUpdates<string, Crestron.Utilities.Models.ObjectComponents.DriverMgmnt.DriversEntry>(updatedDriverMgmt.CustomDrivers, cid, removePasswords, false, false);
                // Dictionary and upload fields are cleared so the returned component holds only
                // the non-dictionary settings.
                updatedDriverMgmt.CustomDrivers = null;
                updatedDriverMgmt.UploadFile = null;
                updatedDriverMgmt.UploadFilePath = null;

                return JObject.FromObject(updatedDriverMgmt);
            }

            return updatedComponent;
        }

        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject driverMgmtJObject)
        {
            Component.Models.DriverMgmnt updatedDriverMgmt = null;
            // A missing object or a JSON null token yields null instead of an empty component.
            if (driverMgmtJObject != null && driverMgmtJObject.Type != JTokenType.Null)
            {
                updatedDriverMgmt = JsonConvert.DeserializeObject<Component.Models.DriverMgmnt>(driverMgmtJObject.ToString());
                if (updatedDriverMgmt?.CustomDrivers != null)
                    await ProcessPartialPayload<string, Crestron.Utilities.Models.ObjectComponents.DriverMgmnt.DriversEntry>(updatedDriverMgmt.CustomDrivers, cid, false);


                updatedDriverMgmt.CustomDrivers = null;


            }
            return updatedDriverMgmt != null ? JObject.FromObject(updatedDriverMgmt) : null;
        }
        /// <summary>
        /// Full-sync path: offline deletions are reconciled first, then the whole CustomDrivers set
        /// goes to ProcessFullPayload.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject driverMgmtJObject)
        {

            Component.Models.DriverMgmnt driverMgmt =null;
            if (driverMgmtJObject != null && driverMgmtJObject.Type != JTokenType.Null)
            {

                driverMgmt = JsonConvert.DeserializeObject<Component.Models.DriverMgmnt>(driverMgmtJObject.ToString());
                if (driverMgmt?.CustomDrivers != null)
                {
                    await HandleOfflineDeletion(cid, driverMgmt);
                    await ProcessFullPayload<string, Crestron.Utilities.Models.ObjectComponents.DriverMgmnt.DriversEntry>(driverMgmt.CustomDrivers, cid);
                    driverMgmt.CustomDrivers = null;



                }
            }
            return driverMgmt != null ? JObject.FromObject(driverMgmt) : null;

        }

        /// <summary>
        /// Finds incoming drivers with AppliedPortCount above zero whose key is also in the
        /// outstanding store flagged IsDeleted, and writes those outstanding entries back. Example:
        /// incoming {A: 2 ports, B: 0}, outstanding {A deleted, C deleted} gives only A. Any
        /// exception is logged and swallowed, so the caller still runs ProcessFullPayload.
        /// </summary>
        async Task HandleOfflineDeletion(string cid, Component.Models.DriverMgmnt driverMgmt)
        {

            try
            {


                var outstandingEntry = driverMgmt.CustomDrivers.Where(item => item.Value?.AppliedPortCount > 0)?.ToList();
                if (outstandingEntry?.Count > 0)
                {

                    var outstandingDBEntriesComponent = GetComponentEntriesFromOutstandingDB(cid).ToObject<Component.Models.DriverMgmnt>();

                    // Only outstanding entries already marked IsDeleted can be kept.
                    var outstandingDBEntries = outstandingDBEntriesComponent?.CustomDrivers.Where(item => item.Value.IsDeleted == true)?.ToList();


                    // The join selects the outstanding-side pair, so the stored values are written
                    // back, not the incoming ones.
                    var entriesToKeep = outstandingEntry.Join(outstandingDBEntries, first => first.Key, second => second.Key, (first, second) => second);
                    if (entriesToKeep != null && entriesToKeep.Count() > 0)
                    {
                        var entriesToKeepDictionary = entriesToKeep.ToDictionary(entry => entry.Key, entry => entry.Value);
                        await UpdateDocuments(entriesToKeepDictionary, cid, outstandingEntriesCollection);

                    }
                }



            }
            catch (Exception ex)
            {
                _log.Write($"Error while updating  DriverMgmnt on outstanding entries", $"", $"", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                _log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
            }

        }




        /// <summary>
        /// Strips CustomDrivers from a component; a null or JSON-null input is returned as is, and
        /// a deserialization failure is logged and rethrown.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {

            if (component == null || component.Type == JTokenType.Null)
                return component;
            Component.Models.DriverMgmnt driverMgmnt = null;
            try
            {
                driverMgmnt = JsonConvert.DeserializeObject<Component.Models.DriverMgmnt>(component.ToString());
                driverMgmnt.CustomDrivers = null;
              
            }
            catch (Exception eEx)
            {
                _log.Write($"Error while RemoveDictionaryEntries from component DriverMgmnt {component.ToString()}", $"", $"", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                _log.WriteException(eEx, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);
                throw eEx;
            }

            return driverMgmnt != null ? JObject.FromObject(driverMgmnt) : null;

        }

        /// <summary>
        /// Returns the component unchanged.
        /// </summary>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
           

            return component;
        }

        /// <summary>
        /// Returns the component unchanged; cid is not read.
        /// </summary>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject component)
        {
           

            return component;
        }

      
    }
}
