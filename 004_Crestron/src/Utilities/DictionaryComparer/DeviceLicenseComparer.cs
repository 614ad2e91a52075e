/*
 * Compares a device's license dictionary across three snapshots (output, current state and
 * original) and sends the differences to an event hub. SendtoDevice sorts state license keys into
 * added, updated and deleted, then calls the three Send methods in that order. Each Send method
 * builds a fresh device through BuildDevice, fills only the keys it handles, logs it and sends it.
 * Every message copies cid, Region, the first operation and the license Version from the output
 * device, so that device needs an Action with at least one operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Crestron.Component.Models;
using Crestron.Device.Models;

namespace Crestron.Utilities.DictionaryComparer
{
    /// <summary>
    /// Holds no fields; all state moves between methods through parameters and key lists.
    /// </summary>
    internal class DeviceLicenseComparer
    {
        /// <summary>
        /// Does nothing unless all three devices are non-null and the output device has at least
        /// one license. Example: original live keys [A,B], state live keys [B,C], state marks A
        /// deleted. Then original becomes [B], added is [C], updated is [B] and deleted is [A].
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                // The three key lists hold only live keys, meaning IsDeleted is null or false.
                DeviceLicense deviceStateDeviceLicenseLst = deviceState.DeviceLicense;
                var outputSDLicenses = GetCurrentEntriesKeys(outputDevice.DeviceLicense);
                List<string> devicestateSDLicenses = GetCurrentEntriesKeys(deviceStateDeviceLicenseLst);
                List<string> originalDeviceLicenseList = GetCurrentEntriesKeys(originalDevice.DeviceLicense);

                if ((outputDevice.DeviceLicense != null) && (outputDevice.DeviceLicense.Licenses != null && outputDevice.DeviceLicense.Licenses.Count > 0))
                {
                    // Taken before the deleted keys are removed from the original list, so a key
                    // still live in the original but deleted in the state stays in this union.
                    var allCurrentEntries = GetUnionOfCurrentKeys(originalDeviceLicenseList, devicestateSDLicenses);
                    // Deleted keys come only from the state snapshot, where IsDeleted is true. An
                    // empty or missing state dictionary gives an empty list.
                    var deletedEntriesKeys = deviceStateDeviceLicenseLst?.Licenses == null || !deviceStateDeviceLicenseLst.Licenses.Any() ? new List<string>() : deviceStateDeviceLicenseLst.Licenses?.Where(x => x.Value.IsDeleted == true).Select(x => x.Key)?.ToList();
                    // Removing deleted keys keeps a key deleted in the state from counting as an
                    // update.
                    if (originalDeviceLicenseList != null && originalDeviceLicenseList.Any())
                        if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                            originalDeviceLicenseList.RemoveAll(x => deletedEntriesKeys.Contains(x));

                    List<string> updatedCurrentKeys = null;
                    List<string> addedCurrentKeys;
                    // With no original keys left, every state key counts as added and
                    // updatedCurrentKeys stays null, so SendUpdatedEntries sends nothing.
                    if (originalDeviceLicenseList != null && originalDeviceLicenseList.Any())
                    {
                        addedCurrentKeys = devicestateSDLicenses.Where(x => !originalDeviceLicenseList.Contains(x)).ToList();
                        updatedCurrentKeys = devicestateSDLicenses.Where(x => originalDeviceLicenseList.Contains(x)).ToList();
                    }
                    else
                        addedCurrentKeys = devicestateSDLicenses;

                    // SendNewEntries appends the keys it sends to originalDeviceLicenseList. The
                    // updated keys were already computed above, so they are not affected.
                    await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceStateDeviceLicenseLst, outputSDLicenses, originalDeviceLicenseList, addedCurrentKeys);
                    await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, originalDevice, log, outputSDLicenses, updatedCurrentKeys);
                    await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);
                }
            }
        }

        /// <summary>
        /// Sends only added keys that are also live in the output device. Their values come from
        /// the state snapshot, not from the output.
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, DeviceLicense deviceStateDeviceLicense, List<string> outputStateDeviceLicenseDvcsKeyList, List<string> originalDeviceLicenseDvcsKeyList, List<string> addedCurrentKeys)
        {
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                // Keeps the output device's key order. For example, added [C,D] with output keys
                // [A,C] gives [C], and D is not sent.
                List<string> newCurrentKeyList = outputStateDeviceLicenseDvcsKeyList.Where(x => addedCurrentKeys.Contains(x)).ToList(); //added keys to the outputdevice
                log.Write($"Sending new keys  for {targetObject} as " + JsonConvert.SerializeObject(newCurrentKeyList), "", "", "", deviceState.cid, severity: Log.Severity.Trace);
                if (newCurrentKeyList != null && newCurrentKeyList.Any())
                {
                    var newCustomDeviceLicenseDvcs = new DeviceLicense { Licenses = new Dictionary<string, LincenseObject>() };
                    var updatedDevice = new Device.Models.Device();

                    // Dereferences Action.Operations[0] on the output device, so it throws if that
                    // device has no operations.
                    updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.DeviceLicense = new DeviceLicense { Licenses = new Dictionary<string, LincenseObject>(), Version = outputDevice?.DeviceLicense?.Version };
                    foreach (string newKey in newCurrentKeyList)
                    {
                        // Mutates the caller's original key list.
                        originalDeviceLicenseDvcsKeyList.Add(newKey);
                        // Each key here came from the state's live keys, so the lookup finds an
                        // entry. Dictionary.Add below would throw on a repeated key, but the keys
                        // come from a dictionary and so are unique.
                        var newDeviceLicenseDvcs = deviceStateDeviceLicense.Licenses?.Where(x => x.Key == newKey).Select(y => y.Value).ToList().FirstOrDefault();
                        newCustomDeviceLicenseDvcs.Licenses.Add(newKey, newDeviceLicenseDvcs);
                    }
                    // The entries are collected in a separate dictionary and then copied into the
                    // message's dictionary.
                    newCustomDeviceLicenseDvcs.Licenses.ToList().ForEach(x => updatedDevice.DeviceLicense.Licenses.Add(x.Key, x.Value));
                    log.Write($"Added new entries to DeviceLicense.Licenses  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, severity: Log.Severity.Trace);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Sends the state value for keys present in the original, in the state and live in the
        /// output. It sends nothing if no such entry is found.
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log, List<string> outputDeviceLicenseDvcsKeys, List<string> updatedEntriesKeys)
        {
            if (updatedEntriesKeys != null && updatedEntriesKeys.Any())
            {
                // Filters and orders by the output device's keys, as in SendNewEntries.
                List<string> modifiedEntriesKeys = outputDeviceLicenseDvcsKeys.Where(x => updatedEntriesKeys.Contains(x)).ToList(); //updated keys to the outputdevice list
                log.Write($"Sending updated keys for {targetObject} as " + JsonConvert.SerializeObject(modifiedEntriesKeys), "", "", "", deviceState.cid, severity: Log.Severity.Trace);

                if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                {
                    var newCustomDeviceLicenseDvcs = new DeviceLicense { Licenses = new Dictionary<string, LincenseObject>() };
                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.DeviceLicense = new DeviceLicense { Licenses = new Dictionary<string, LincenseObject>(), Version = outputDevice?.DeviceLicense?.Version };
                    foreach (string modifiedEntryKey in modifiedEntriesKeys)
                    {
                        // Null when the original dictionary lacks the key or holds null for it. A
                        // null here filters the key out in the next lookup.
                        LincenseObject modifiedDevice = originalDevice?.DeviceLicense?.Licenses != null && originalDevice.DeviceLicense.Licenses.ContainsKey(modifiedEntryKey) ? originalDevice?.DeviceLicense?.Licenses[modifiedEntryKey] : null;
                        // Evaluates the modifiedDevice condition inside the Where, so a null
                        // original entry yields null and the key is skipped.
                        var updatedEntry = deviceState.DeviceLicense.Licenses?.Where(x => x.Key == modifiedEntryKey && modifiedDevice != null).Select(y => y.Value)?.ToList()?.FirstOrDefault();

                        if (updatedEntry != null)
                        {
                            newCustomDeviceLicenseDvcs.Licenses.Add(modifiedEntryKey, updatedEntry);
                        }
                    }
                    // The device is sent only if at least one key survived, unlike the deleted
                    // path.
                    if (newCustomDeviceLicenseDvcs.Licenses.Count > 0)
                    {
                        newCustomDeviceLicenseDvcs.Licenses.ToList().ForEach(x => updatedDevice.DeviceLicense.Licenses.Add(x.Key, x.Value));
                        log.Write($"Sending DeviceLicense updated Dictionary entry  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, severity: Log.Severity.Trace);
                        await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Sends every deleted key with an empty LincenseObject as its value. Unlike the other
        /// paths, it does not check the keys against the output device.
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Mutates the union list passed in by SendtoDevice.
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.DeviceLicense = new DeviceLicense { Licenses = new Dictionary<string, LincenseObject>(), Version = outputDevice?.DeviceLicense?.Version };
                // Keys come from a dictionary, so Add cannot meet a duplicate here.
                deletedEntriesKeys.ForEach(x => updatedDevice.DeviceLicense.Licenses.Add(x, new LincenseObject()));
                log.Write($"Sending deleted keys for {targetObject} as " + JsonConvert.SerializeObject(updatedDevice.DeviceLicense.Licenses.Keys), "", "", "", deviceState.cid, severity: Log.Severity.Trace);
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        #region Helper methods
        /// <summary>
        /// Builds a new device carrying only cid, Region and a single copied operation. License
        /// data is set by the caller afterwards.
        /// </summary>
        private static Crestron.Device.Models.Device BuildDevice(Crestron.Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            var requestDevice = new Crestron.Device.Models.Device
            {
                cid = deviceState.cid,
                Region = deviceState.Region,
                Action = new MergeAction
                {
                    Operations = new List<DeviceOperation>
                    {
                        new DeviceOperation {Operation = deviceOperation.Operation, TargetObject = deviceOperation.TargetObject, DeliveryState = (deviceOperation.DeliveryState)}
                    }
                }
            };
            return requestDevice;
        }

        private static List<string> GetCurrentEntriesKeys(DeviceLicense DeviceLicense)
        {
            // Returns an empty list, never null, for a null license object, a null dictionary or
            // an empty dictionary. Otherwise it returns the keys whose IsDeleted is null or false.
            return DeviceLicense == null || DeviceLicense.Licenses == null || !DeviceLicense.Licenses.Any() ? new List<string>() : DeviceLicense.Licenses?.Where(x => x.Value.IsDeleted == null || x.Value.IsDeleted == false).Select(x => x.Key)?.ToList();
        }
        /// <summary>
        /// Takes two keylists and returns the union of the lists
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceDeviceLicenseDvcsList, List<string> outstandingDeviceLicenseDvcsList)
        {
            // Returns null only when both lists are null.
            List<string> allCurrentEntries = null;
            // Union drops duplicates and keeps first-seen order: [A,B] with [B,C] gives [A,B,C].
            if (deviceDeviceLicenseDvcsList != null && outstandingDeviceLicenseDvcsList != null)
                allCurrentEntries = deviceDeviceLicenseDvcsList.Union(outstandingDeviceLicenseDvcsList).ToList();
            else if (deviceDeviceLicenseDvcsList != null)
                allCurrentEntries = deviceDeviceLicenseDvcsList;
            else if (outstandingDeviceLicenseDvcsList != null)
                allCurrentEntries = outstandingDeviceLicenseDvcsList;
            // When only one list is non-null, that same list instance is returned, so later
            // RemoveAll calls change the caller's list.
            return allCurrentEntries;
        }
        #endregion
    }
}
