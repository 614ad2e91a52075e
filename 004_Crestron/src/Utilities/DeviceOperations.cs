/*
 * Reads device documents from a document database and shapes them into typed device objects. It
 * also writes device and outstanding-update documents back. Reads turn a stored device into a
 * JObject and merge its separately kept dictionary entries into it path by path. Writes mask
 * passwords, serialize the device into a fresh JObject, let the dictionary processor split out or
 * update components, then upsert. All database access and the processor live in static fields, so
 * the most recently built instance's dependencies serve every instance.
 */
using Crestron.Component.Models;
using Crestron.Device.Models;
using Crestron.Utilities.DeviceDBOperations.Helpers;
using Crestron.Utilities.Helpers;
using Crestron.Utilities.Models;
using microservice_configManagerLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public class DeviceOperations
    {
        /// <summary>
        /// Static, yet assigned in the instance constructor: creating a second DeviceOperations
        /// replaces the config, log, database and processor used by all existing instances.
        /// </summary>
        private static IConfigManager Config;
        private static ILog Log;
        private static IDocDB DocDB;
        /// <summary>
        /// Built from the same config, log and database handed to the constructor, so dictionary
        /// reads and writes go to the same store as the device documents.
        /// </summary>
        private static DictionaryEntriesProcessor DictionaryComponents;
        public DeviceOperations(IConfigManager config, ILog log, IDocDB docDB)
        {
            Config = config;
            Log = log;
            DocDB = docDB;
            DictionaryComponents = new DictionaryEntriesProcessor(config, log, docDB);
        }
        /// <summary>
        /// Returns null when no document has this cid; otherwise the stored device with its
        /// dictionary entries merged back in.
        /// </summary>
        public Device.Models.Device GetFromDeviceDB(string cid)
        {
            var deviceObject = GetDeviceFromDB(cid, ConfigurationSettings.DeviceCollection);
            if (deviceObject == null)
                return null;

            return FillDeviceEntries(deviceObject, cid);
        }

        public Device.Models.Device FillDeviceEntries(JObject deviceObject, string cid)
        {
            // Every entry is first gathered into one JObject keyed by its path, so each merge
            // below can pull its path out of a single source. If two entries share a key, the
            // later one wins.
            var collectiveDeviceEntries = new JObject();
            var deviceEntries = DictionaryComponents.GetFromDeviceDB(cid);
            foreach (var deviceEntry in deviceEntries)
            {
                collectiveDeviceEntries[deviceEntry.Key] = deviceEntry.Value;
            }
            // Second pass over the same entries: each key is used as a merge path. Each SetPartial
            // merge returns a new object that feeds the next merge, so order follows the
            // enumeration of deviceEntries.
            foreach (var mergePath in deviceEntries)
            {
                deviceObject = DocumentMerge.Merge(deviceObject, collectiveDeviceEntries, mergePath.Key, DeviceOperation.OperationEnum.SetPartial, Log);
            }
            // Runs after all merges, so the processor sees the fully merged document.
            DictionaryComponents.SetEntriesCurrentKeys(deviceObject);
            return deviceObject.ToObject<Device.Models.Device>();
        }
        /// <summary>
        /// Same merge as FillDeviceEntries, but the entries are supplied by the caller instead of
        /// being queried by cid. The cid is read from the document's own "cid" token.
        /// </summary>
        public Device.Models.Device FillDeviceEntriesNew(JObject deviceObject, List<JObject> deviceEntries)
        {
            var collectiveDeviceEntries = new JObject();
            var cid = deviceObject.SelectToken("cid").ToString();
            var entries = DictionaryComponents.GetFromDeviceDBNew(deviceObject, deviceEntries, cid);
            foreach (var deviceEntry in entries)
            {
                collectiveDeviceEntries[deviceEntry.Key] = deviceEntry.Value;
            }
            foreach (var mergePath in entries)
            {
                deviceObject = DocumentMerge.Merge(deviceObject, collectiveDeviceEntries, mergePath.Key, DeviceOperation.OperationEnum.SetPartial, Log);
            }
            DictionaryComponents.SetEntriesCurrentKeys(deviceObject);
            return deviceObject.ToObject<Device.Models.Device>();
        }
        /// <summary>
        /// Outstanding-update counterpart of FillDeviceEntries. It reads entries from the
        /// outstanding store and, unlike the device path, does not call SetEntriesCurrentKeys
        /// afterward.
        /// </summary>
        public Device.Models.Device FillOutstandingDeviceEntries(JObject outstandingDeviceObject, string cid)
        {
            var collectiveDevEntries = new JObject();
            var deviceEntries = DictionaryComponents.GetFromOutstandingDB(cid);
            foreach (var deviceEntry in deviceEntries)
            {
                collectiveDevEntries[deviceEntry.Key] = deviceEntry.Value;
            }
            foreach (var mergePath in deviceEntries)
            {
                outstandingDeviceObject = DocumentMerge.Merge(outstandingDeviceObject, collectiveDevEntries, mergePath.Key, DeviceOperation.OperationEnum.SetPartial, Log);
            }
            return outstandingDeviceObject.ToObject<Device.Models.Device>();
        }
        public Device.Models.Device FillOutstandingDeviceEntriesNew(JObject outstandingDeviceObject, List<JObject> outstandingEntries)
        {
            var collectiveDevEntries = new JObject();
            var cid = outstandingDeviceObject.SelectToken("cid").ToString();
            var entries = DictionaryComponents.GetFromOutstandingDBNew(outstandingDeviceObject, outstandingEntries, cid);
            foreach (var deviceEntry in entries)
            {
                collectiveDevEntries[deviceEntry.Key] = deviceEntry.Value;
            }
            foreach (var mergePath in entries)
            {
                outstandingDeviceObject = DocumentMerge.Merge(outstandingDeviceObject, collectiveDevEntries, mergePath.Key, DeviceOperation.OperationEnum.SetPartial, Log);
            }
            return outstandingDeviceObject.ToObject<Device.Models.Device>();
        }
        /// <summary>
        /// Strips dictionary entries from the stored document instead of merging them, giving a
        /// device without its dictionary components.
        /// </summary>
        public Device.Models.Device GetFromDeviceDBWithOutDictionaries(string cid)
        {
            var deviceObject = GetDeviceFromDB(cid, ConfigurationSettings.DeviceCollection);
            if (deviceObject == null)
                return null;
            else
            {
                deviceObject = DictionaryComponents.RemoveDictionaryEntries(deviceObject);
                return deviceObject.ToObject<Device.Models.Device>();
            }
        }
        /// <summary>
        /// Returns the stored document as read: no separate entries are merged in and none are
        /// removed.
        /// </summary>
        public Device.Models.Device GetFromDeviceDBWithDictionaries(string cid)
        {
            var deviceObject = GetDeviceFromDB(cid, ConfigurationSettings.DeviceCollection);
            if (deviceObject == null)
                return null;
            else
            {
                return deviceObject.ToObject<Device.Models.Device>();
            }
        }
        public List<JObject> GetDevicesFromDBWithOutDictionaries(string cids, string accountId)
        {
            return GetDevicesFromDB(cids, accountId, ConfigurationSettings.DeviceCollection);
        }
        /// <summary>
        /// Filters by both account and cid list. It returns an empty list, never null, when nothing
        /// matches.
        /// </summary>
        private static List<JObject> GetDevicesFromDB(string cids, string accountId, string collectionName)
        {
            List<JObject> allDevices = new List<JObject>();
            // The cids string is already joined with "','" separators. The query's outer quotes
            // complete the IN list, so "a','b" becomes in('a','b').
            string query = $"select * from c where c.AccountId='{EscapeQueryValue(accountId)}' and c.cid in('{EscapeQueryValueList(cids)}')";
            var devices = DocDB.Get<JObject>(collectionName, query).ToList();
            if (devices != null)
            {
                allDevices.AddRange(devices);
            }
            return allDevices;
        }
        public Device.Models.Device GetFromOutstandingUpdatesDB(string cid)
        {
            var outstandingDeviceObject = GetDeviceFromDB(cid, ConfigurationSettings.OutstandingUpdatesCollection);
            if (outstandingDeviceObject == null)
                return null;
            return FillOutstandingDeviceEntries(outstandingDeviceObject, cid);
        }

        /// <summary>
        /// Thin wrapper that lets callers who already hold the outstanding document and its entries
        /// skip the database read.
        /// </summary>
        public Device.Models.Device GetFromOutstandingUpdatesDBNew(JObject outstandingDevice, List<JObject> outstandingEntries)
        {
            return FillOutstandingDeviceEntriesNew(outstandingDevice, outstandingEntries);
        }
        public Device.Models.Device GetFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries)
        {
            return FillDeviceEntriesNew(deviceObject, deviceEntries);
        }
        public async Task<JObject> UpdateOutstandingUpdatesDBFromPortal(JObject device, List<DeviceOperation> updatedOperations, bool removePasswords = false)
        {
            // Names of all known dictionary components. Only operations targeting one of these
            // trigger the component update below.
            var dictionaryComponents = DictionaryEntriesProcessor.DictionaryComponents.Keys.ToList();
            var updatedDictionaryComponents = GetUpdatedDictionaryComponents(updatedOperations, dictionaryComponents);
            // Serializing and reparsing yields a JObject separate from the caller's device, so the
            // processor's changes do not touch the argument.
            var updatedDevice = JObject.Parse(JsonConvert.SerializeObject(device));
            if (updatedDictionaryComponents.Any())
            {
                var updatedDeviceComponents = await DictionaryComponents.UpdateComponentsFromPortal(updatedDevice, removePasswords);

                // The processor's output, not the plain copy, is what gets upserted when a
                // dictionary component changed. removePasswords is passed through to that
                // processing.
                updatedDevice = await DocDB.UpsertIfNotModified<dynamic>(ConfigurationSettings.OutstandingUpdatesCollection, updatedDeviceComponents);
            }
            else
            {
                updatedDevice = await DocDB.UpsertIfNotModified<dynamic>(ConfigurationSettings.OutstandingUpdatesCollection, updatedDevice);
            }
            return updatedDevice;
        }
        public async Task<Device.Models.Device> UpdateComponentsFromDevice(Device.Models.Device device, List<DeviceOperation> updatedOperations)
        {
            // Masking happens before both the log line and the JObject conversion, so neither the
            // log nor the stored document sees the unmasked values.
            device = MaskPasswordFields.MaskPassword<Crestron.Device.Models.Device>(device, Log);

            Log.Write("Device info after filter password fields " + JsonConvert.SerializeObject(device), cid: device?.cid);
            var updatedDevice = JObject.Parse(JsonConvert.SerializeObject(device));

            var updatedDeviceComponents = await DictionaryComponents.UpdateComponentsFromDevice(updatedDevice);
            // Keys are set on the processed document before the upsert, so the stored device
            // carries them.
            DictionaryComponents.SetEntriesKeysFromDeviceDB(updatedDeviceComponents);
            var updatedVal = await DocDB.UpsertIfNotModified(ConfigurationSettings.DeviceCollection, updatedDeviceComponents.ToObject<Device.Models.Device>());
            return updatedVal;
        }
        public async Task<Device.Models.Device> UpdateDevice(Device.Models.Device device, List<DeviceOperation> updatedOperations)
        {
            // Writes by id to the literal "Devices" collection rather than the configured device
            // collection. It returns the argument, not a result read back from the database.
            await DocDB.Update(device.id.ToString(), "Devices", device);
            return device;
        }
        public async Task<Device.Models.Device> UpdateFullComponentsFromDevice(Device.Models.Device device, List<DeviceOperation> updatedOperations)
        {
            device = MaskPasswordFields.MaskPassword<Crestron.Device.Models.Device>(device, Log);

            Log.Write("Device info after filter password fields " + JsonConvert.SerializeObject(device), cid: device?.cid);
            var updatedDevice = JObject.Parse(JsonConvert.SerializeObject(device));

            // Full variant of the device update: same masking and copy steps as
            // UpdateComponentsFromDevice, but no SetEntriesKeysFromDeviceDB step before the
            // upsert.
            var updatedDeviceComponents = await DictionaryComponents.UpdateFullComponentsFromDevice(updatedDevice);

            updatedDevice = await DocDB.UpsertIfNotModified<dynamic>(ConfigurationSettings.DeviceCollection, updatedDeviceComponents);
            return updatedDevice.ToObject<Device.Models.Device>();
        }
        public async Task<bool> DeleteDictionarySettings(string cid, List<string> deleteSettingsPaths)
        {
            // Keeps only known dictionary paths that match a requested path case-insensitively.
            // Null or empty requested paths never match.
            var dictionaryPaths = DictionaryEntriesProcessor.DictionaryEntryPaths.Keys.Where(dictionaryPath =>
                deleteSettingsPaths.Exists(deletePath => !string.IsNullOrEmpty(deletePath) && string.Compare(deletePath, dictionaryPath, true) == 0
                )).ToList();

            if (dictionaryPaths != null && dictionaryPaths.Any())
            {
                Dictionary<string, List<string>> deleteComponents = new Dictionary<string, List<string>>();
                foreach (var dictionaryPath in dictionaryPaths)
                {
                    // Groups paths by the text before the first dot. For example, "A.x" and "A.y"
                    // become one entry, "A" → ["A.x","A.y"].
                    var component = dictionaryPath.Substring(0, dictionaryPath.IndexOf('.'));
                    if (deleteComponents.ContainsKey(component))
                    {
                        deleteComponents[component].Add(dictionaryPath);
                    }
                    else
                    {
                        deleteComponents.Add(component, new List<string> { dictionaryPath });
                    }
                }
                // Deletion targets the outstanding-update entries only. The method reports true
                // whether or not any path matched.
                await DictionaryEntriesProcessor.DeleteOustandingUpdateEntries(cid, deleteComponents);
            }
            return true;
        }
        private static JObject GetDeviceFromDB(string cid, string collectionName)
        {
            JObject deviceObject = null;
            string query = $"select * from c where c.cid = '{EscapeQueryValue(cid)}'";
            // Results pass through Decrypt before the first match is taken. That device is then
            // serialized into a JObject so the merge code can work on it by path.
            var device = DocDB.Get<Device.Models.Device>(collectionName, query).ToList().Decrypt().FirstOrDefault();
            if (device != null)
            {
                deviceObject = JObject.Parse(JsonConvert.SerializeObject(device));
            }
            return deviceObject;
        }
        /// <summary>
        /// Unlike GetDevicesFromDB there is no account filter, and the caller chooses the
        /// collection.
        /// </summary>
        public static List<JObject> GetDevicesFromDBForRule(string cids, string collectionName)
        {
            string query = $"select * from c where c.cid in ('{EscapeQueryValueList(cids)}')";
            var devices = DocDB.Get<JObject>(collectionName, query).ToList();
            return devices;
        }
        private static List<string> GetUpdatedDictionaryComponents(List<DeviceOperation> updatedOperations, List<string> dictionaryComponents)
        {
            var updatedDictionaryComponentss = new List<string>();
            if (updatedOperations != null && updatedOperations.Any())
            {
                // Duplicates are kept, one per matching operation. Contains uses the list's
                // default, case-sensitive string comparison.
                updatedDictionaryComponentss = updatedOperations.Where(x => !string.IsNullOrEmpty(x.TargetObject) && dictionaryComponents.Contains(x.TargetObject)).Select(y => y.TargetObject).ToList();
            }
            return updatedDictionaryComponentss;
        }
        /// <summary>
        /// Fetches only id, cid, AccountId, DeviceInfo and LicenseRegistry, so other device
        /// properties come back unset.
        /// </summary>
        public List<Device.Models.Device> GetDevicesByIds(string collectionName, List<string> deviceIds, string accountId)
        {
            List<Device.Models.Device> devices = new List<Device.Models.Device>();

            int stepCount = 2000;  //pass value as 2000 in case of IN query using devices list for better performance
            if (deviceIds.Count > stepCount)
            {
                // Batch count is Count/2000 + 1. For 4500 ids that is 3, covering ids 0–1999,
                // 2000–3999 and 4000–4499.
                for (int i = 0, len = (deviceIds.Count() / stepCount) + 1; i < len; i++)
                {
                    IEnumerable<string> set = deviceIds.Skip(i * stepCount).Take(stepCount);
                    // Each id is escaped separately and joined with "','". The query's outer
                    // quotes then close the list.
                    string deviceIdsSet = string.Join("','", set.Select(EscapeQueryValue).ToList());
                    var devicesSet = DocDB.Get<Device.Models.Device>(collectionName, $"select c.id, c.cid,c.AccountId,c.DeviceInfo, c.LicenseRegistry from c where c.cid in('{deviceIdsSet}') and c.AccountId='{EscapeQueryValue(accountId)}'").ToList();
                    devices.AddRange(devicesSet);
                }
            }
            else
            {
                // This single-query branch filters on cid only; only the batched branch above also
                // filters on AccountId.
                string deviceIdsSet = string.Join("','", deviceIds.Select(EscapeQueryValue).ToList());
                var devicesSet = DocDB.Get<Device.Models.Device>(collectionName, $"select c.id, c.cid,c.AccountId,c.DeviceInfo, c.LicenseRegistry from c where c.cid in('{deviceIdsSet}')").ToList();
                devices.AddRange(devicesSet);
            }

            return devices;
        }
        private static string EscapeQueryValue(string value)
        {
            // Backslashes are doubled before quotes are escaped. Doing it the other way would
            // double the backslash just added for a quote. Example: a'b becomes a\'b. A null value
            // yields null.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }
        private static string EscapeQueryValueList(string values)
        {
            if (values == null)
                return null;
            // Splits the joined list back into single ids, escapes each, and rejoins them.
            // Example: "x','y" stays "x','y", while a quote inside an id gets escaped.
            return string.Join("','", values.Split(new[] { "','" }, StringSplitOptions.None).Select(EscapeQueryValue));
        }
    }
}
