/*
 * Compares the RemoteWebConnectionV2 remote-device dictionaries of three Device snapshots (an
 * output device, a device state and an original device) and sends the differences as separate
 * Device messages through an IEventHubClient. SendtoDevice builds key lists of live entries, sorts
 * the device state's keys into added, updated and deleted against the original, then calls the
 * three Send helpers in that order. Each helper builds a fresh Device with BuildDevice, copying
 * cid, Region and the output device's first operation. It fills that Device's RemoteDevices with
 * only its own subset, logs it and awaits one Send. Key lists are plain List<string> instances
 * passed between these methods and changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Device.Models;
using Crestron.Component.Models;
using Crestron.Utilities.Models.ObjectComponents.RemoteWebConnectionV2;
using Newtonsoft.Json;

namespace Crestron.Utilities.DictionaryComparer
{
    /// <summary>
    /// Holds no fields and every helper is static, so an instance carries no state between calls.
    /// </summary>
    class RemoteWebConnectionV2Comparer
    {
        /// <summary>
        /// Does nothing unless all three devices are non-null and the output device has at least
        /// one remote device. Worked case: original live {a,b}; device state holds a (IsDeleted
        /// true), b and c; output live {b,c}. Then the union is {a,b,c}, deletions are {a},
        /// original becomes {b}, added is {c} and updated is {b}. That gives three messages: c as
        /// new, b as updated and a as deleted.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                var deviceStateRemoteWebConnectionV2DvcLst = deviceState.RemoteWebConnectionV2;
                // The output keys later act as a filter: an added or updated key is sent only if
                // it is also live in the output device.
                var outputSDDeviceList = GetCurrentEntriesKeys(outputDevice.RemoteWebConnectionV2);
                var devicestateSDDeviceList = GetCurrentEntriesKeys(deviceStateRemoteWebConnectionV2DvcLst);
                var originalRemoteWebConnectionV2List = GetCurrentEntriesKeys(originalDevice.RemoteWebConnectionV2);
                // Counts all output entries, including those marked deleted, so a non-empty
                // dictionary whose entries are all deleted still proceeds.
                if (outputDevice.RemoteWebConnectionV2 != null && outputDevice.RemoteWebConnectionV2.RemoteDevices != null && outputDevice.RemoteWebConnectionV2.RemoteDevices.Count > 0)
                {
                    // Union keeps first-seen order and drops duplicates; the result is handed to
                    // SendDeletedEntries, which removes the deleted keys from it.
                    var allCurrentEntries = GetUnionOfCurrentKeys(originalRemoteWebConnectionV2List, devicestateSDDeviceList);
                    // Deletions come only from the device state: keys whose IsDeleted is exactly
                    // true. An absent or empty dictionary gives an empty list.
                    var deletedEntriesKeys = (deviceStateRemoteWebConnectionV2DvcLst?.RemoteDevices != null && deviceStateRemoteWebConnectionV2DvcLst.RemoteDevices.Any()) ? deviceStateRemoteWebConnectionV2DvcLst.RemoteDevices?.Where(x => x.Value.IsDeleted == true)?.Select(x => x.Key)?.ToList() : new List<string>();
                    // Drops keys the device state marks deleted from the original list; if that
                    // empties it, every live device-state key is treated as added below.
                    if (originalRemoteWebConnectionV2List != null && originalRemoteWebConnectionV2List.Any())
                        if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                            originalRemoteWebConnectionV2List.RemoveAll(x => deletedEntriesKeys.Contains(x));

                    List<string> updatedCurrentKeys = null, addedCurrentKeys;
                    // A key live in the device state is new when the original list lacks it and
                    // updated when it has it. With an empty original list, updatedCurrentKeys
                    // stays null and SendUpdatedEntries does nothing.
                    if (originalRemoteWebConnectionV2List != null && originalRemoteWebConnectionV2List.Any())
                    {
                        addedCurrentKeys = devicestateSDDeviceList.Where(x => !originalRemoteWebConnectionV2List.Contains(x)).ToList();
                        updatedCurrentKeys = devicestateSDDeviceList.Where(x => originalRemoteWebConnectionV2List.Contains(x)).ToList();
                    }
                    else
                        addedCurrentKeys = devicestateSDDeviceList;

                    // The three sends run one after another, each awaited, in the order new,
                    // updated, deleted; each is skipped when its key list is null or empty.
                    await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceStateRemoteWebConnectionV2DvcLst, outputSDDeviceList, originalRemoteWebConnectionV2List, addedCurrentKeys);
                    await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, originalDevice, log, outputSDDeviceList, updatedCurrentKeys);
                    await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);
                }
            }
        }

        /// <summary>
        /// Sends one message holding the device-state value of every added key that is also live in
        /// the output device.
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice,
            Device.Models.Device deviceState, ILog log, RemoteWebConnectionV2 deviceStateRemoteWebConnectionV2, List<string> outputStateRemoteWebConnectionV2DvcsKeyList,
            List<string> originalRemoteWebConnectionV2DvcsKeyList, List<string> addedCurrentKeys)
        {
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                // The resulting order follows the output device's key order, not the order of the
                // added list.
                var newCurrentKeyList = outputStateRemoteWebConnectionV2DvcsKeyList.Where(x => addedCurrentKeys.Contains(x)).ToList();
                log.Write($"Sending new keys  for {targetObject} as {JsonConvert.SerializeObject(newCurrentKeyList)}", "", "", "", deviceState.cid, severity: Log.Severity.Trace);
                if (newCurrentKeyList != null && newCurrentKeyList.Any())
                {
                    var newCustomRemoteWebConnectionV2Dvcs = new RemoteWebConnectionV2
                    {
                        RemoteDevices = new Dictionary<string, RemoteDevices>()
                    };
                    var updatedDevice = new Device.Models.Device();
                    // Needs outputDevice.Action with at least one operation; only the first one is
                    // copied.
                    updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.RemoteWebConnectionV2 = new RemoteWebConnectionV2
                    {
                        RemoteDevices = new Dictionary<string, RemoteDevices>()
                    };
                    foreach (var newKey in newCurrentKeyList)
                    {
                        // Appends the key to the list owned by SendtoDevice, so after this call
                        // that list also holds the new keys.
                        originalRemoteWebConnectionV2DvcsKeyList.Add(newKey);
                        // The key came from the device state's live key list, so its device-state
                        // value is what gets sent.
                        var newRemoteWebConnectionV2Dvcs = deviceStateRemoteWebConnectionV2.RemoteDevices?.Where(x => x.Key == newKey).Select(y => y.Value).ToList()?.FirstOrDefault();
                        newCustomRemoteWebConnectionV2Dvcs.RemoteDevices.Add(newKey, newRemoteWebConnectionV2Dvcs);
                    }
                    // Dictionary.Add throws on a duplicate key; none can occur because the keys
                    // were taken from a dictionary.
                    newCustomRemoteWebConnectionV2Dvcs.RemoteDevices.ToList().ForEach(x => updatedDevice.RemoteWebConnectionV2.RemoteDevices.Add(x.Key, x.Value));
                    log.Write($"Added new entries to RemoteWebConnectionV2.DeviceList  {JsonConvert.SerializeObject(updatedDevice)}", "", "", "", outputDevice.cid, severity: Log.Severity.Trace);
                    // Routed by the Region and cid copied from the output device.
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Sends one message with the device-state values of keys that are live in the original,
        /// the device state and the output device.
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice,
            Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log, List<string> outputRemoteWebConnectionV2DvcsKeys,
            List<string> updatedEntriesKeys)
        {
            if (updatedEntriesKeys != null && updatedEntriesKeys.Any())
            {
                // Same output-key filter as for new entries.
                var modifiedEntriesKeys = outputRemoteWebConnectionV2DvcsKeys.Where(x => updatedEntriesKeys.Contains(x)).ToList();
                log.Write($"Sending updated keys for {targetObject} as" +
                    $" {JsonConvert.SerializeObject(modifiedEntriesKeys)}", "", "", "", deviceState.cid, severity: Log.Severity.Trace);
                if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                {
                    var newCustomRemoteWebConnectionV2Dvcs = new RemoteWebConnectionV2
                    {
                        RemoteDevices = new Dictionary<string, RemoteDevices>()
                    };
                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.RemoteWebConnectionV2 = new RemoteWebConnectionV2
                    {
                        RemoteDevices = new Dictionary<string, RemoteDevices>()
                    };
                    foreach (var modifiedEntryKey in modifiedEntriesKeys)
                    {
                        // Looks up the original entry only to check that the key exists there with
                        // a non-null value.
                        var modifiedDevice = (originalDevice?.RemoteWebConnectionV2?.RemoteDevices != null && originalDevice.RemoteWebConnectionV2.RemoteDevices.ContainsKey(modifiedEntryKey)) ? originalDevice?.RemoteWebConnectionV2?.RemoteDevices[modifiedEntryKey] : null;
                        // deviceState.RemoteWebConnectionV2 is non-null here because the updated
                        // keys come from its live key list. The device-state value is taken, not
                        // the original one, and only when the original entry was found.
                        var updatedEntry = deviceState.RemoteWebConnectionV2.RemoteDevices?.Where(x => x.Key == modifiedEntryKey && modifiedDevice != null)?.Select(y => y.Value)?.ToList()?.FirstOrDefault();
                        if (updatedEntry != null)
                        {
                            newCustomRemoteWebConnectionV2Dvcs.RemoteDevices.Add(modifiedEntryKey, updatedEntry);
                        }
                    }
                    // If every candidate was dropped, no message is sent.
                    if (newCustomRemoteWebConnectionV2Dvcs.RemoteDevices.Count > 0)
                    {
                        newCustomRemoteWebConnectionV2Dvcs.RemoteDevices.ToList().ForEach(x => updatedDevice.RemoteWebConnectionV2.RemoteDevices.Add(x.Key, x.Value));
                        log.Write($"Sending RemoteWebConnectionV2 updated Dictionary entry  {JsonConvert.SerializeObject(updatedDevice)}", "", "", "", outputDevice.cid, severity: Log.Severity.Trace);
                        await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                    }
                }
            }
        }
        /// <summary>
        /// Sends one message whose RemoteDevices maps each deleted key to a new, empty
        /// RemoteDevices object rather than to the device-state entry.
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Changes the union list passed in from SendtoDevice in place.
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.RemoteWebConnectionV2 = new RemoteWebConnectionV2
                {
                    RemoteDevices = new Dictionary<string, RemoteDevices>()
                };
                deletedEntriesKeys.ForEach(x => updatedDevice.RemoteWebConnectionV2.RemoteDevices.Add(x, new RemoteDevices()));
                log.Write($"Sending deleted keys for {targetObject} as" +
                    $" {JsonConvert.SerializeObject(updatedDevice.RemoteWebConnectionV2.RemoteDevices.Keys)}", "", "", "", deviceState.cid, severity: Log.Severity.Trace);
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }
        /// <summary>
        /// Creates a new Device carrying only cid, Region and a MergeAction with one operation.
        /// Every call site here passes the output device, then sets RemoteWebConnectionV2 on the
        /// result.
        /// </summary>
        private static Device.Models.Device BuildDevice(Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            var remoteWebConnectionV2DvcsUpdate = new Device.Models.Device
            {
                cid = deviceState.cid,
                Region = deviceState.Region,
                Action = new MergeAction
                {
                    Operations = new List<DeviceOperation>
                    {
                        new DeviceOperation
                        {
                          // Only Operation, TargetObject and DeliveryState are copied from the
                          // source operation.
                          Operation = deviceOperation.Operation,
                          TargetObject = deviceOperation.TargetObject,
                          DeliveryState = deviceOperation.DeliveryState
                        }
                    }
                }
            };
            return remoteWebConnectionV2DvcsUpdate;
        }
        /// <summary>
        /// Returns keys of entries whose IsDeleted is null or false, in dictionary order. A null
        /// section, null dictionary or empty dictionary gives a new empty list, never null.
        /// </summary>
        private static List<string> GetCurrentEntriesKeys(RemoteWebConnectionV2 remoteWebConnectionV2)
        {
            var remoteWebConnectionV2Dvcs = remoteWebConnectionV2 == null || remoteWebConnectionV2.RemoteDevices == null || !remoteWebConnectionV2.RemoteDevices.Any() ? new List<string>() :
                remoteWebConnectionV2.RemoteDevices?.Where(x => x.Value.IsDeleted == null || x.Value.IsDeleted == false)?.Select(x => x.Key)?.ToList();
            return remoteWebConnectionV2Dvcs;
        }
        /// <summary>
        /// Returns the union when both lists exist; otherwise it returns the non-null list itself
        /// rather than a copy, or null when both are null. Example: {a,b} and {b,c} give {a,b,c}.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceRemoteWebConnectionV2DvcsList, List<string> outstandingRemoteWebConnectionV2DvcsList)
        {
            List<string> remoteWebConnectionV2DvcsKeys = null;
            if (deviceRemoteWebConnectionV2DvcsList != null && outstandingRemoteWebConnectionV2DvcsList != null)
                remoteWebConnectionV2DvcsKeys = deviceRemoteWebConnectionV2DvcsList.Union(outstandingRemoteWebConnectionV2DvcsList).ToList();
            else if (deviceRemoteWebConnectionV2DvcsList != null)
                remoteWebConnectionV2DvcsKeys = deviceRemoteWebConnectionV2DvcsList;
            else if (outstandingRemoteWebConnectionV2DvcsList != null)
                remoteWebConnectionV2DvcsKeys = outstandingRemoteWebConnectionV2DvcsList;
            return remoteWebConnectionV2DvcsKeys;
        }
    }
}
