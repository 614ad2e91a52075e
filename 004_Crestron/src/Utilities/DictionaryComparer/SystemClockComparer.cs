using Crestron.Component.Models;
using Crestron.Device.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Crestron.Utilities.DictionaryComparer
{
    
    /// <summary>
    /// Compairs two Device system clock and send changes to dashboard
    /// </summary>
    internal class SystemClockComparer
    {
        /// <summary>
        /// Sends the system clock compared to the device updated.
        /// </summary>
        /// <param name="targetObject">The target object.</param>
        /// <param name="eventhubClient">The eventhub client.</param>
        /// <param name="outputDevice">The output device.</param>
        /// <param name="deviceState">State of the device.</param>
        /// <param name="originalDevice">The original device.</param>
        /// <param name="log">The log.</param>
        /// <returns>
        /// Task.
        /// </returns>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            // If any of the three devices is null, nothing is sent.
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                var originalServersCurrentKeys = GetCurrentEntriesKeys(originalDevice.SystemClock);
                var deviceSystemClock = deviceState.SystemClock;
                var outputServersCurrentKeyList = GetCurrentEntriesKeys(outputDevice.SystemClock);
                var deviceServersCurrentKeyList = GetCurrentEntriesKeys(deviceSystemClock);

                // The key lists above tolerate a null clock, but with no output clock nothing is
                // sent.
                if (outputDevice.SystemClock == null)
                {
                    return;
                }

                // Logic for removing new keys and sending deleted keys across
                if (outputDevice.SystemClock.Ntp?.Servers == null && outputDevice.SystemClock.Ntp?.ServersCurrentKeyList == null)
                {
                    await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                }
                else
                {
                    // Deleted keys come from the device state, not the output device, and are the
                    // entries flagged IsDeleted.
                    var deletedEntriesKeys = deviceSystemClock?.Ntp?.Servers?.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList() ?? new List<string>();

                    // The union is taken before deleted keys are removed from the original list
                    // below, so it still holds them, and SendDeletedEntries strips them again.
                    // Example: original [a,b,c], deleted [c] and device [a,b,d] give the union
                    // [a,b,c,d] and a deleted-keys message listing [a,b,d].
                    var allCurrentEntries = GetUnionOfCurrentKeys(originalServersCurrentKeys, deviceServersCurrentKeyList);

                    // Remove Deleted events from fist run os sendings deleted keys
                    if ((originalServersCurrentKeys != null && originalServersCurrentKeys.Any()) && (deletedEntriesKeys != null && deletedEntriesKeys.Any()))
                    {
                        // Without this, deleted keys would reappear in the key list sent with the
                        // new entries. If this empties the list, every device key is treated as
                        // added and no update message is sent.
                        originalServersCurrentKeys.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                    }

                    //Identify new and updated Entries so that we avoid updating the same thing twice
                    List<string> addedCurrentKeys = null;
                    List<string> updatedCurrentKeys = null;
                    if (originalServersCurrentKeys != null && originalServersCurrentKeys.Any())
                    {
                        // Device keys not in the original count as added, and those in it count as
                        // updated. updatedCurrentKeys stays null in the else branch, which makes
                        // SendUpdatedEntries send nothing.
                        addedCurrentKeys = deviceServersCurrentKeyList.Where(entry => !originalServersCurrentKeys.Contains(entry)).ToList();
                        updatedCurrentKeys = deviceServersCurrentKeyList.Where(entry => originalServersCurrentKeys.Contains(entry)).ToList();
                    }
                    else
                    {
                        //case when all the keys are new this would have been an emptylist
                        addedCurrentKeys = deviceServersCurrentKeyList;
                    }

                    //sending new entries to poipulate the dictionary in BE
                    await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceSystemClock, outputServersCurrentKeyList, originalServersCurrentKeys, addedCurrentKeys);

                    //Send actual updates to dashboard come here if there is already an existing key
                    await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, outputServersCurrentKeyList, updatedCurrentKeys);

                    //sned removed entries after sending all new entries to actually remove the keys from the dictionary
                    await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);

                    //The key list would be present but the Ntp object below is to ensure that the dictionary gets removed
                    outputDevice.SystemClock.Ntp.ServersCurrentKeyList = null;
                    outputDevice.SystemClock.Ntp.Servers = null;
                    var jsonStr1 = JsonConvert.SerializeObject(outputDevice.SystemClock.Ntp, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    var emptyCheck = JObject.Parse(jsonStr1);
                    // Serialization skipped nulls, so no properties means every remaining Ntp
                    // field was null, and Ntp is then dropped from the message.
                    if (emptyCheck.Count <= 0)
                    {
                        // removing the Ntp object when there are no current keys and send the device to BE
                        outputDevice.SystemClock.Ntp = null;
                    }
                    // The final message goes only when one of these four settings is set. Other
                    // Ntp fields alone do not trigger it.
                    if (outputDevice.SystemClock?.Sntp != null || outputDevice.SystemClock?.TimeZone != null || outputDevice.SystemClock?.Ntp?.ForceSynchronizationNow != null || outputDevice.SystemClock?.Ntp?.IsEnabled != null)
                    {
                        //sending the Ntp entirely removed to remove all the residual keys where ever there is need to security check rather than sending an empty device. This condition is to send other keys to remove. case where other keys are sent without the Ntp entirely
                        await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                    }
                }
            }
        }

        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                // Only the first operation is copied, so Action must hold at least one operation.
                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                // Each partial message carries the output clock's Version alongside the single
                // part being sent.
                updatedDevice.SystemClock = new SystemClock { Ntp = new Ntp(), Version = outputDevice != null ? outputDevice.SystemClock?.Version : null };
                updatedDevice.SystemClock.Ntp.ServersCurrentKeyList = allCurrentEntries;
                log.Write("Sending deleted keys for " + targetObject + " as " + JsonConvert.SerializeObject(updatedDevice.SystemClock.Ntp?.ServersCurrentKeyList), "", "", "", deviceState.cid, "");
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Sends the updated entries. updating the values in the existing keys when there is update to the
        /// existing key valuve
        /// </summary>
        /// <param name="targetObject">The target object.</param>
        /// <param name="eventhubClient">The eventhub client.</param>
        /// <param name="outputDevice">The output device.</param>
        /// <param name="deviceState">State of the device.</param>
        /// <param name="log">The log.</param>
        /// <param name="outputServersCurrentKeyList">The output servers current key list.</param>
        /// <param name="updatedCurrentKeys">The updated current keys.</param>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log,
            List<string> outputServersCurrentKeyList, List<string> updatedCurrentKeys)
        {
            if (updatedCurrentKeys != null && updatedCurrentKeys.Any())
            {
                // This keeps only the updated keys that the output device still lists as current,
                // and their values are taken from the output device. Example: updated [a,b] with
                // output keys [a,d] sends only a.
                var modifiedEntryKeys = outputServersCurrentKeyList.Where(entry => updatedCurrentKeys.Contains(entry)).ToList();
                log.Write("Sending updated keys for " + targetObject + " as " + JsonConvert.SerializeObject(modifiedEntryKeys), "", "", "", deviceState.cid, "");
                if (modifiedEntryKeys != null && modifiedEntryKeys.Any())
                {
                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.SystemClock = new SystemClock { Ntp = new Ntp(), Version = outputDevice != null ? outputDevice.SystemClock?.Version : null };
                    updatedDevice.SystemClock.Ntp.Servers = new GenericDictionary<string, Servers>();
                    //extract modified entries keys and send single Dictionary Object
                    foreach (var modifiedEntryKey in modifiedEntryKeys)
                    {
                        if (outputDevice.SystemClock != null)
                        {
                            var modifiedEntryValue = outputDevice.SystemClock.Ntp?.Servers?.Where(x => x.Key == modifiedEntryKey).Select(y => y.Value).FirstOrDefault();
                            updatedDevice.SystemClock.Ntp?.Servers?.Add(modifiedEntryKey, modifiedEntryValue);
                        }
                    }
                    log.Write("Sending SystemClock updated Dictionary entry  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "");
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Sends the new entries. Adding new entries to the dictionary of ntp servers
        /// </summary>
        /// <param name="targetObject">The target object.</param>
        /// <param name="eventhubClient">The eventhub client.</param>
        /// <param name="outputDevice">The output device.</param>
        /// <param name="deviceState">State of the device.</param>
        /// <param name="log">The log.</param>
        /// <param name="deviceStateSystemClock">The device state system clock.</param>
        /// <param name="outputServersCurrentKeyList">The output servers current key list.</param>
        /// <param name="originalServersCurrentKeyList">The original servers current key list.</param>
        /// <param name="addedCurrentKeys">The added current keys.</param>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, SystemClock deviceStateSystemClock,
            List<string> outputServersCurrentKeyList, List<string> originalServersCurrentKeyList, List<string> addedCurrentKeys)
        {
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                // Only keys that are added relative to the original and also current, not deleted,
                // in the output servers are sent. Their values come from the device state, not
                // from the output device.
                var newKeys = outputServersCurrentKeyList.Where(entry => addedCurrentKeys.Contains(entry)).ToList();
                log.Write("Sending new keys  for " + targetObject + " as " + JsonConvert.SerializeObject(newKeys), "", "", "", deviceState.cid, "");
                if (newKeys != null && newKeys.Any())
                {
                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.SystemClock = new SystemClock { Ntp = new Ntp(), Version = outputDevice != null ? outputDevice.SystemClock?.Version : null };
                    updatedDevice.SystemClock.Ntp.Servers = new GenericDictionary<string, Servers>();
                    //extract all new entries keys and send the single Dictionary Object of new entries
                    foreach (var newKey in newKeys)
                    {
                        // This mutates the caller's original key list, so the key list sent here
                        // is the surviving original keys plus the new ones. With original [a,b]
                        // and new [d] it sends Servers {d} and key list [a,b,d].
                        originalServersCurrentKeyList.Add(newKey);
                        var newValue = deviceStateSystemClock.Ntp?.Servers?.Where(x => x.Key == newKey).Select(y => y.Value).FirstOrDefault();
                        updatedDevice.SystemClock.Ntp.Servers.Add(newKey, newValue);
                    }
                    updatedDevice.SystemClock.Ntp.ServersCurrentKeyList = originalServersCurrentKeyList;
                    log.Write("Added new entries to SystemClock  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "");
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Builds the device.                system clock manupulation
        /// </summary>
        /// <param name="deviceState">State of the device.</param>
        /// <param name="deviceOperation">The device operation.</param>
        /// <returns>
        /// Device.
        /// </returns>
        private static Device.Models.Device BuildDevice(Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            // The message carries only cid, Region and a copy of the one given operation, and
            // callers set SystemClock afterwards. Callers pass the output device as deviceState.
            Device.Models.Device device = new Device.Models.Device
            {
                cid = deviceState.cid,
                Region = deviceState.Region,
                Action = new MergeAction()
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

        /// <summary>
        /// Gets the current entries keys.
        /// </summary>
        /// <param name="systemClock">The system clock.</param>
        /// <returns>The list of dictionary key strings</returns>
        private static List<string> GetCurrentEntriesKeys(SystemClock systemClock)
        {
            // This never returns null: a missing clock, Ntp or empty dictionary gives an empty
            // list. Entries flagged IsDeleted are left out.
            return systemClock != null && systemClock.Ntp?.Servers != null && systemClock.Ntp.Servers.Any() ? systemClock.Ntp?.Servers?.Where(x => x.Value.IsDeleted != true).Select(x => x.Key).ToList() : new List<string>();
        }

        /// <summary>
        /// Gets the union of current keys.
        /// </summary>
        /// <param name="deviceServersCurrentKeyList">The device servers current key list.</param>
        /// <param name="outstandingServersCurrentKeyList">The outstanding servers current key list.</param>
        /// <returns>The key list union</returns>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceServersCurrentKeyList, List<string> outstandingServersCurrentKeyList)
        {
            List<string> allCurrentEntries = null;
            if (deviceServersCurrentKeyList != null && outstandingServersCurrentKeyList != null)
            {
                // Union drops duplicates and keeps first-seen order. With both lists present the
                // result is a new list. With only one present, that same instance is returned, so
                // later removals would change the caller's list.
                allCurrentEntries = deviceServersCurrentKeyList.Union(outstandingServersCurrentKeyList).ToList();
            }
            else if (deviceServersCurrentKeyList != null)
            {
                allCurrentEntries = deviceServersCurrentKeyList;
            }
            else if (outstandingServersCurrentKeyList != null)
            {
                allCurrentEntries = outstandingServersCurrentKeyList;
            }

            return allCurrentEntries;
        }
    }
}
