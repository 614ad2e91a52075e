/*
 * Turns the differences between three copies of a device's SNMP configuration into separate
 * messages sent through an event hub client. The three copies are the output document, the
 * device-state snapshot and the original. SendtoDevice builds key lists of non-deleted manager
 * entries and splits the device-state keys into added and updated ones against the original. It
 * also collects the keys flagged deleted, then awaits SendNewEntries, SendUpdatedEntries and
 * SendDeletedEntries in that order. Each of these builds a fresh Device through BuildDevice from
 * the output device's first operation. The original key list is shared and changed in place:
 * deleted keys are removed from it and SendNewEntries appends the keys it sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Component.Models;
using Crestron.Device.Models;
using Crestron.Utilities.Models.ObjectComponents.SnmpConfiguration;
using Newtonsoft.Json;

namespace Crestron.Utilities.DictionaryComparer
{
    using Device = Crestron.Device.Models.Device;

    /// <summary>
    /// Has no fields, so each call works only on its arguments and the key lists it builds along
    /// the way.
    /// </summary>
    class SnmpConfigurationComparer
    {
        /// <summary>
        /// Does nothing unless all three devices are non-null. Otherwise it can send up to four
        /// messages: new entries, updated entries, deleted keys and the whole output device. Each
        /// send is awaited before the next starts.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient,
                                       Device outputDevice, Device deviceState, Device originalDevice, ILog log)
        {
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                #region Fetching data from Snapshot(devicestate),Original, Output Documents for SnmpConfiguration.Managers
                // The raw device-state configuration is kept because the deleted keys and the
                // entry values must be read from it, while the key lists below drop deleted
                // entries.
                var deviceStateSnmpManagers = deviceState.SnmpConfiguration;
                // GetCurrentEntriesKeys never returns null here: it returns an empty list when the
                // configuration or its Managers dictionary is missing or empty.
                var outputMangersList = GetCurrentEntriesKeys(outputDevice.SnmpConfiguration);
                var devicestateSnmpConfigurationList = GetCurrentEntriesKeys(deviceStateSnmpManagers);

                var originalSnmpConfigurationList = GetCurrentEntriesKeys(originalDevice.SnmpConfiguration);
                #endregion
                if (outputDevice.SnmpConfiguration != null)
                {
                    #region Step-6,Step-7, Create Emty Dictionary entry command and send to DE
                    // With no output managers the per-entry diff is skipped entirely, and only the
                    // flag-based send further down can happen.
                    if (outputDevice.SnmpConfiguration.Managers!=null && outputDevice.SnmpConfiguration.Managers.Count > 0)
                    {
                        // Both inputs are non-null lists, so this is a new list. It is taken
                        // before deleted keys are trimmed from the original list, and
                        // SendDeletedEntries later removes the deleted keys from it.
                        var allCurrentEntries = GetUnionOfCurrentKeys(originalSnmpConfigurationList, devicestateSnmpConfigurationList);

                        // Only entries with IsDeleted equal to true count as deleted; false or
                        // null entries are treated as current.
                        var deletedEntriesKeys =
                            (deviceStateSnmpManagers?.Managers == null ||
                             !deviceStateSnmpManagers.Managers.Any())
                                ? new List<string>()
                                : deviceStateSnmpManagers.Managers?.Where(x => x.Value.IsDeleted == true)
                                    .Select(x => x.Key).ToList();

                        //Remove deleted entry keys from  original keys
                        if (originalSnmpConfigurationList != null && originalSnmpConfigurationList.Any())
                            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                                originalSnmpConfigurationList.RemoveAll(x => deletedEntriesKeys.Contains(x));


                        // Stays null when the original has no current keys, which makes
                        // SendUpdatedEntries skip its work.
                        List<string> updatedCurrentKeys = null;

                        List<string> addedCurrentKeys;
                        // Example: original {a,b} and device state {b,c} give added {c} and
                        // updated {b}. When the original is empty, every device-state key counts
                        // as added, and the same list instance is reused.
                        if (originalSnmpConfigurationList != null && originalSnmpConfigurationList.Any())
                        {
                            addedCurrentKeys = devicestateSnmpConfigurationList
                                        .Where(x => !originalSnmpConfigurationList.Contains(x)).ToList();
                            updatedCurrentKeys = devicestateSnmpConfigurationList
                                    .Where(x => originalSnmpConfigurationList.Contains(x)).ToList();
                        }
                        else
                            addedCurrentKeys = devicestateSnmpConfigurationList;


                        // The original key list is passed in so SendNewEntries can append each key
                        // it sends.
                        await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState,
                                             log, deviceStateSnmpManagers, outputMangersList,originalSnmpConfigurationList, addedCurrentKeys);
                        await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, originalDevice,
                                                 log, outputMangersList, updatedCurrentKeys);
                        await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log,
                                                 allCurrentEntries, deletedEntriesKeys);
                    }

                    #endregion
                }
                
                #region CleanBlock toggle for Output Doc SnmpConfiguration settings. Device's SnmpsConfiguration setting will be overwritten
                //When snmp configurations is empty,it should overwrite in target DE
                if (outputDevice.SnmpConfiguration != null &&
                    (outputDevice.SnmpConfiguration.IsEnabled != null || outputDevice.SnmpConfiguration.IsAllowAllManagersEnabled != null ||
                     outputDevice.SnmpConfiguration.IsTrapSupportEnabled != null))
                {
                    // Sent whenever any of the three flags is non-null, even if per-entry messages
                    // were already sent. The whole output device, including its own Managers
                    // dictionary, goes in this message.
                    await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                }
                #endregion
            }
        }

        /// <summary>
        /// Sends new entries to device if there are any
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient,
                                                Device outputDevice, Device deviceState, ILog log,SnmpConfiguration deviceStateSnmpConfiguration,
                                                List<string> outputSnmpManagersKeyList,  List<string> originalSnmpManagersKeyList,List<string> addedCurrentKeys)
        {
            // Skips everything, including the log line, when no keys were added.
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                #region Fetch deviceStateSnmpCofiguration entries for new keys and add them to outputdevice snmpconfiguration dictionary and send to DE
                // Sends only keys that also exist as non-deleted entries in the output, in the
                // output's order. Example: added {c,d} and output {a,c} give {c}.
                var newCurrentKeyList = outputSnmpManagersKeyList
                                .Where(x => addedCurrentKeys.Contains(x)).ToList();

                log.Write($"Sending new keys  for {targetObject} as {JsonConvert.SerializeObject(newCurrentKeyList)}",
                          "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                if (newCurrentKeyList != null && newCurrentKeyList.Any())
                {
                    var newCustomSnmpManagers = new SnmpConfiguration() { Managers = new Dictionary<string, Managers>() };

                    var updatedDevice = new Device();
                    // Needs outputDevice.Action with at least one operation, or the index throws.
                    updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    // Managers starts empty, and only the version is copied from the output
                    // configuration.
                    updatedDevice.SnmpConfiguration = new SnmpConfiguration()
                    {
                        Managers = new Dictionary<string, Managers>(),
                        Version =outputDevice?.SnmpConfiguration?.Version
                    };

                    foreach (var newKey in newCurrentKeyList)
                    {
                        // Changes the caller's original key list.
                        originalSnmpManagersKeyList.Add(newKey);
                        // The value comes from the device-state snapshot, not from the output
                        // document. It is null if the device-state dictionary is missing.
                        var newSnmpManagers=deviceStateSnmpConfiguration.Managers?.Where(x => x.Key == newKey)
                                .Select(y => y.Value).ToList().FirstOrDefault();
                        newCustomSnmpManagers.Managers.Add(newKey, newSnmpManagers);
                    }
                    // All new keys travel together in one message.
                    newCustomSnmpManagers.Managers.ToList().ForEach(x => updatedDevice.SnmpConfiguration.Managers.Add(x.Key, x.Value));

                    log.Write($"Added new entries to SnmpConfiguration.Managers  {JsonConvert.SerializeObject(updatedDevice)}",
                              "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
                #endregion
            }
        }


        /// <summary>
        /// Sends modified entries to device if there are any
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient,
                                                Device outputDevice, Device deviceState,Device originalDevice, ILog log,
                                           List<string> outputSnmpManagersKeys, List<string> updatedEntriesKeys)
        {
            if (updatedEntriesKeys != null && updatedEntriesKeys.Any())
            {
                #region Fetch deviceStateSnmpCofiguration entries for updated keys and add them to outputdevice snmpconfiguration dictionary and send to DE
                // Same intersection with the output keys as for new entries, so updated keys
                // missing from the output are not sent.
                var modifiedEntriesKeys = outputSnmpManagersKeys
                                .Where(x => updatedEntriesKeys.Contains(x)).ToList();
                log.Write($"Sending updated keys for {targetObject} as {JsonConvert.SerializeObject(modifiedEntriesKeys)}",
                          "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                {
                    var newCustomSnmpMangers = new SnmpConfiguration() { Managers = new Dictionary<string, Managers>()};

                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.SnmpConfiguration = new SnmpConfiguration()
                    {
                        Managers = new Dictionary<string, Managers>(),
                        Version = outputDevice?.SnmpConfiguration?.Version
                    };

                    foreach (var modifiedEntryKey in modifiedEntriesKeys)
                    {
                        // The original entry is used only as an existence test in the filter
                        // below; its value is never sent.
                        Managers modifiedDevice = (originalDevice?.SnmpConfiguration?.Managers!= null 
                            && originalDevice.SnmpConfiguration.Managers.ContainsKey(modifiedEntryKey))
                                                    ? originalDevice?.SnmpConfiguration?.Managers[modifiedEntryKey]
                                                    : null;

                        // Returns null when the original lacks the key, so that key is dropped.
                        // Otherwise it returns the device-state value.
                        var updatedEntry= deviceState.SnmpConfiguration.Managers?.Where(x => x.Key == modifiedEntryKey && modifiedDevice != null)
                                .Select(y => y.Value).ToList().FirstOrDefault();
                        if (updatedEntry != null)
                        {
                            newCustomSnmpMangers.Managers.Add(modifiedEntryKey, updatedEntry);
                        }
                    }

                    // No message is sent when every candidate key was dropped.
                    if (newCustomSnmpMangers.Managers.Count > 0)
                    {

                        newCustomSnmpMangers.Managers.ToList().ForEach(x => updatedDevice.SnmpConfiguration.Managers.Add(x.Key, x.Value));

                        log.Write($"Sending SnmpConfiguration updated Dictionary entry  {JsonConvert.SerializeObject(updatedDevice)}",
                                  "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                        await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// sends deleted entry keys to device
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient,
                                                     Device outputDevice, Device deviceState, ILog log,
                                                     List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Changes the union list built by the caller.
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));

                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.SnmpConfiguration = new SnmpConfiguration()
                {
                    Managers = new Dictionary<string, Managers>(),
                    Version = outputDevice?.SnmpConfiguration?.Version
                };
                // Each deleted key is carried with a newly constructed Managers value, so the
                // message holds just the keys with default entry values.
                deletedEntriesKeys.ForEach(x => updatedDevice.SnmpConfiguration.Managers.Add(x, new Managers()));
                log.Write($"Sending deleted keys for {targetObject} as {JsonConvert.SerializeObject(updatedDevice.SnmpConfiguration.Managers.Keys)}",
                          "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Builds the device model
        /// </summary>
        private static Device BuildDevice(Device deviceState, DeviceOperation deviceOperation)
        {
            // Copies only cid, Region and the operation's Operation, TargetObject and
            // DeliveryState; the configuration is set by the caller. Callers here pass the output
            // device as the first argument.
            var newDevice = new Device()
            {
                cid = deviceState.cid,
                Region = deviceState.Region,
                Action = new MergeAction()
                {
                    Operations = new List<DeviceOperation>()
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
            return newDevice;
        }

        private static List<string> GetCurrentEntriesKeys(SnmpConfiguration snmpConfiguration)
        {
            // Example: {a: IsDeleted null, b: false, c: true} gives [a,b] in dictionary order.
            var snmpconfigKeyList = (snmpConfiguration == null ||
                               snmpConfiguration.Managers == null ||
                               !snmpConfiguration.Managers.Any())
                                ? new List<string>()
                                : snmpConfiguration.Managers?.Where(x => x.Value.IsDeleted == false || x.Value.IsDeleted==null)
                                    .Select(x => x.Key).ToList();
            return snmpconfigKeyList;
        }

        private static List<string> GetUnionOfCurrentKeys(List<string> deviceSnmpMangersList, List<string> outstandingSnmpManagersList)
        {
            List<string> allCurrentEntries = null;
            // Union drops duplicates and keeps first-list order, so [a,b] with [b,c] gives
            // [a,b,c]. When only one list is non-null, that same instance is returned. When both
            // are null, the result is null.
            if (deviceSnmpMangersList != null && outstandingSnmpManagersList != null)
                allCurrentEntries = deviceSnmpMangersList.Union(outstandingSnmpManagersList).ToList();
            else if (deviceSnmpMangersList != null)
                allCurrentEntries = deviceSnmpMangersList;
            else if (outstandingSnmpManagersList != null)
                allCurrentEntries = outstandingSnmpManagersList;
            return allCurrentEntries;
        }
    }
}
