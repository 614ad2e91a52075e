/*
 * Works out which sub-device entries changed between an original device and a device state, and
 * sends each kind of change as its own device message through the event hub client. SendtoDevice
 * reduces the three SubDevices dictionaries to key lists and sorts the keys into added, updated
 * and deleted. It then awaits the three send helpers in that order, so up to three messages go out
 * per call. Each message is a fresh device built by BuildDevice from the output device's cid,
 * Region and first operation, carrying only the affected entries and the output SubDevices
 * version. Entries flagged IsDeleted are left out of the current keys and reported separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Component.Models;
using Crestron.Device.Models;
using Crestron.Utilities.Models.ObjectComponents.SubDevices;

namespace Crestron.Utilities.DictionaryComparer
{
    /// <summary>
    /// Holds no state; each call works only on the devices and lists passed in.
    /// </summary>
    class SubDevicesComparer
    {
        /// <summary>
        /// Compares the output device with the device state and the original device
        /// from the emitter to get any new, updated or deleted Key entries from the
        /// Dictionary property list in SubDevices.SubDevices, which are being sent
        /// back to that component (e.g. Zone) with a Merge_Device operation.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            // All three devices must be present; if any is null the call returns without sending
            // anything.
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                var deviceStateSubDevicesDvcLst = deviceState.SubDevices;
                // Key lists hold only entries not flagged deleted, and are empty rather than null
                // when SubDevices or its DeviceList is missing.
                var outputSDDeviceList = GetCurrentEntriesKeys(outputDevice.SubDevices);
                var devicestateSDDeviceList = GetCurrentEntriesKeys(deviceStateSubDevicesDvcLst);
                var originalSubDevicesList = GetCurrentEntriesKeys(originalDevice.SubDevices);

                // Nothing is sent unless the output device has at least one sub-device entry; that
                // entry may itself be flagged deleted, since the raw dictionary count is checked.
                if (outputDevice.SubDevices != null && outputDevice.SubDevices.DeviceList != null && outputDevice.SubDevices.DeviceList.Count > 0)
                {
                    // The union is taken before deleted keys are stripped from the original list,
                    // so it reflects the original and state current keys as first read.
                    var allCurrentEntries = GetUnionOfCurrentKeys(originalSubDevicesList, devicestateSDDeviceList);

                    // This will get all the entries with the IsDeleted property set to true in the deviceState.
                    var deletedEntriesKeys = deviceStateSubDevicesDvcLst?.DeviceList == null || !deviceStateSubDevicesDvcLst.DeviceList.Any() ? new List<string>() :
                    deviceStateSubDevicesDvcLst.DeviceList.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList();

                    // Remove the deleted entries from the collection of entries to make sure
                    // added and updated entries correctly get calculated.
                    if (originalSubDevicesList != null && originalSubDevicesList.Any())
                        if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                            originalSubDevicesList.RemoveAll(x => deletedEntriesKeys.Contains(x));

                    // updatedCurrentKeys stays null when the original list is empty, and
                    // SendUpdatedEntries then sends nothing.
                    List<string> updatedCurrentKeys = null;
                    List<string> addedCurrentKeys;

                    if (originalSubDevicesList != null && originalSubDevicesList.Any())
                    {
                        // Example: state keys [A,B,C] and original [B,D] after removing deleted
                        // keys give added [A,C] and updated [B].
                        addedCurrentKeys = devicestateSDDeviceList.Where(x => !originalSubDevicesList.Contains(x)).ToList();
                        updatedCurrentKeys = devicestateSDDeviceList.Where(x => originalSubDevicesList.Contains(x)).ToList();
                    }
                    else
                        addedCurrentKeys = devicestateSDDeviceList;

                    // The sends run one after another, each awaiting its event hub send before the
                    // next starts; SendNewEntries also appends to originalSubDevicesList.
                    await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceStateSubDevicesDvcLst, outputSDDeviceList, originalSubDevicesList, addedCurrentKeys);
                    await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, originalDevice, log, outputSDDeviceList, updatedCurrentKeys);
                    await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);
                }
            }
        }

        /// <summary>
        /// Sends new keys that have been added to the Dictionary property list on SubDevices.SubDevices to the original emitter e.g. Zone.
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice,
            Device.Models.Device deviceState, ILog log, SubDevices deviceStateSubDevices, List<string> outputStateSubDevicesDvcsKeyList,
            List<string> originalSubDevicesDvcsKeyList, List<string> addedCurrentKeys)
        {
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                // Only keys also present in the output device are sent, in the output list's
                // order; for example output [A,B,C] and added [C,D] yield [C].
                var newCurrentKeyList = outputStateSubDevicesDvcsKeyList.Where(x => addedCurrentKeys.Contains(x)).ToList();
                log.Write($"Sending new keys  for {targetObject} as {Newtonsoft.Json.JsonConvert.SerializeObject(newCurrentKeyList)}", "", "", "", deviceState.cid, "", "", "", "", "",
                   "", null, Log.Severity.Trace, MessageDirection.NA);

                if (newCurrentKeyList != null && newCurrentKeyList.Any())
                {
                    var newCustomSubDevicesDvcs = new SubDevices()
                    {
                        DeviceList = new Dictionary<string, Device.Models.Device>()
                    };

                    var updatedDevice = new Device.Models.Device();
                    // Expects the output device to carry at least one operation; the first one
                    // supplies Operation, TargetObject and DeliveryState for the message.
                    updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.SubDevices = new SubDevices()
                    {
                        DeviceList = new Dictionary<string, Device.Models.Device>(),
                        Version = outputDevice?.SubDevices?.Version
                    };

                    foreach (string newKey in newCurrentKeyList)
                    {
                        // Each sent key is appended to the caller's original key list, so that
                        // list now counts it as known.
                        originalSubDevicesDvcsKeyList.Add(newKey);

                        // The value comes from the device state's dictionary, not from the output
                        // device.
                        var newSubDevicesDvcs = deviceStateSubDevices.DeviceList?.Where(x => x.Key == newKey).Select(y => y.Value).ToList().FirstOrDefault();
                        newCustomSubDevicesDvcs.DeviceList.Add(newKey, newSubDevicesDvcs);
                    }

                    // Keys are unique here because they come from one dictionary's key set, so Add
                    // meets no duplicate.
                    newCustomSubDevicesDvcs.DeviceList.ToList().ForEach(x => updatedDevice.SubDevices.DeviceList.Add(x.Key, x.Value));

                    log.Write($"Added new entries to SubDevices.DeviceList  {Newtonsoft.Json.JsonConvert.SerializeObject(updatedDevice)}", "", "", "", outputDevice.cid, "", "", "", "", "",
                       "", null, Log.Severity.Trace, MessageDirection.NA);

                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Sends the updated Key entries in the Dictionary property
        /// list for SubDevices to the original emitter e.g. Merge_Device operation to Zone.
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice,
            Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log, List<string> outputSubDevicesDvcsKeys,
            List<string> updatedEntriesKeys)
        {
            if (updatedEntriesKeys != null && updatedEntriesKeys.Any())
            {
                // Same filter as for new entries: only updated keys that the output device also
                // holds are considered.
                var modifiedEntriesKeys = outputSubDevicesDvcsKeys.Where(x => updatedEntriesKeys.Contains(x)).ToList();
                log.Write($"Sending updated keys for {targetObject} as {Newtonsoft.Json.JsonConvert.SerializeObject(modifiedEntriesKeys)}", "", "", "", deviceState.cid, "", "", "", "", "",
                    "", null, Log.Severity.Trace, MessageDirection.NA);

                if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                {
                    var newCustomSubDevicesDvcs = new SubDevices()
                    {
                        DeviceList = new Dictionary<string, Device.Models.Device>()
                    };

                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.SubDevices = new SubDevices()
                    {
                        DeviceList = new Dictionary<string, Device.Models.Device>(),
                        Version = outputDevice?.SubDevices?.Version
                    };

                    foreach (string modifiedEntryKey in modifiedEntriesKeys)
                    {
                        // An entry counts as updated only if the original device's dictionary has
                        // the key; otherwise modifiedDevice is null and the filter below drops it.
                        var modifiedDevice = originalDevice?.SubDevices?.DeviceList != null && originalDevice.SubDevices.DeviceList.ContainsKey(modifiedEntryKey) ?
                            originalDevice?.SubDevices?.DeviceList[modifiedEntryKey] : null;

                        // The state's value is sent, not the original's; the original serves only
                        // as an existence check.
                        var updatedEntry = deviceState.SubDevices.DeviceList?.Where(x => x.Key == modifiedEntryKey && modifiedDevice != null).Select(y => y.Value).ToList().FirstOrDefault();

                        if(updatedEntry != null) {
                            newCustomSubDevicesDvcs.DeviceList.Add(modifiedEntryKey, updatedEntry);
                        }
                    }

                    // No message is sent when every candidate key was filtered out.
                    if(newCustomSubDevicesDvcs.DeviceList.Count > 0) {
                      newCustomSubDevicesDvcs.DeviceList.ToList().ForEach(x => updatedDevice.SubDevices.DeviceList.Add(x.Key, x.Value));
                      log.Write($"Sending SubDevices updated Dictionary entry  {Newtonsoft.Json.JsonConvert.SerializeObject(updatedDevice)}", "", "", "", outputDevice.cid, "", "", "", "", "",
                      "", null, Log.Severity.Trace, MessageDirection.NA);

                      await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the deleted entries to targetObject.
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice,
            Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Removes the deleted keys from the union list passed in, changing that list in
                // place.
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.SubDevices = new SubDevices()
                {
                    DeviceList = new Dictionary<string, Device.Models.Device>(),
                    Version = outputDevice?.SubDevices?.Version
                };

                // Each deleted key is sent with an empty Device as its value; unlike new and
                // updated entries, deleted keys are not filtered against the output device's keys.
                deletedEntriesKeys.ForEach(x => updatedDevice.SubDevices.DeviceList.Add(x, new Device.Models.Device()));

                log.Write($"Sending deleted keys for {targetObject} as {Newtonsoft.Json.JsonConvert.SerializeObject(updatedDevice.SubDevices.DeviceList.Keys)}", "", "", "", deviceState.cid, "", "", "", "", "",
                    "", null, Log.Severity.Trace, MessageDirection.NA);

                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Private helper function to build and return a device from the specified deviceState and deviceOperation.
        /// </summary>
        private static Device.Models.Device BuildDevice(Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            // Copies only cid, Region and three fields of the given operation into a new
            // MergeAction with a single operation; callers pass the output device and set
            // SubDevices themselves afterwards.
            var device = new Device.Models.Device
            {
                cid = deviceState.cid,
                Region = deviceState.Region,
                Action = new MergeAction()
                {
                    Operations =
                        new List<DeviceOperation>()
                        {
                            new DeviceOperation()
                            {
                                Operation = deviceOperation.Operation,
                                TargetObject = deviceOperation.TargetObject,
                                DeliveryState = deviceOperation.DeliveryState
                            }
                        }
                }
            };

            return device;
        }


        /// <summary>
        /// Gets the current key entries in subDevicesDictionary.
        /// </summary>
        private static List<string> GetCurrentEntriesKeys(SubDevices subDevices)
        {
           // Keeps keys whose IsDeleted is null or false; for example {A: null, B: false, C: true}
           // gives [A,B].
           return subDevices == null || subDevices.DeviceList == null || !subDevices.DeviceList.Any() ?
                new List<string>() :
                subDevices.DeviceList?.Where(x => x.Value.IsDeleted == null || x.Value.IsDeleted == false)
                .Select(x => x.Key).ToList();
        }

        /// <summary>
        /// Gets the union of the distinctKeyCollection in deviceExistingKeyList and outstandingKeyListlist.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceSubDevicesDvcsList,
           List<string> outstandingSubDevicesDvcsList)
        {
            List<string> allCurrentEntries = null;
            // Union drops duplicates and keeps the first list's order, then appends unseen keys
            // from the second: [A,B] and [B,C] give [A,B,C]. If only one list is non-null it is
            // returned as is, and the result is null when both are null.
            if (deviceSubDevicesDvcsList != null && outstandingSubDevicesDvcsList != null)
                allCurrentEntries = deviceSubDevicesDvcsList.Union(outstandingSubDevicesDvcsList).ToList();
            else if (deviceSubDevicesDvcsList != null)
                allCurrentEntries = deviceSubDevicesDvcsList;
            else if (outstandingSubDevicesDvcsList != null)
                allCurrentEntries = outstandingSubDevicesDvcsList;

            return allCurrentEntries;
        }
    }
}
