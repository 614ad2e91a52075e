/*
 * Splits a pending IpTableV2 change on a device into several smaller messages sent through the
 * event hub client. SendtoDevice compares the live (not deleted) entry keys of the original
 * device, the device state and the output device. It sorts those keys into added, updated and
 * deleted groups and passes each group to its own sender. Each sender uses BuildDevice to make a
 * new device that carries only cid, Region and a copy of the first operation, plus the part of the
 * table that group concerns. After those sends the output device's entry data is cleared, so a
 * last send carries only its remaining connection settings.
 */
using Crestron.Component.Models;
using Crestron.Device.Models;
using Crestron.Utilities.Models.ObjectComponents.IpTableV2;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;
using System.Diagnostics;

namespace Crestron.Utilities.DictionaryComparer
{
    using Device = Crestron.Device.Models.Device;

    class IpTableV2Comparer
    {
        /// <summary>
        /// Does nothing unless all three devices are given and the output device has an IpTableV2.
        /// Example: the original has live keys {a,b,c}; the device state has a and d live and b
        /// flagged deleted; the output has a and d live. That gives deleted {b}, original reduced
        /// to {a,c}, added {d} and updated {a}. SendNewEntries then sends d with key list {a,c,d},
        /// SendUpdatedEntries sends a, and SendDeletedEntries sends key list {a,c,d}.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Crestron.Device.Models.Device outputDevice,
            Crestron.Device.Models.Device deviceState, Crestron.Device.Models.Device originalDevice, ILog log)
        {
            
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                IpTableV2 deviceStateIpTableV2 = deviceState.IpTableV2;
                // GetCurrentEntriesKeys returns an empty list rather than null, so none of these
                // three lists is null below.
                List<string> outputIpTableEntryKeys = GetCurrentEntriesKeys(outputDevice.IpTableV2);
                List<string> devicestateIpTableV2EntryKeys = GetCurrentEntriesKeys(deviceStateIpTableV2);
                List<string> originalDeviceIpTableV2EntryKeys = GetCurrentEntriesKeys(originalDevice.IpTableV2);
                if (outputDevice.IpTableV2 != null)
                {
                    // With neither entries nor a key list there is nothing to split, so the output
                    // device goes out unchanged in one message.
                    if (outputDevice.IpTableV2.Entries == null && outputDevice.IpTableV2.EntriesCurrentKeyList == null)
                    {
                        await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                    }
                    else
                    {
                        //Identify deleted, addded and updated keys

                        List<string> allCurrentEntries = GetUnionOfCurrentKeys(originalDeviceIpTableV2EntryKeys, devicestateIpTableV2EntryKeys);

                        // Deleted keys are those flagged IsDeleted true in the device state.
                        // GetCurrentEntriesKeys leaves them out of the device-state key list, so
                        // they reach allCurrentEntries only through the original keys.
                        List<string> deletedEntriesKeys = deviceStateIpTableV2 != null && deviceStateIpTableV2.Entries != null && deviceStateIpTableV2.Entries.Any() ? deviceStateIpTableV2.Entries.Where(x => x.Value.IsDeleted == true)
                            .Select(x => x.Key).ToList() : new List<string>();

                        if (originalDeviceIpTableV2EntryKeys != null && originalDeviceIpTableV2EntryKeys.Any())
                        {
                            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                            {
                                // Removing deleted keys here keeps them from being classed as
                                // updated and from reappearing in the key list that SendNewEntries
                                // builds from this list.
                                originalDeviceIpTableV2EntryKeys.RemoveAll(x => deletedEntriesKeys.Contains(x));
                            }
                        }

                        List<string> updatedEntriesKeys = null;
                        List<string> addedEntriesKeys;

                        // With no original keys left, every live device-state key counts as new,
                        // and addedEntriesKeys is then the same list object as
                        // devicestateIpTableV2EntryKeys.
                        if (originalDeviceIpTableV2EntryKeys != null && originalDeviceIpTableV2EntryKeys.Any())
                        {
                            // If the devicestate contains an additional entry, send the device with that entry to db
                            addedEntriesKeys = devicestateIpTableV2EntryKeys.Where(x => !originalDeviceIpTableV2EntryKeys.Contains(x)).ToList();

                            // If the devicestate contains any updated entry, send the device with only that entry included to db
                            updatedEntriesKeys = devicestateIpTableV2EntryKeys.Where(x => originalDeviceIpTableV2EntryKeys.Contains(x)).ToList();
                        }
                        else
                            addedEntriesKeys = devicestateIpTableV2EntryKeys;

                        // Sends happen in the order new, updated, deleted. SendNewEntries appends
                        // to originalDeviceIpTableV2EntryKeys, but the updated and deleted groups
                        // were computed before that, so the append does not change them.
                        await SendNewEntries(targetObject,eventhubClient, outputDevice, deviceState, log, deviceStateIpTableV2, outputIpTableEntryKeys, originalDeviceIpTableV2EntryKeys, addedEntriesKeys);
                        await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, outputIpTableEntryKeys, updatedEntriesKeys);
                        await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);

                        // Clearing both entry fields after the three partial sends leaves only
                        // non-entry settings on the output device, so the last message does not
                        // repeat entries already sent.
                        outputDevice.IpTableV2.EntriesCurrentKeyList = null;

                        outputDevice.IpTableV2.Entries = null;

                        // The last send happens only when a username or password is set or
                        // EncryptConnection has a value. Otherwise nothing is left to send.
                        if (!(outputDevice.IpTableV2.Username == null && outputDevice.IpTableV2.Password == null) || outputDevice.IpTableV2.EncryptConnection.HasValue)
                            await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Sends only the surviving key list, the union minus the deletions, with no entry objects.
        /// Nothing is sent when there are no deleted keys. The caller's allCurrentEntries list is
        /// changed in place.
        /// </summary>
        static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device outputDevice, Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));

                // Get updated keys and send them in case entries were deleted
                Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.IpTableV2 = new IpTableV2();
                updatedDevice.IpTableV2.EntriesCurrentKeyList = allCurrentEntries;

                log.Write("Sending deleted keys for " + targetObject + " as " + JsonConvert.SerializeObject(updatedDevice.IpTableV2.EntriesCurrentKeyList), "", "", "", deviceState.cid, LogCategory: Log.Severity.Trace);
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Sends only keys that are both in the updated group and live in the output device. Values
        /// come from the output device, not the device state. They all go in one message, and no
        /// key list is set.
        /// </summary>
        static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient, Device outputDevice, Device deviceState,
            ILog log, List<string> outputIpTableEntryKeys, List<string> updatedEntriesKeys)
        {
            if (updatedEntriesKeys != null && updatedEntriesKeys.Any())
            {
                List<string> modifiedEntriesKeys = outputIpTableEntryKeys.Where(x => updatedEntriesKeys.Contains(x)).ToList();
                // The log line is written before the empty check, so it appears even when no
                // message follows.
                log.Write("Sending updated keys for " + targetObject + " as " + JsonConvert.SerializeObject(modifiedEntriesKeys), "", "", "", deviceState.cid, LogCategory: Log.Severity.Trace);
                if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                {
                    GenericDictionary<string, EntryObject> updatedEntries = new GenericDictionary<string, EntryObject>();
                    Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.IpTableV2 = new IpTableV2();
                    updatedDevice.IpTableV2.Entries = new GenericDictionary<string, EntryObject>();
                    //After identifying the updated keys, in order to reduce the number of updated keys and ensure minimum number of messages are sent for each device,
                    //We will send a device with EntryObject in IpV2Dictionary for each updated key
                    foreach (string modifiedEntryKey in modifiedEntriesKeys)
                    {
                        // Each key here was taken from the output device's live keys, so this
                        // lookup finds an entry.
                        EntryObject updatedEntry = outputDevice.IpTableV2.Entries.Where(x => x.Key == modifiedEntryKey).Select(y => y.Value).ToList().FirstOrDefault();
                        updatedEntries.Add(modifiedEntryKey, updatedEntry);
                    }

                    updatedEntries.ToList().ForEach(x => updatedDevice.IpTableV2.Entries.Add(x.Key, x.Value));
                    log.Write("Sending IpTableV2 updated Dictionary entry  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, LogCategory: Log.Severity.Trace);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// New entries are sent in one message. Values come from the device-state entries, and the
        /// message also carries the full current key list.
        /// </summary>
        static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device outputDevice, Device deviceState, 
            ILog log, IpTableV2 deviceStateIpTableV2, List<string> outputIpTableEntryKeys, List<string> originalIpTableEntryKeys, List<string> addedEntriesKeys)
        {
            if (addedEntriesKeys != null && addedEntriesKeys.Any())
            {
                List<string> newEntriesKeys = outputIpTableEntryKeys.Where(x => addedEntriesKeys.Contains(x)).ToList();
                log.Write("Sending new keys  for " + targetObject + " as " + JsonConvert.SerializeObject(newEntriesKeys), "", "", "", deviceState.cid, LogCategory: Log.Severity.Trace);

                if (newEntriesKeys != null && newEntriesKeys.Any())
                {
                    GenericDictionary<string, EntryObject> newEntries = new GenericDictionary<string, EntryObject>();
                    Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.IpTableV2 = new IpTableV2();
                    updatedDevice.IpTableV2.Entries = new GenericDictionary<string, EntryObject>();
                    //After identifying the new keys, in order to reduce the number of updated keys and ensure minimum number of messages are sent for each device,
                    //We will send a device with EntryObject in IpV2Dictionary for each new key and its value
                    foreach (string newKey in newEntriesKeys)
                    {
                        // Appending to the caller's original-key list makes the key list sent
                        // below hold the surviving original keys plus these new ones.
                        originalIpTableEntryKeys.Add(newKey);

                        // The added group was built from the device state's live keys, so every
                        // newKey is present in its entries.
                        EntryObject newEntry = deviceStateIpTableV2.Entries.Where(x => x.Key == newKey).Select(y => y.Value).ToList().FirstOrDefault();
                        newEntries.Add(newKey, newEntry);
                    }

                    updatedDevice.IpTableV2.EntriesCurrentKeyList = originalIpTableEntryKeys;
                    newEntries.ToList().ForEach(x => updatedDevice.IpTableV2.Entries.Add(x.Key, x.Value));
                    log.Write("Added new entries to IpTableV2  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, LogCategory: Log.Severity.Trace);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Callers pass the output device, not a device state, along with its first operation, so
        /// that device must have at least one operation. Only cid, Region and the operation's
        /// Operation, TargetObject and DeliveryState are copied into a new single-operation
        /// MergeAction. This keeps each partial message tied to the same device and target.
        /// </summary>
        static Device BuildDevice(Device deviceState, DeviceOperation deviceOperation)
        {
            Device device = new Device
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
                            DeliveryState= deviceOperation.DeliveryState
                        }
                    }
                }
            };

            return device;
        }

        static List<string> GetCurrentEntriesKeys(IpTableV2 ipTableV2)
        {
            // An entry counts as live when IsDeleted is null or false. A null table, null entries
            // or an empty table give an empty list.
            List<string> currentkeys = ipTableV2 != null && ipTableV2.Entries != null && ipTableV2.Entries.Any() ? ipTableV2.Entries.Where(x => x.Value.IsDeleted == null || x.Value.IsDeleted == false)
                .Select(x => x.Key).ToList() : new List<string>();
            return currentkeys;
        }

        /// <summary>
        /// Union drops duplicates and keeps first-seen order, so {a,b,c} and {a,d} give {a,b,c,d}.
        /// If one list is null the other is returned as the same object, and the result is null
        /// when both are null.
        /// </summary>
        static List<string> GetUnionOfCurrentKeys(List<string> deviceIpTableV2CurrentKeys, List<string> outstandingIpTableV2CurrentKeys)
        {
            List<string> allCurrentEntries = null;
            if (deviceIpTableV2CurrentKeys != null && outstandingIpTableV2CurrentKeys != null)
                allCurrentEntries = deviceIpTableV2CurrentKeys.Union(outstandingIpTableV2CurrentKeys).ToList();
            else if (deviceIpTableV2CurrentKeys != null)
                allCurrentEntries = deviceIpTableV2CurrentKeys;
            else if (outstandingIpTableV2CurrentKeys != null)
                allCurrentEntries = outstandingIpTableV2CurrentKeys;

            return allCurrentEntries;
        }
    }
}
