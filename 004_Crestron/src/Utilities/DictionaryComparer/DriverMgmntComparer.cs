/*
 * Works out which custom driver entries of a device need to be published, by comparing the
 * non-deleted entry keys of three device snapshots (output, current state and original), and sends
 * the result through an event hub client. SendtoDevice is the entry point: it builds the key
 * lists, finds keys that the state flags as deleted, and prunes those from the original list. It
 * then awaits SendNewEntries before SendDeletedEntries, so any added-entries message goes out
 * before the deleted-entries message. Each message is a new device built by BuildDevice from the
 * output device's cid, region and first operation, with a DriverMgmnt holding only the affected
 * entries and the output's version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Device.Models;
using Crestron.Utilities.Models.ObjectComponents.DriverMgmnt;
using Crestron.Component.Models;
using Newtonsoft.Json;

namespace Crestron.Utilities.DictionaryComparer
{
    class DriverMgmntComparer
    {
        /// <summary>
        /// Passed as the file argument of every log.Write call below, next to the calling method's
        /// name.
        /// </summary>
        private const string dllFile = @"C:\TST_1080\BE\HQE_Branch\src\Crestron.Core\Crestron.Utilities\Crestron.Utilities\DeviceComparer\DictionaryComparer\DriverMgmntComparer.cs";

        /// <summary>
        /// Does nothing unless all three devices are non-null and the output device has at least
        /// one custom driver, counting entries flagged deleted. Example: original {A,B}; state
        /// {B,C} plus D flagged deleted gives deleted [D] and added [C]. C is sent only if the
        /// output also holds it. D is sent as a deletion.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                var deviceStateDriver = deviceState.DriverMgmnt;
                //Driver mgmnt drivers
                var outputDriverEntryList = GetCurrentEntriesKeys(outputDevice.DriverMgmnt);
                // These lists never come back null, because GetCurrentEntriesKeys returns an empty
                // list for a missing or empty dictionary.
                var devicestateDriverList = GetCurrentEntriesKeys(deviceStateDriver);
                var originalDriverList = GetCurrentEntriesKeys(originalDevice.DriverMgmnt);

                if (outputDevice.DriverMgmnt != null && outputDevice.DriverMgmnt?.CustomDrivers != null && outputDevice.DriverMgmnt.CustomDrivers.Count > 0)
                {
                    // Taken before the original list is pruned, so keys that are both original and
                    // deleted stay in this union until SendDeletedEntries removes them.
                    var allCurrentEntries = GetUnionOfCurrentKeys(originalDriverList, devicestateDriverList);

                    // find deleted entries
                    var deletedEntriesKeys = (deviceStateDriver?.CustomDrivers != null && deviceStateDriver.CustomDrivers.Any())
                        ? deviceStateDriver.CustomDrivers.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList()
                        : new List<string>();

                    //Consider only non deleted entries
                    if (originalDriverList != null && originalDriverList.Any())
                        if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                            originalDriverList.RemoveAll(x => deletedEntriesKeys.Contains(x));

                    // find added entries
                    List<String> updatedCurrentKeys = null;
                    List<String> addedCurrentKeys;
                    if (originalDriverList != null && originalDriverList.Any()) //existing entries from cosmos
                    {
                        // Keys the state shares with the original go to updatedCurrentKeys rather
                        // than addedCurrentKeys. Only the added keys are passed on.
                        addedCurrentKeys = devicestateDriverList.Where(x => !originalDriverList.Contains(x)).ToList();
                        updatedCurrentKeys = devicestateDriverList.Where(x => originalDriverList.Contains(x)).ToList();
                    }
                    else //no existing entries from cosmos
                        addedCurrentKeys = devicestateDriverList;

                    // SendNewEntries appends the new keys to originalDriverList, and
                    // SendDeletedEntries removes deleted keys from allCurrentEntries. Both lists
                    // are changed in place.
                    await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceStateDriver, outputDriverEntryList, originalDriverList, addedCurrentKeys);
                    await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);
                }
            }
        }

        /// <summary>
        /// Find out, which are the new entries that needs to be sent to the event hub
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log,
            DriverMgmnt deviceStateDriverMgmnt, List<string> outputDriverKeyList, List<string> originalDriverKeyList, List<string> addedCurrentKeys)
        {
            // With no added keys, nothing is logged or sent.
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                // Keeps the output's key order and drops added keys that the output device does
                // not hold.
                var newKeys = outputDriverKeyList.Where(x => addedCurrentKeys.Contains(x)).ToList();
                log.Write("Sending new keys  for " + targetObject + " as " + JsonConvert.SerializeObject(newKeys), "", "", "",
                    deviceState.cid, "", "", "", "", "", "",
                    null, Log.Severity.Trace, MessageDirection.NA, nameof(SendNewEntries), dllFile, 75);

                if (newKeys != null && newKeys.Any())
                {
                    var newDriverMgmnt = new DriverMgmnt()
                    {
                        CustomDrivers = new Dictionary<string, Models.ObjectComponents.DriverMgmnt.DriversEntry>()
                    };

                    //Updated device
                    var updatedDevice = new Device.Models.Device();
                    // Reads Operations[0], so the output device must have an Action with at least
                    // one operation or this throws.
                    updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    // Upload fields are blanked; only the version is carried over from the output
                    // device.
                    updatedDevice.DriverMgmnt = new DriverMgmnt()
                    {
                        CustomDrivers = new Dictionary<string, Models.ObjectComponents.DriverMgmnt.DriversEntry>(),
                        UploadFile = string.Empty,
                        UploadFilePath = string.Empty,
                        Version = outputDevice?.DriverMgmnt?.Version
                    };

                    foreach (var newKey in newKeys)
                    {
                        originalDriverKeyList.Add(newKey);

                        // The entry value comes from the device state, not from the output device.
                        // It is null if the state lacks the key.
                        var newEntry = deviceStateDriverMgmnt?.CustomDrivers?.Where(y => y.Key == newKey).Select(y => y.Value).ToList().FirstOrDefault();
                        // Dictionary.Add throws on a duplicate key. The keys come from one
                        // dictionary's keys, so they are distinct.
                        newDriverMgmnt.CustomDrivers.Add(newKey, newEntry);
                    }

                    newDriverMgmnt.CustomDrivers.ToList().ForEach(x => updatedDevice.DriverMgmnt.CustomDrivers.Add(x.Key, x.Value));

                    log.Write("Added new entries to DriverMgmnt.Drivers.DriversEntry  " + JsonConvert.SerializeObject(updatedDevice),
                        "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA, nameof(SendNewEntries), dllFile, 107);

                    // Published with the copied region and cid as routing arguments.
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice, null);
                }
            }

        }


        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Changes the caller's union list in place.
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));

                //Updated device
                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.DriverMgmnt = new DriverMgmnt()
                {
                    CustomDrivers = new Dictionary<string, Models.ObjectComponents.DriverMgmnt.DriversEntry>(),
                    Version = outputDevice?.DriverMgmnt?.Version
                };
                // Each deleted key is mapped to a fresh default entry, so the message identifies
                // deletions by key alone.
                deletedEntriesKeys.ForEach(x => updatedDevice.DriverMgmnt.CustomDrivers.Add(x, new Models.ObjectComponents.DriverMgmnt.DriversEntry()));

                log.Write("Sending deleted keys for " + targetObject + " as " + JsonConvert.SerializeObject(updatedDevice.DriverMgmnt.CustomDrivers.Keys),
                    "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA, nameof(SendDeletedEntries), dllFile, 131);
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice, null);
            }
        }

        /// <summary>
        /// The parameter name aside, both callers pass the output device. Only cid, Region and the
        /// operation's Operation, TargetObject and DeliveryState are copied into a new
        /// single-operation MergeAction. DriverMgmnt is left for the caller to set.
        /// </summary>
        private static Device.Models.Device BuildDevice(Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            var updatedDevice = new Device.Models.Device()
            {
                cid = deviceState.cid,
                Region = deviceState.Region,
                Action = new MergeAction()
                {
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            Operation=deviceOperation.Operation,
                            TargetObject=deviceOperation.TargetObject,
                            DeliveryState=deviceOperation.DeliveryState
                        }
                    }
                }
            };
            return updatedDevice;
        }

        /// <summary>
        /// Keeps keys whose IsDeleted is null or false, so only entries explicitly flagged true are
        /// treated as deleted.
        /// </summary>
        private static List<string> GetCurrentEntriesKeys(DriverMgmnt driverMgmnt)
        {
            var outputDriversKeysList = (driverMgmnt?.CustomDrivers != null && driverMgmnt.CustomDrivers.Any())
                ? driverMgmnt.CustomDrivers.Where(x => (x.Value.IsDeleted == null || x.Value.IsDeleted == false)).Select(x => x.Key).ToList()
                : new List<string>();

            return outputDriversKeysList;

        }

        /// <summary>
        /// Union drops duplicates, keeping the first list's order and then the second's new keys:
        /// [A,B] and [B,C] give [A,B,C]. If one list is null, the other list itself is returned,
        /// not a copy. If both are null, the result is null.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceDriverList, List<string> outstandingDriverList)
        {
            List<string> allCurrentEntries = null;
            if (deviceDriverList != null && outstandingDriverList != null)
                allCurrentEntries = deviceDriverList.Union(outstandingDriverList).ToList();
            else if (deviceDriverList != null)
                allCurrentEntries = deviceDriverList;
            else if (outstandingDriverList != null)
                allCurrentEntries = outstandingDriverList;

            return allCurrentEntries;

        }
    }
}
