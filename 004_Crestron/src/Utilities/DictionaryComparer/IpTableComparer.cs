/*
 * Splits a device's IpTable change into separate event hub messages instead of sending the whole
 * table. SendtoDevice compares the current (not deleted) entry keys of three snapshots: the
 * outgoing device, the reported device state and the original device. From these it builds added,
 * updated and deleted key sets. It then sends new entries, updated entries, the surviving key list
 * after deletions and finally any connection settings, in that order. Each batch message is a
 * fresh Device from BuildDevice that carries only cid, region and a copy of the first operation.
 */
using Crestron.Device.Models;
using Crestron.Utilities.DictionaryComparer;
using Crestron.Component.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Crestron.Utilities.DictionaryComparer
{
    class IpTableComparer
    {
        /// <summary>
        /// Does nothing unless all three devices and the output IpTable are non-null. Example:
        /// original current keys are [a,b,c]; the device state has a and d current and b flagged
        /// deleted; the output has a and d current. Then deleted is [b], the union is [a,b,c,d],
        /// the original without deletions is [a,c], added is [d] and updated is [a]. The messages
        /// carry entry d with key list [a,c,d], then entry a from the output, then key list
        /// [a,c,d].
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            if ((outputDevice != null) && (deviceState != null) && (originalDevice != null))
            {
                // Each key list holds only entries whose IsDeleted is null or false, and is empty
                // rather than null when the table or its entries are missing.
                var deviceStateIpTable = deviceState.IpTable;
                var outputIpTableEntryKeys = GetCurrentEntriesKeys(outputDevice.IpTable);
                var devicestateIpTableEntryKeys = GetCurrentEntriesKeys(deviceStateIpTable);
                var originalDeviceIpTableEntryKeys = GetCurrentEntriesKeys(originalDevice.IpTable);

                if (outputDevice.IpTable != null)
                {
                    // With neither entries nor a key list there is nothing to diff, so the output
                    // device is sent whole in a single message.
                    if ((outputDevice.IpTable.Entries == null) && (outputDevice.IpTable.EntriesCurrentKeyList == null))
                    {
                        await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                    }
                    else
                    {
                        // Taken before deletions are stripped from the original keys, so keys that
                        // exist only in the original still appear here and SendDeletedEntries can
                        // drop them.
                        var allCurrentEntries = GetUnionOfCurrentKeys(originalDeviceIpTableEntryKeys, devicestateIpTableEntryKeys);

                        // Deleted keys come only from the device state, and only from entries
                        // flagged IsDeleted true.
                        var deletedEntriesKeys = deviceStateIpTable == null || deviceStateIpTable.Entries == null || !deviceStateIpTable.Entries.Any() ? new List<string>() : deviceStateIpTable.Entries.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList();
                        // Removing deleted keys first keeps them out of the updated set and out of
                        // the key list sent with new entries.
                        if (originalDeviceIpTableEntryKeys != null && originalDeviceIpTableEntryKeys.Any())
                            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                                originalDeviceIpTableEntryKeys.RemoveAll(x => deletedEntriesKeys.Contains(x));

                        // Stays null when the original has no current keys, which makes
                        // SendUpdatedEntries send nothing.
                        List<string> updatedEntriesKeys = null;
                        List<string> addedEntriesKeys;
                        if (originalDeviceIpTableEntryKeys != null && originalDeviceIpTableEntryKeys.Any())
                        {
                            // A device state key counts as added if the original lacks it and as
                            // updated if the original has it.
                            addedEntriesKeys = devicestateIpTableEntryKeys.Where(x => !originalDeviceIpTableEntryKeys.Contains(x)).ToList();
                            updatedEntriesKeys = devicestateIpTableEntryKeys.Where(x => originalDeviceIpTableEntryKeys.Contains(x)).ToList();
                        }
                        else
                            addedEntriesKeys = devicestateIpTableEntryKeys;

                        // Order matters: SendNewEntries appends the new keys to
                        // originalDeviceIpTableEntryKeys and sends that list as the key list.
                        await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceStateIpTable, outputIpTableEntryKeys, originalDeviceIpTableEntryKeys, addedEntriesKeys);
                        await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, outputIpTableEntryKeys, updatedEntriesKeys);
                        await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);
                        // Entries and key list have already gone out in the messages above, so
                        // they are cleared before any final send. This also changes the caller's
                        // outputDevice object.
                        outputDevice.IpTable.EntriesCurrentKeyList = null;
                        outputDevice.IpTable.Entries = null;
                        // A last message is sent only when credentials or the encryption flag are
                        // set, and it carries the output device with its entries removed.
                        if ((outputDevice.IpTable.Username != null || outputDevice.IpTable.Password != null) || outputDevice.IpTable.EncryptConnection.HasValue)
                            await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the full list of surviving keys rather than the deleted keys, so deletions show up
        /// as keys missing from the list. It also removes entries from the caller's
        /// allCurrentEntries, and sends nothing when no entry was flagged deleted.
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Crestron.Device.Models.Device outputDevice, Crestron.Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.IpTable = new Crestron.Component.Models.IpTable();
                updatedDevice.IpTable.EntriesCurrentKeyList = allCurrentEntries;

                log.Write("Sending deleted keys for " + targetObject + " as " + JsonConvert.SerializeObject(updatedDevice.IpTable.EntriesCurrentKeyList), "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Sends values taken from the output device, not the device state, and the message carries
        /// no key list.
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, List<string> outputIpTableEntryKeys, List<string> updatedEntriesKeys)
        {
            if (updatedEntriesKeys != null && updatedEntriesKeys.Any())
            {
                // Filtering by the output's current keys means an entry the output marks deleted
                // is never sent as an update.
                var modifiedEntriesKeys = outputIpTableEntryKeys.Where(x => updatedEntriesKeys.Contains(x)).ToList();
                log.Write("Sending updated keys for " + targetObject + " as " + JsonConvert.SerializeObject(modifiedEntriesKeys), "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                {
                    var updatedEntries = new GenericDictionary<string, ClientIpTableEntry>();
                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.IpTable = new Crestron.Component.Models.IpTable();
                    updatedDevice.IpTable.Entries = new GenericDictionary<string, ClientIpTableEntry>();

                    foreach (var modifiedEntryKey in modifiedEntriesKeys)
                    {
                        // The key came from the output's current keys, so this lookup finds its
                        // entry.
                        var updatedEntry = outputDevice.IpTable.Entries.Where(x => x.Key == modifiedEntryKey).Select(y => y.Value).ToList().FirstOrDefault();
                        updatedEntries.Add(modifiedEntryKey, updatedEntry);
                    }

                    updatedEntries.ToList().ForEach(x => updatedDevice.IpTable.Entries.Add(x.Key, x.Value));
                    log.Write("Sending IpTable updated Dictionary entry  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Entry values come from the device state table, but a key is sent only if the output
        /// device also holds it as current.
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, Crestron.Component.Models.IpTable deviceStateIpTable, List<string> outputIpTableEntryKeys, List<string> originalIpTableEntryKeys, List<string> addedEntriesKeys)
        {

            if (addedEntriesKeys != null && addedEntriesKeys.Any())
            {
                var newEntriesKeys = outputIpTableEntryKeys.Where(x => addedEntriesKeys.Contains(x)).ToList();
                log.Write("Sending new keys  for " + targetObject + " as " + JsonConvert.SerializeObject(newEntriesKeys), "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                if (newEntriesKeys != null && newEntriesKeys.Any())
                {
                    var newEntries = new GenericDictionary<string, ClientIpTableEntry>();
                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.IpTable = new Crestron.Component.Models.IpTable();
                    updatedDevice.IpTable.Entries = new GenericDictionary<string, ClientIpTableEntry>();

                    foreach (var newKey in newEntriesKeys)
                    {
                        // Appends to the caller's list, so the key list sent is the original's
                        // surviving keys plus the new ones; for example, [a,c] plus d gives
                        // [a,c,d].
                        originalIpTableEntryKeys.Add(newKey);
                        // Added keys are drawn from the device state's current keys, so the entry
                        // is present here.
                        var newEntry = deviceStateIpTable.Entries.Where(x => x.Key == newKey).Select(y => y.Value).ToList().FirstOrDefault();
                        newEntries.Add(newKey, newEntry);
                    }

                    updatedDevice.IpTable.EntriesCurrentKeyList = originalIpTableEntryKeys;
                    newEntries.ToList().ForEach(x => updatedDevice.IpTable.Entries.Add(x.Key, x.Value));
                    log.Write("Added new entries to IpTable  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Copies only cid, Region and the operation's Operation, TargetObject and DeliveryState
        /// into a new device with a single-operation MergeAction; every other field keeps its
        /// default. Callers pass outputDevice.Action.Operations[0], so that list must hold at least
        /// one operation whenever a batch is sent.
        /// </summary>
        private static Device.Models.Device BuildDevice(Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            var device = new Device.Models.Device()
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

            return device;
        }

        /// <summary>
        /// Returns an empty list, never null, for a null table, null entries or an empty table.
        /// </summary>
        private static List<string> GetCurrentEntriesKeys(IpTable ipTable)
        {
            var entriesCurrentKeys = ipTable != null && ipTable.Entries != null && ipTable.Entries.Any() ? 
                ipTable.Entries.Where(x => x.Value.IsDeleted == null || x.Value.IsDeleted == false).Select(x => x.Key).ToList() : 
                new List<string>();
            return entriesCurrentKeys;
        }

        /// <summary>
        /// Union drops duplicates and keeps first-seen order, original keys first; for example,
        /// [a,b,c] and [a,d] give [a,b,c,d]. If one list is null the other is returned as the same
        /// reference, and two nulls give null.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceIpTableCurrentKeys, List<string> outstandingIpTableCurrentKeys)
        {
            List<string> allCurrentKeys = null;
            if (deviceIpTableCurrentKeys != null && outstandingIpTableCurrentKeys != null)
                allCurrentKeys = deviceIpTableCurrentKeys.Union(outstandingIpTableCurrentKeys).ToList();
            else if (deviceIpTableCurrentKeys != null)
                allCurrentKeys = deviceIpTableCurrentKeys;
            else if (outstandingIpTableCurrentKeys != null)
                allCurrentKeys = outstandingIpTableCurrentKeys;
            return allCurrentKeys;
        }
    }
}
