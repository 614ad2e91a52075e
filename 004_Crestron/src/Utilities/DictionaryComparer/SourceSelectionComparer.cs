/*
 * Splits a device's source-selection configuration change into separate event-hub messages for
 * added, updated and deleted entries, by comparing dictionary keys across the outgoing device, the
 * stored device state and the original device. SendtoDevice works out the key sets and then calls
 * the three senders in that order. Each sender builds a fresh device through BuildDevice, carrying
 * only cid, Region, a copy of the first operation, the configuration Version and the entries for
 * its group. Keys whose entry has IsDeleted true count as deleted; every other key counts as
 * current.
 */
using Crestron.Component.Models;
using Crestron.Device.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComparer
{
    internal class SourceSelectionComparer
    {
        /// <summary>
        /// Does nothing unless all three devices are non-null. Example: original active {A,B},
        /// state active {B,C} with A flagged deleted, output active {B,C}. Then new sends C (with
        /// the state's value), updated sends B (with the output's value), and deleted sends A as an
        /// empty entry.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                SourceSelectionConfiguration deviceStateSourceSelectionData = deviceState.SourceSelectionConfiguration;
                // Each of these three lists holds only non-deleted keys, and each is an empty list
                // rather than null when the configuration or its Sources is missing.
                List<string> outputsourceSelectionEntryList = GetCurrentEntriesKeys(outputDevice.SourceSelectionConfiguration);
                List<string> devicestateSourceSelectionList = GetCurrentEntriesKeys(deviceStateSourceSelectionData);
                List<string> originalSourceSelectionList = GetCurrentEntriesKeys(originalDevice.SourceSelectionConfiguration);

                // With no output entries, no per-entry messages are sent. The whole output device
                // goes out only if its configuration object exists.
                if (outputDevice.SourceSelectionConfiguration != null && outputDevice.SourceSelectionConfiguration.Sources != null && outputDevice.SourceSelectionConfiguration.Sources.Count > 0)
                {
                    // The union is taken before deleted keys are removed from the original list.
                    // In the example it is [A,B,C], and SendDeletedEntries later strips A from it.
                    List<string> allCurrentEntries = GetUnionOfCurrentKeys(originalSourceSelectionList, devicestateSourceSelectionList);
                    // Only keys that the device state explicitly marks IsDeleted true count as
                    // deleted. Keys that have simply disappeared from the state are not treated as
                    // deletions.
                    List<string> deletedEntriesKeys = deviceStateSourceSelectionData?.Sources != null && deviceStateSourceSelectionData.Sources.Any() ?
                                                    deviceStateSourceSelectionData.Sources.Where(x => x.Value.IsDeleted != null && x.Value.IsDeleted == true).Select(x => x.Key).ToList() : new List<string>();

                    // Removing deleted keys from the original list keeps them out of the updated
                    // set. A key active in the original but deleted in the state therefore
                    // produces only a delete message.
                    if (originalSourceSelectionList != null && originalSourceSelectionList.Any())
                        if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                            originalSourceSelectionList.RemoveAll(x => deletedEntriesKeys.Contains(x));

                    List<string> updatedCurrentKeys = null;
                    List<string> addedCurrentKeys;
                    // When the original has no surviving keys, every state key counts as new and
                    // updatedCurrentKeys stays null, so no update message is sent.
                    if (originalSourceSelectionList != null && originalSourceSelectionList.Any())
                    {
                        // In the example the original list is [B] after removal, so C is added and
                        // B is updated.
                        addedCurrentKeys = devicestateSourceSelectionList.Where(x => !originalSourceSelectionList.Contains(x)).ToList();
                        updatedCurrentKeys = devicestateSourceSelectionList.Where(x => originalSourceSelectionList.Contains(x)).ToList();
                    }
                    else
                        addedCurrentKeys = devicestateSourceSelectionList;

                    // The three sends are awaited one after another: new first, then updated, then
                    // deleted.
                    await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceStateSourceSelectionData, outputsourceSelectionEntryList, originalSourceSelectionList, addedCurrentKeys);
                    await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, outputsourceSelectionEntryList, updatedCurrentKeys);
                    await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);

                    // Sources is cleared so that the final send carries only the remaining
                    // configuration fields, not the entries already sent individually.
                    outputDevice.SourceSelectionConfiguration.Sources = null;
                    // Reflection checks every public property of the configuration. The whole
                    // device is sent only if at least one property other than the now-null Sources
                    // still has a value, such as Version.
                    bool isPropertiesNull = outputDevice.SourceSelectionConfiguration.GetType().GetProperties().All(p => p.GetValue(outputDevice.SourceSelectionConfiguration) == null);
                    if (!isPropertiesNull)
                        await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                }
                else
                {
                    // Sources is null or empty here, so the output device is sent as-is.
                    if (outputDevice.SourceSelectionConfiguration != null)
                    {
                        await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Sends one message holding the keys that are both newly present in the state and active
        /// in the output. The values are taken from the device state, not from the output device.
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, SourceSelectionConfiguration deviceStateSourceSelection, List<string> outputKeyList, List<string> originalKeyList, List<string> addedCurrentKeys)
        {
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                // Filtering over the output's keys keeps the output's order and drops state-only
                // keys the output no longer holds. If nothing remains, only the log line is
                // written.
                var addedEntryKeys = outputKeyList.Where(x => addedCurrentKeys.Contains(x)).ToList();

                log.Write("Sending new keys  for " + targetObject + " as " + JsonConvert.SerializeObject(addedEntryKeys), "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                if (addedEntryKeys != null && addedEntryKeys.Any())
                {
                    SourceSelectionConfiguration newCustomList = new SourceSelectionConfiguration { Sources = new Dictionary<string, SourceSelectionConfigurationSource>() };

                    Device.Models.Device updatedDevice = new Device.Models.Device();
                    // BuildDevice reads Operations[0], so the output device must have an Action
                    // with at least one operation.
                    updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.SourceSelectionConfiguration = new SourceSelectionConfiguration { Sources = new Dictionary<string, SourceSelectionConfigurationSource>(), Version = outputDevice != null && outputDevice.SourceSelectionConfiguration != null ? outputDevice.SourceSelectionConfiguration.Version : null };
                    foreach (var newKey in addedEntryKeys)
                    {
                        // Sent keys are appended to the caller's original key list. This happens
                        // after the added and updated sets have been computed, so it does not
                        // change them.
                        originalKeyList.Add(newKey);
                        // The key came from the state's active keys, so the lookup is expected to
                        // find it. FirstOrDefault would yield null otherwise.
                        SourceSelectionConfigurationSource updatedEntry = deviceStateSourceSelection?.Sources?.Where(y => y.Key == newKey).Select(y => y.Value).ToList()?.FirstOrDefault();
                        newCustomList.Sources.Add(newKey, updatedEntry);
                    }
                    newCustomList.Sources.ToList().ForEach(x => updatedDevice.SourceSelectionConfiguration.Sources.Add(x.Key, x.Value));
                    log.Write("Added new entries to SourceSelection Configuration Entry   " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }
        /// <summary>
        /// Sends one message with the output device's current values for keys that exist in both
        /// the original and the state and are active in the output.
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, List<string> outputSourceSelectionEntryKeys, List<string> updatedEntriesKeys)
        {
            if (updatedEntriesKeys != null && updatedEntriesKeys.Any())
            {
                // As with new entries, the output's key order is kept, and keys missing from the
                // output are skipped.
                var modifiedEntriesKeys = outputSourceSelectionEntryKeys.Where(x => updatedEntriesKeys.Contains(x)).ToList();

                log.Write("Sending SourceSelection updated keys for " + targetObject + " as " + JsonConvert.SerializeObject(modifiedEntriesKeys), "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                {
                    SourceSelectionConfiguration newCustomList = new SourceSelectionConfiguration { Sources = new Dictionary<string, SourceSelectionConfigurationSource>() };
                    Device.Models.Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.SourceSelectionConfiguration = new SourceSelectionConfiguration { Sources = new Dictionary<string, SourceSelectionConfigurationSource>(), Version = outputDevice != null && outputDevice.SourceSelectionConfiguration != null ? outputDevice.SourceSelectionConfiguration.Version : null };
                    foreach (var modifiedEntryKey in modifiedEntriesKeys)
                    {
                        // The value is read from the output device, so the update carries what is
                        // about to be sent, not the stored state.
                        SourceSelectionConfigurationSource updatedEntry = outputDevice.SourceSelectionConfiguration.Sources.Where(x => x.Key == modifiedEntryKey).Select(y => y.Value).ToList().FirstOrDefault();
                        newCustomList.Sources.Add(modifiedEntryKey, updatedEntry);
                    }
                    newCustomList.Sources.ToList().ForEach(x => updatedDevice.SourceSelectionConfiguration.Sources.Add(x.Key, x.Value));
                    log.Write("Sending SourceSelection configuration updated Dictionary entry  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }
        /// <summary>
        /// Sends one message in which every deleted key maps to a new, empty
        /// SourceSelectionConfigurationSource. The caller's union list loses those keys as a side
        /// effect.
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                Device.Models.Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.SourceSelectionConfiguration = new SourceSelectionConfiguration { Sources = new Dictionary<string, SourceSelectionConfigurationSource>(), Version = outputDevice != null && outputDevice.SourceSelectionConfiguration != null ? outputDevice.SourceSelectionConfiguration.Version : null };
                // Each key appears only once, because the keys come from a dictionary.
                deletedEntriesKeys.ForEach(x => updatedDevice.SourceSelectionConfiguration.Sources.Add(x, new SourceSelectionConfigurationSource()));
                log.Write("Sending deleted keys for SourceSelection Configuration " + targetObject + " as " + JsonConvert.SerializeObject(updatedDevice.SourceSelectionConfiguration.Sources.Keys), "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Copies identity and routing fields plus the operation's Operation, TargetObject and
        /// DeliveryState into a new device holding a single operation. All other fields of the
        /// source device are left at their defaults.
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

        private static List<string> GetCurrentEntriesKeys(SourceSelectionConfiguration sourceSelectionConfigurationData)
        {
            // Entries whose IsDeleted is null or false count as current. A missing configuration
            // or empty Sources gives an empty list.
            List<string> currentKeyList = sourceSelectionConfigurationData?.Sources != null && sourceSelectionConfigurationData.Sources.Any() ? sourceSelectionConfigurationData.Sources.Where(x => x.Value.IsDeleted == null || x.Value.IsDeleted == false).Select(x => x.Key).ToList() : new List<string>();
            return currentKeyList;
        }

        /// <summary>
        /// Union drops duplicates and keeps first-seen order, original keys first. If only one list
        /// is non-null, that same list instance is returned rather than a copy.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceList, List<string> outstandingList)
        {
            List<string> union = null;
            if (deviceList != null && outstandingList != null)
                union = deviceList.Union(outstandingList).ToList();
            else if (deviceList != null)
                union = deviceList;
            else if (outstandingList != null)
                union = outstandingList;
            // This is null only when both inputs are null. SendtoDevice always passes non-null
            // lists.
            return union;
        }
    }
}
