/*
 * Compares the custom EDID entries of three device snapshots (output, current state and original)
 * and publishes the differences as device messages through an event hub client. SendtoDevice
 * builds lists of live keys, where an entry is live unless its IsDeleted is true. It works out
 * which keys are newly added and which are marked deleted, then awaits SendNewEntries before
 * SendDeletedEntries. Each sender starts its message with BuildDevice from the output device's
 * first operation and sends it keyed by region and cid.
 */
using Crestron.Component.Models;
using Crestron.Device.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComparer
{
    internal class EdidMgmntComparer
    {
        /// <summary>
        /// Does nothing unless all three devices are non-null and the output device has at least
        /// one custom EDID entry. Example: original live {A,B}, state {B deleted, C live}: added is
        /// {C} and deleted is {B}.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Crestron.Device.Models.Device outputDevice, Crestron.Device.Models.Device deviceState, Crestron.Device.Models.Device originalDevice, ILog log)
        {
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                var deviceStateEdid = deviceState.EdidMgmnt;
                // GetCurrentEntriesKeys returns an empty list, never null, when there is no EDID
                // data, so these three lists can be enumerated directly.
                var outputEdidList = GetCurrentEntriesKeys(outputDevice.EdidMgmnt);
                var devicestateEdidList = GetCurrentEntriesKeys(deviceStateEdid);
                var originalEdidList = GetCurrentEntriesKeys(originalDevice.EdidMgmnt);

                if (outputDevice.EdidMgmnt != null && outputDevice.EdidMgmnt.CustomEdidList != null && outputDevice.EdidMgmnt.CustomEdidList.Count > 0)
                {
                    // Union removes duplicates and keeps the original keys first, followed by any
                    // new state keys.
                    List<string> allCurrentEntries = GetUnionOfCurrentKeys(originalEdidList, devicestateEdidList);

                    // Deleted keys come only from the device state, and only from entries whose
                    // IsDeleted is exactly true.
                    List<string> deletedEntriesKeys = deviceStateEdid != null && deviceStateEdid.CustomEdidList != null && deviceStateEdid.CustomEdidList.Any() ? deviceStateEdid.CustomEdidList.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList() : new List<string>();
                    // Removing deleted keys from the original list means that a key deleted in the
                    // state is treated as neither added nor updated.
                    if (originalEdidList != null && originalEdidList.Any())
                        if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                            originalEdidList.RemoveAll(x => deletedEntriesKeys.Contains(x));

                    List<string> addedCurrentKeys, updatedCurrentKeys = null;
                    // With no original keys, every live state key counts as added.
                    if (originalEdidList != null && originalEdidList.Any())
                    {
                        addedCurrentKeys = devicestateEdidList.Where(x => !originalEdidList.Contains(x)).ToList();
                        updatedCurrentKeys = devicestateEdidList.Where(x => originalEdidList.Contains(x)).ToList();
                    }
                    else
                        addedCurrentKeys = devicestateEdidList;


                    // Passing originalEdidList by reference lets SendNewEntries append the keys it
                    // sends to that list.
                    await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceStateEdid, outputEdidList, originalEdidList, addedCurrentKeys);
                    await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);
                }             
            }
        }

        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, EdidMgmnt deviceStateEdidMgmnt, List<string> outputEdidKeyList, List<string> originalEdidKeyList, List<string> addedCurrentKeys)
        {
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                // Only added keys that are also live on the output device are sent, in the output
                // list's order.
                var newCurrentKeyList = outputEdidKeyList.Where(x => addedCurrentKeys.Contains(x)).ToList();
                log.Write("Sending new keys  for " + targetObject + " as " + JsonConvert.SerializeObject(newCurrentKeyList), "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA, "SendNewEntries");
                
                if (newCurrentKeyList != null && newCurrentKeyList.Any())
                {
                    EdidMgmnt newCustomEdids = new EdidMgmnt
                    {
                        CustomEdidList = new Dictionary<string, CustomEdidList>()
                    };

                    Device.Models.Device updatedDevice = new Device.Models.Device();
                    // The message takes cid, region and the first operation from the output
                    // device, so Operations must hold at least one item.
                    updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.EdidMgmnt = new EdidMgmnt
                    {
                        CustomEdidList = new Dictionary<string, CustomEdidList>(),
                        UploadFile = new List<string>(),
                        UploadFilePath = string.Empty,
                        Version = outputDevice != null && outputDevice.EdidMgmnt != null ? outputDevice.EdidMgmnt.Version : null
                    };

                    foreach (var newKey in newCurrentKeyList)
                    {
                        // This mutates the caller's list, adding each sent key to the original key
                        // set.
                        originalEdidKeyList.Add(newKey);

                        // The entry data is taken from the device state, not from the output
                        // device, and is null if the key has no entry there.
                        var newEdids = deviceStateEdidMgmnt.CustomEdidList?.Where(x => x.Key == newKey).Select(y => y.Value).ToList().FirstOrDefault();
                        newCustomEdids.CustomEdidList.Add(newKey, newEdids);
                    }

                    // Only each entry's FileName reaches the message, through UploadFile. The
                    // CustomEdidList of the sent device stays empty.
                    newCustomEdids.CustomEdidList.ToList().ForEach(x =>
                    {
                        updatedDevice.EdidMgmnt.UploadFile.Add(x.Value.FileName);
                    });

                    // The state's upload path is preferred, and the output device's path is used
                    // only when the state's path is null.
                    updatedDevice.EdidMgmnt.UploadFilePath = deviceState.EdidMgmnt.UploadFilePath ?? outputDevice.EdidMgmnt.UploadFilePath;

                    log.Write("Added new entries to EdidMgmnt.CustomEdid  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA, "SendNewEntries");

                    // Each call publishes a single message holding all new files, sent after the
                    // log write.
                    await eventhubClient.Send<Device.Models.Device>(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // allCurrentEntries may be the caller's list itself, so this removal also changes
                // that list.
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));

                Device.Models.Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.EdidMgmnt = new EdidMgmnt
                {
                    CustomEdidList = new Dictionary<string, CustomEdidList>(),
                    Version = outputDevice != null && outputDevice.EdidMgmnt != null ? outputDevice.EdidMgmnt.Version : null
                };

                // A deletion is sent as the key mapped to an empty CustomEdidList, with no file
                // data.
                deletedEntriesKeys.ForEach(x => updatedDevice.EdidMgmnt.CustomEdidList.Add(x, new CustomEdidList { }));

                log.Write("Sending deleted keys for " + targetObject + " as " + JsonConvert.SerializeObject(updatedDevice.EdidMgmnt.CustomEdidList.Keys), "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA, "SendDeletedEntries");

                await eventhubClient.Send<Device.Models.Device>(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Builds a bare device holding only the identity and one copied operation. Callers pass
        /// the output device as the first argument, despite the parameter name.
        /// </summary>
        private static Device.Models.Device BuildDevice(Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            Device.Models.Device device = new Device.Models.Device
            {
                cid = deviceState.cid,
                Region = deviceState.Region,
                Action = new MergeAction
                {
                    Operations = new List<DeviceOperation>
                     {
                         new DeviceOperation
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

        private static List<string> GetCurrentEntriesKeys(EdidMgmnt edidMgmnt)
        {
            // An entry whose IsDeleted is null counts as live, the same as false.
            List<string> entriesKeys = edidMgmnt != null && edidMgmnt.CustomEdidList != null && edidMgmnt.CustomEdidList.Any() ? edidMgmnt.CustomEdidList?.Where(x => x.Value.IsDeleted == false || x.Value.IsDeleted == null).Select(x => x.Key).ToList() : new List<string>();
            return entriesKeys;
        }

        private static List<string> GetUnionOfCurrentKeys(List<string> deviceEdidList, List<string> outstandingEdidList)
        {
            List<string> allCurrentEntries = null;
            // When one list is null, the other is returned as the same list object, not a copy.
            // The method returns null only if both are null.
            if (deviceEdidList != null && outstandingEdidList != null)
                allCurrentEntries = deviceEdidList.Union(outstandingEdidList).ToList();
            else if (deviceEdidList != null)
                allCurrentEntries = deviceEdidList;
            else if (outstandingEdidList != null)
                allCurrentEntries = outstandingEdidList;
            return allCurrentEntries;
        }
    }
}
