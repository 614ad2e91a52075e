/*
 * Works out how each program slot's IP table has changed and sends those changes to the device as
 * up to four separate merge messages through the event hub client. SendtoDevice reads three
 * snapshots of a device: the requested output, the current device state and the original device.
 * For every slot in the output it sorts the entry keys into added, updated and deleted sets and
 * records them in a DeviceSlotIpTableDetails list. It then awaits four senders in a fixed order:
 * non-dictionary table values, new entries, updated entries, deleted keys. Each sender builds a
 * fresh Device from the output's cid, region and first operation and fills in only the slots it
 * has something to send for. The senders share and modify the key lists stored in the details.
 */
using Crestron.Component.Models;
using Crestron.Device.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComparer
{
    using Device = Crestron.Device.Models.Device;

    /// <summary>
    /// Keeps no fields. All state lives in the method arguments and in the per-slot details list
    /// that SendtoDevice builds and passes to each sender.
    /// </summary>
    internal class ProgramsIpTableComparer
    {
        /// <summary>
        /// Does nothing unless all three devices are non-null and the output has at least one
        /// program slot. Slots that exist only in deviceState or originalDevice are never examined,
        /// because the loop walks the output's slots only.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device outputDevice, Device deviceState, Device originalDevice, ILog log)
        {
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                if (outputDevice.Programs != null && outputDevice.Programs.ProgramInstanceLibrary != null && outputDevice.Programs.ProgramInstanceLibrary.Count > 0)
                {
                    // Every output slot adds one entry here, even when its IpTable is absent. The
                    // senders look slots up by key, so every key they iterate has a match.
                    List<DeviceSlotIpTableDetails> allSlotsIpTableDetails = new List<DeviceSlotIpTableDetails>();
                    foreach (var outputDeviceSlot in outputDevice.Programs.ProgramInstanceLibrary)
                    {
                        DeviceSlotIpTableDetails slotIpTableDetails = new DeviceSlotIpTableDetails();
                        slotIpTableDetails.slot = outputDeviceSlot.Key;
                        // A slot with a null value or a null IpTable leaves this null.
                        // GetCurrentEntriesKeys then returns an empty list.
                        var outputDeviceIpTable = outputDeviceSlot.Value != null ? outputDeviceSlot.Value.IpTable : null;
                        Programs_IpTable deviceStateIpTable = null;
                        Programs_IpTable originalDeviceIpTable = null;
                        // A missing slot or a null slot value in deviceState leaves
                        // deviceStateIpTable null, so its key lists come out empty. That is not
                        // treated as an error.
                        if (deviceState.Programs != null && deviceState.Programs.ProgramInstanceLibrary != null && deviceState.Programs.ProgramInstanceLibrary.Count > 0 && deviceState.Programs.ProgramInstanceLibrary.ContainsKey(outputDeviceSlot.Key) && deviceState.Programs.ProgramInstanceLibrary[outputDeviceSlot.Key] != null)
                        {
                            deviceStateIpTable = deviceState.Programs.ProgramInstanceLibrary[outputDeviceSlot.Key].IpTable;
                        }

                        if (originalDevice.Programs != null && originalDevice.Programs.ProgramInstanceLibrary != null && originalDevice.Programs.ProgramInstanceLibrary.Count > 0 && originalDevice.Programs.ProgramInstanceLibrary.ContainsKey(outputDeviceSlot.Key) && originalDevice.Programs.ProgramInstanceLibrary[outputDeviceSlot.Key] != null)
                        {
                            originalDeviceIpTable = originalDevice.Programs.ProgramInstanceLibrary[outputDeviceSlot.Key].IpTable;
                        }

                        // Each of these lists holds only the keys whose IsDeleted is null or
                        // false. It is a new list, never null, which is why later code can call
                        // Any() and Contains on it without checks.
                        List<string> outputIpTableEntryKeys = GetCurrentEntriesKeys(outputDeviceIpTable);

                        List<string> devicestateIpTableEntryKeys = GetCurrentEntriesKeys(deviceStateIpTable);
                        List<string> originalDeviceIpTableEntryKeys = GetCurrentEntriesKeys(originalDeviceIpTable);
                        // When the output slot has no IpTable, nothing is computed. The slot is
                        // still recorded with dictionaryEntriesModified left at false and the
                        // nonDictionary flag unset.
                        if (outputDeviceSlot.Value != null && outputDeviceSlot.Value.IpTable != null)
                        {
                            // A table that sets neither Entries nor EntriesCurrentKeyList is
                            // treated as carrying no dictionary change. Such a slot is skipped by
                            // the new, updated and deleted senders.
                            if (outputDeviceSlot.Value.IpTable.Entries == null && outputDeviceSlot.Value.IpTable.EntriesCurrentKeyList == null)
                            {
                                slotIpTableDetails.dictionaryEntriesModified = false;
                            }
                            else
                            {
                                // Worked example: original current keys {A,B}, and deviceState
                                // entries A (IsDeleted true), B and C. This gives deviceState
                                // current {B,C}, union {A,B,C} and deleted {A}. After the removal,
                                // original becomes {B}, so added is {C} and updated is {B}.
                                slotIpTableDetails.dictionaryEntriesModified = true;
                                // Get all entries combined
                                List<string> allCurrentEntries = GetUnionOfCurrentKeys(originalDeviceIpTableEntryKeys, devicestateIpTableEntryKeys);
                                // Get deleted entries first
                                List<string> deletedEntriesKeys = (deviceStateIpTable != null && deviceStateIpTable.Entries != null && deviceStateIpTable.Entries.Any()) ?
                                                                        deviceStateIpTable.Entries.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList() : new List<string>();
                                // Remove Deleted entries from originalentries , so as to just have left-out orginal entries + new entries
                                if (originalDeviceIpTableEntryKeys != null && originalDeviceIpTableEntryKeys.Any())
                                    if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                                        originalDeviceIpTableEntryKeys.RemoveAll(x => deletedEntriesKeys.Contains(x));

                                // Updated stays null when the original has no current keys left
                                // after removing deleted ones. SendUpdatedEntries checks for that
                                // null before using it.
                                List<string> updatedEntriesKeys = null;
                                List<string> addedEntriesKeys;

                                if (originalDeviceIpTableEntryKeys != null && originalDeviceIpTableEntryKeys.Any())
                                {
                                    // Get newly added entries
                                    addedEntriesKeys = devicestateIpTableEntryKeys.Where(x => !originalDeviceIpTableEntryKeys.Contains(x)).ToList();
                                    // Get modified Entries, applicable for common dictionary entries between input\output device models
                                    updatedEntriesKeys = devicestateIpTableEntryKeys.Where(x => originalDeviceIpTableEntryKeys.Contains(x)).ToList();
                                }
                                else // if original device did not have any entries , entire entries belong to newAdded
                                    addedEntriesKeys = devicestateIpTableEntryKeys;

                                slotIpTableDetails.addedEntriesKeys = addedEntriesKeys;
                                slotIpTableDetails.updatedEntriesKeys = updatedEntriesKeys;
                                slotIpTableDetails.deletedEntriesKeys = deletedEntriesKeys;
                                slotIpTableDetails.allCurrentEntries = allCurrentEntries;
                                slotIpTableDetails.outputIpTableEntryKeys = outputIpTableEntryKeys;
                                slotIpTableDetails.originalDeviceIpTableEntryKeys = originalDeviceIpTableEntryKeys;
                                slotIpTableDetails.devicestateIpTableEntryKeys = devicestateIpTableEntryKeys;
                                slotIpTableDetails.deviceStateIpTable = deviceStateIpTable;
                                slotIpTableDetails.outputDeviceIpTable = outputDeviceIpTable;
                                // MaxEntries is the only property checked to decide whether
                                // table-level values besides the entry dictionary have changed. A
                                // slot with dictionary changes but a null MaxEntries sends no
                                // non-dictionary message.
                                if (outputDeviceIpTable.MaxEntries != null)
                                    slotIpTableDetails.nonDicitonaryIpTableChangesExist = true;
                            }
                        }
                        allSlotsIpTableDetails.Add(slotIpTableDetails);
                    }
                    // The four sends run one after another, and each awaits the previous one.
                    // SendNewEntries appends to originalDeviceIpTableEntryKeys and
                    // SendDeletedEntries trims allCurrentEntries. Both lists are the same
                    // instances stored in the slot details, so changing this order changes what
                    // later messages contain.
                    await SendNonDictionaryEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allSlotsIpTableDetails);
                    await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allSlotsIpTableDetails);
                    await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allSlotsIpTableDetails);
                    await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allSlotsIpTableDetails);
                }
            }

        }

        /// <summary>
        /// Sends the surviving key list for each slot that has deleted keys. Only
        /// EntriesCurrentKeyList is set, with no Entries. Deletion is therefore expressed as the
        /// set of keys that remain, not as removal records.
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device outputDevice, Device deviceState, ILog log, List<DeviceSlotIpTableDetails> allSlotsIpTableDetails)
        {
            if (outputDevice.Programs != null && outputDevice.Programs.ProgramInstanceLibrary != null && outputDevice.Programs.ProgramInstanceLibrary.Count > 0)
            {
                // Reads the first operation of the output's Action, so the output must carry at
                // least one operation.
                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.Programs = new Programs();
                Dictionary<string, ProgramInstanceObject> programInstanceLibrary = new Dictionary<string, ProgramInstanceObject>();
                foreach (var outputDeviceSlot in outputDevice.Programs.ProgramInstanceLibrary)
                {
                    List<string> allCurrentEntries = new List<string>();
                    List<string> deletedEntriesKeys = new List<string>();
                    ProgramInstanceObject programInstObj = new ProgramInstanceObject();
                    programInstObj.IpTable = new Programs_IpTable();
                    // Looks the slot up by key. SendtoDevice adds one details entry per output
                    // slot, so this finds a match for every slot iterated here.
                    DeviceSlotIpTableDetails slotDetails = allSlotsIpTableDetails.Where(e => e.slot == outputDeviceSlot.Key).FirstOrDefault();
                    if (slotDetails != null)
                    {
                        allCurrentEntries = slotDetails.allCurrentEntries;
                        deletedEntriesKeys = slotDetails.deletedEntriesKeys;
                    }
                    // Slots that had no dictionary change, or had nothing deleted, are left out of
                    // programInstanceLibrary. The message below is still sent even if no slot
                    // qualified, carrying an empty library.
                    if (slotDetails.dictionaryEntriesModified && deletedEntriesKeys.Any())
                    {
                        // Removes the deleted keys from the union list in place. This modifies the
                        // list held in the slot details. With the example union {A,B,C} and
                        // deleted {A}, the key list sent is {B,C}.
                        allCurrentEntries.RemoveAll((entry) => deletedEntriesKeys.Contains(entry));
                        programInstObj.IpTable.EntriesCurrentKeyList = allCurrentEntries;
                        programInstanceLibrary[outputDeviceSlot.Key] = programInstObj;
                    }
                }
                updatedDevice.Programs.ProgramInstanceLibrary = programInstanceLibrary;
                log.Write("Sending deleted keys for " + targetObject + " as " + JsonConvert.SerializeObject(updatedDevice), "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Sends the full entry objects for keys that were present in both the original and the
        /// device state. The objects are taken from the output's table, and only Entries is set on
        /// each slot's table.
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient, Device outputDevice, Device deviceState, ILog log, List<DeviceSlotIpTableDetails> allSlotsIpTableDetails)
        {
            if (outputDevice.Programs != null && outputDevice.Programs.ProgramInstanceLibrary != null && outputDevice.Programs.ProgramInstanceLibrary.Count > 0)
            {
                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.Programs = new Programs();
                Dictionary<string, ProgramInstanceObject> programInstanceLibrary = new Dictionary<string, ProgramInstanceObject>();
                foreach (var outputDeviceSlot in outputDevice.Programs.ProgramInstanceLibrary)
                {
                    List<string> outputIpTableEntryKeys = new List<string>();
                    List<string> updatedEntriesKeys = new List<string>();
                    Programs_IpTable outputDeviceIpTable = new Programs_IpTable();
                    ProgramInstanceObject programInstObj = new ProgramInstanceObject();
                    programInstObj.IpTable = new Programs_IpTable();
                    DeviceSlotIpTableDetails slotDetails = allSlotsIpTableDetails.Where(e => e.slot == outputDeviceSlot.Key).FirstOrDefault();
                    if (slotDetails != null)
                    {
                        outputIpTableEntryKeys = slotDetails.outputIpTableEntryKeys;
                        updatedEntriesKeys = slotDetails.updatedEntriesKeys;
                        outputDeviceIpTable = slotDetails.outputDeviceIpTable;
                    }
                    // The null check is needed because updatedEntriesKeys stays null when the
                    // original had no current keys. The message is still sent if no slot
                    // qualifies.
                    if (slotDetails.dictionaryEntriesModified && updatedEntriesKeys != null && updatedEntriesKeys.Any())
                    {
                        // Only keys that the output table also holds as current are sent. In the
                        // example, updated {B} is sent only if the output table contains a
                        // non-deleted B.
                        List<string> modifiedEntriesKeys = outputIpTableEntryKeys.Where(x => updatedEntriesKeys.Contains(x)).ToList();
                        log.Write("Sending updated keys for " + targetObject + " as " + JsonConvert.SerializeObject(modifiedEntriesKeys) + " for device slot " + outputDeviceSlot.Key, "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                        if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                        {
                            GenericDictionary<string, ProgramsIpTableEntryObject> updatedEntries = new GenericDictionary<string, ProgramsIpTableEntryObject>();
                            foreach (string modifiedEntryKey in modifiedEntriesKeys)
                            {
                                // The value comes from the output table, not the device state. A
                                // key found twice would still take only the first match, and one
                                // not found adds a null value.
                                ProgramsIpTableEntryObject updatedEntry = outputDeviceIpTable.Entries.Where(x => x.Key == modifiedEntryKey).Select(y => y.Value).ToList().FirstOrDefault();
                                updatedEntries.Add(modifiedEntryKey, updatedEntry);
                            }
                            programInstObj.IpTable.Entries = new GenericDictionary<string, ProgramsIpTableEntryObject>();
                            updatedEntries.ToList().ForEach(x => programInstObj.IpTable.Entries.Add(x.Key, x.Value));
                            programInstanceLibrary[outputDeviceSlot.Key] = programInstObj;
                        }
                    }
                }
                updatedDevice.Programs.ProgramInstanceLibrary = programInstanceLibrary;
                log.Write("Sending Programs->IpTable updated Dictionary entry  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Sends the entry objects for keys that are current in the device state but not among the
        /// original's remaining keys. It also sends the full key list that results from adding
        /// them.
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device outputDevice, Device deviceState, ILog log, List<DeviceSlotIpTableDetails> allSlotsIpTableDetails)
        {
            if (outputDevice.Programs != null && outputDevice.Programs.ProgramInstanceLibrary != null && outputDevice.Programs.ProgramInstanceLibrary.Count > 0)
            {
                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.Programs = new Programs();
                Dictionary<string, ProgramInstanceObject> programInstanceLibrary = new Dictionary<string, ProgramInstanceObject>();
                foreach (var outputDeviceSlot in outputDevice.Programs.ProgramInstanceLibrary)
                {
                    List<string> outputIpTableEntryKeys = new List<string>();
                    List<string> addedEntriesKeys = new List<string>();
                    List<string> originalIpTableEntryKeys = new List<string>();
                    Programs_IpTable deviceStateIpTable = new Programs_IpTable();
                    ProgramInstanceObject programInstObj = new ProgramInstanceObject();
                    programInstObj.IpTable = new Programs_IpTable();
                    DeviceSlotIpTableDetails slotDetails = allSlotsIpTableDetails.Where(e => e.slot == outputDeviceSlot.Key).FirstOrDefault();
                    if (slotDetails != null)
                    {
                        deviceStateIpTable = slotDetails.deviceStateIpTable;
                        outputIpTableEntryKeys = slotDetails.outputIpTableEntryKeys;
                        originalIpTableEntryKeys = slotDetails.originalDeviceIpTableEntryKeys;
                        addedEntriesKeys = slotDetails.addedEntriesKeys;
                    }
                    // Slots with no dictionary change or no added keys are left out. The message
                    // is still sent even if the library ends up empty.
                    if (slotDetails.dictionaryEntriesModified && addedEntriesKeys.Any())
                    {
                        // Keeps only the added keys that the output table also holds as current.
                        // In the example, added {C} survives only if the output has a non-deleted
                        // C.
                        List<string> newEntriesKeys = outputIpTableEntryKeys.Where(x => addedEntriesKeys.Contains(x)).ToList();
                        log.Write("Sending new keys  for " + targetObject + " as " + JsonConvert.SerializeObject(newEntriesKeys) + " for device slot " + outputDeviceSlot.Key, "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                        if (newEntriesKeys != null && newEntriesKeys.Any())
                        {
                            GenericDictionary<string, ProgramsIpTableEntryObject> newEntries = new GenericDictionary<string, ProgramsIpTableEntryObject>();
                            foreach (string newKey in newEntriesKeys)
                            {
                                // Appends to the list stored in the slot details, so the original
                                // keys become original plus new. In the example, {B} becomes
                                // {B,C}.
                                originalIpTableEntryKeys.Add(newKey);
                                // Unlike updated entries, new entry values are read from the
                                // device state table, not from the output table.
                                ProgramsIpTableEntryObject newEntry = deviceStateIpTable.Entries.Where(x => x.Key == newKey).Select(y => y.Value).ToList().FirstOrDefault();
                                newEntries.Add(newKey, newEntry);
                            }
                            programInstObj.IpTable.Entries = new GenericDictionary<string, ProgramsIpTableEntryObject>();
                            // Sends the complete current key list alongside the new entry objects,
                            // so the receiver sees both the added entries and the full set of
                            // keys.
                            programInstObj.IpTable.EntriesCurrentKeyList = originalIpTableEntryKeys;
                            newEntries.ToList().ForEach(x => programInstObj.IpTable.Entries.Add(x.Key, x.Value));
                            programInstanceLibrary[outputDeviceSlot.Key] = programInstObj;
                        }
                    }
                }
                updatedDevice.Programs.ProgramInstanceLibrary = programInstanceLibrary;
                log.Write("Added new entries to Programs->IpTable  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }
        /// <summary>
        /// Unlike the other three senders, this one sends only when at least one slot has the
        /// nonDictionary flag. It sends the output slot's IpTable with its dictionary parts
        /// cleared.
        /// </summary>
        private static async Task SendNonDictionaryEntries(string targetObject, IEventHubClient eventhubClient, Device outputDevice, Device deviceState, ILog log, List<DeviceSlotIpTableDetails> allSlotsIpTableDetails)
        {
            if (outputDevice.Programs != null && outputDevice.Programs.ProgramInstanceLibrary != null && outputDevice.Programs.ProgramInstanceLibrary.Count > 0)
            {
                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.Programs = new Programs();
                Dictionary<string, ProgramInstanceObject> programInstanceLibrary = new Dictionary<string, ProgramInstanceObject>();
                // The flag is set only for slots that had a dictionary change and a non-null
                // MaxEntries, so table-level values ride along only with an entry change.
                bool nonDicitonaryIpTableChangesExist = allSlotsIpTableDetails.Any(e => e.nonDicitonaryIpTableChangesExist);

                if (nonDicitonaryIpTableChangesExist)
                {
                    IEnumerable<DeviceSlotIpTableDetails> nonDicitonaryIpTableChangesSlots = allSlotsIpTableDetails.Where(e => e.nonDicitonaryIpTableChangesExist);

                    foreach (var outputDeviceSlot in nonDicitonaryIpTableChangesSlots)
                    {
                        ProgramInstanceObject programInstObj = new ProgramInstanceObject();
                        programInstObj.IpTable = new Programs_IpTable();
                        // These clear Entries and EntriesCurrentKeyList on a copy of the table
                        // held by outputDevice, so the later messages still read its entries.
                        Programs_IpTable nonDictionaryIpTable = JsonConvert.DeserializeObject<Programs_IpTable>(JsonConvert.SerializeObject(outputDeviceSlot.outputDeviceIpTable));
                        // Nulling both fields leaves only table-level properties in the payload.
                        // Entry changes are sent separately by the later senders.
                        nonDictionaryIpTable.Entries = null;
                        nonDictionaryIpTable.EntriesCurrentKeyList = null;
                        programInstObj.IpTable = nonDictionaryIpTable;
                        programInstanceLibrary[outputDeviceSlot.slot] = programInstObj;
                    }

                    updatedDevice.Programs.ProgramInstanceLibrary = programInstanceLibrary;
                    log.Write("Sending Programs->IpTable Non Dictionary values  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }


        /// <summary>
        /// Copies only cid, Region and the Operation, TargetObject and DeliveryState of one
        /// operation into a new Device. Every caller passes the output device, despite the
        /// parameter name. Programs is left unset for the caller to fill.
        /// </summary>
        private static Device BuildDevice(Device deviceState, DeviceOperation deviceOperation)
        {
            var updatedDevice = new Device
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

            return updatedDevice;
        }

        /// <summary>
        /// An entry counts as current when IsDeleted is null or false. A null table, null Entries
        /// or empty Entries all give an empty list, never null.
        /// </summary>
        private static List<string> GetCurrentEntriesKeys(Programs_IpTable ipTable)
        {
            List<string> currentEntriesKeys = (ipTable != null && ipTable.Entries != null && ipTable.Entries.Any()) ?
                                                ipTable.Entries.Where(x => x.Value.IsDeleted == null || x.Value.IsDeleted == false).Select(x => x.Key).ToList() : new List<string>();
            return currentEntriesKeys;
        }


        /// <summary>
        /// Union keeps the first list's order and then adds keys from the second that are not
        /// already present, dropping duplicates. For example, {A,B} with {B,C} gives {A,B,C}.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceIpTableCurrentKeys, List<string> outstandingIpTableCurrentKeys)
        {
            List<string> allCurrentEntries = null;
            // If only one list is non-null, that same list instance is returned rather than a
            // copy. If both are null, the result is null.
            if (deviceIpTableCurrentKeys != null && outstandingIpTableCurrentKeys != null)
                allCurrentEntries = deviceIpTableCurrentKeys.Union(outstandingIpTableCurrentKeys).ToList();
            else if (deviceIpTableCurrentKeys != null)
                allCurrentEntries = deviceIpTableCurrentKeys;
            else if (outstandingIpTableCurrentKeys != null)
                allCurrentEntries = outstandingIpTableCurrentKeys;
            return allCurrentEntries;
        }
    }
}
