/*
 * Splits an outgoing device update into separate event hub messages for two keyed collections: the
 * custom background items under RunTimeSettings.Backgrounds and the touch panels under TouchPanel.
 * For each collection, the keys in the outgoing device, the current device state and the original
 * device are compared to sort them into added, updated and deleted sets. Each non-empty set goes
 * out as its own message, built around a copy of the first operation of the outgoing device's
 * action. The collection is then cleared from the outgoing device, and whatever App data remains
 * is sent last. Backgrounds are handled before panels, and within each collection new entries go
 * first, updated ones next and deleted ones last.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Component.Models;
using Crestron.Device.Models;
using Crestron.Utilities.Models.ObjectComponents.RunTimeSettings;
using Crestron.Utilities.Models.ObjectComponents.TouchPanel;

namespace Crestron.Utilities.DictionaryComparer
{
    /// <summary>
    /// Holds no state: every method works only on its arguments, and the outgoing device passed to
    /// SendtoDevice is changed in place.
    /// </summary>
    internal class AppDictionaryComparer
    {
        /// <summary>
        /// outputDevice is the payload to deliver, deviceState supplies the values and deletion
        /// flags sent for each key, and originalDevice is the baseline that decides whether a key
        /// is new or updated. targetObject appears only in log text.
        /// </summary>
        public async Task SendtoDevice(string targetObject,
            IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState,
            Device.Models.Device originalDevice, ILog log)
        {
            // All three devices are required; if any is missing nothing is sent, not even the
            // outgoing payload.
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                // When this lacks the matching TouchPanel or RunTimeSettings.Backgrounds section,
                // no key counts as deleted.
                var deviceStateAppData = deviceState.App;

                // The null-conditional chain makes the comparison false when any level is missing,
                // so an absent or empty dictionary skips the split.
                if (outputDevice.App?.Config?.RunTimeSettings?.Backgrounds?.CustomBackgroundItems?.Count > 0)
                {
                    await SendDictionaryItems(targetObject, eventhubClient, outputDevice, deviceState,
                        originalDevice,
                        log, deviceStateAppData, AppDictionary.CustomBackgroundItems);
                    // Clearing the dictionary after its split keeps the final send from carrying
                    // the same entries again; the Backgrounds and RunTimeSettings objects stay in
                    // place.
                    outputDevice.App.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems = null;
                }

                // Panels are processed after backgrounds, so their messages follow the background
                // ones.
                if (outputDevice.App?.Config?.TouchPanel?.Panels?.Count > 0)
                {
                    await SendDictionaryItems(targetObject, eventhubClient, outputDevice, deviceState,
                        originalDevice, log,
                        deviceStateAppData, AppDictionary.Panels);
                    // Here the whole TouchPanel section is dropped as well, unlike the backgrounds
                    // branch, which keeps its parent objects.
                    outputDevice.App.Config.TouchPanel.Panels = null;
                    outputDevice.App.Config.TouchPanel = null;
                }


                // Sends the rest of the outgoing device, unchanged apart from the cleared
                // collections, whenever it still has App data.
                if (outputDevice.App != null)
                    await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
            }
        }

        


        /// <summary>
        /// Classifies the keys of one collection and sends up to three messages for it. Worked
        /// example: original keys [a, b]; device state [b, c], plus d flagged deleted; outgoing [b,
        /// c]. Deleted is [d], added is [c] and updated is [b]. The union passed on for deletion is
        /// [a, b, c].
        /// </summary>
        private static async Task SendDictionaryItems(string targetObject, IEventHubClient eventhubClient,
            Device.Models.Device outputDevice, Device.Models.Device deviceState,
            Device.Models.Device originalDevice, ILog log, App deviceStateAppData, AppDictionary appDictionary)
        {
            // Each list holds only keys whose IsDeleted is null or false, and is empty rather than
            // null when the dictionary is missing.
            var outputClientDataEntryList = GetCurrentEntriesKeys(outputDevice.App, appDictionary);
            var devicestateClientDataList = GetCurrentEntriesKeys(deviceStateAppData, appDictionary);
            var originalClientDataList = GetCurrentEntriesKeys(originalDevice.App, appDictionary);
            // The union is taken before deleted keys are removed from the original list. It is a
            // new list because neither input can be null.
            var allCurrentEntries = GetUnionOfCurrentKeys(originalClientDataList, devicestateClientDataList);

            var deletedEntriesKeys = new List<string>();
            // Deleted keys come only from the device state and are those flagged IsDeleted ==
            // true; they need not appear in the outgoing or original device.
            if (appDictionary == AppDictionary.Panels)
                deletedEntriesKeys = deviceStateAppData?.Config?.TouchPanel?.Panels != null &&
                                     deviceStateAppData.Config.TouchPanel.Panels.Any()
                    ? deviceStateAppData.Config.TouchPanel.Panels.Where(x => x.Value.IsDeleted == true).Select(x => x.Key)
                        .ToList()
                    : new List<string>();

            else
                deletedEntriesKeys = deviceStateAppData?.Config?.RunTimeSettings?.Backgrounds?.CustomBackgroundItems != null &&
                                     deviceStateAppData.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems.Any()
                    ? deviceStateAppData.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems
                        .Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList()
                    : new List<string>();

          
            // Leaves only live keys in the baseline. If every original key is now flagged deleted,
            // the list becomes empty and the else branch below treats every device-state key as
            // new.
            if (originalClientDataList != null && originalClientDataList.Any())
                if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                    originalClientDataList.RemoveAll(x => deletedEntriesKeys.Contains(x));

            List<string> updatedCurrentKeys = null;
            List<string> addedCurrentKeys;
            // With a baseline, device-state keys are split by membership in it: keys not in it are
            // added, keys in it are updated.
            if (originalClientDataList != null && originalClientDataList.Any())
            {
                addedCurrentKeys = devicestateClientDataList.Where(x => !originalClientDataList.Contains(x)).ToList();
                updatedCurrentKeys = devicestateClientDataList.Where(x => originalClientDataList.Contains(x)).ToList();
            }
            else
            {
                // Without a baseline every live device-state key counts as new, and
                // updatedCurrentKeys stays null, which SendUpdatedEntries treats as nothing to
                // send.
                addedCurrentKeys = devicestateClientDataList;
            }

            // The three sends are awaited one after another, so the messages for new, updated and
            // deleted keys are issued in that order.
            await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log,
                deviceStateAppData, outputClientDataEntryList, originalClientDataList, addedCurrentKeys,
                appDictionary);
            await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState,
                originalDevice, log, outputClientDataEntryList, updatedCurrentKeys, appDictionary);
            await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log,
                allCurrentEntries, deletedEntriesKeys, appDictionary);
        }

        /// <summary>
        /// Sends one message holding the entries whose keys were newly added and are still present
        /// in the outgoing device. Their values are copied from the device-state app passed as
        /// deviceStateAppTouchPanels. The key list is logged whenever added keys exist, but nothing
        /// is sent when the filtered set is empty.
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient,
            Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log,
            App deviceStateAppTouchPanels, List<string> outputKeyList, List<string> originalKeyList,
            List<string> addedCurrentKeys, AppDictionary appDictionary)
        {
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                // Filtering by the outgoing keys means a key that was added in the device state
                // but is absent from, or flagged deleted in, the outgoing device is not sent. The
                // keys come from a dictionary, so they are distinct and the Add calls below do not
                // meet duplicates.
                var newEntriesKeys = outputKeyList.Where(x => addedCurrentKeys.Contains(x)).ToList();
                log.Write("Sending new keys  for " + targetObject + " as " +
                          JsonConvert.SerializeObject(newEntriesKeys),
                    "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace,
                    MessageDirection.NA);

                if (newEntriesKeys != null && newEntriesKeys.Any())
                {
                    if (appDictionary == AppDictionary.Panels)
                    {
                        var updatedDevice = new Device.Models.Device
                        {
                            App = new App
                            {
                                Config = new Settings
                                {
                                    TouchPanel = new TouchPanel
                                    {
                                        Panels = new Dictionary<string, Panels>()
                                    }
                                }
                            }
                        };
                        // BuildDevice reads outputDevice.Action.Operations[0], so the outgoing
                        // device must carry an action with at least one operation.
                        updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                        // A fresh App holding only this collection and the outgoing version keeps
                        // the message's other App settings empty.
                        updatedDevice.App = new App
                        {
                            Config = new Settings
                            {
                                TouchPanel = new TouchPanel {Panels = new Dictionary<string, Panels>()}
                            },
                            Version = outputDevice?.App?.Version
                        };
                        foreach (var newKey in newEntriesKeys)
                        {
                            // Appends each sent key to the baseline list supplied by the caller.
                            originalKeyList.Add(newKey);
                            var result = deviceStateAppTouchPanels?.Config?.TouchPanel?.Panels?.Where(x => x.Key == newKey)
                                .Select(y => y.Value)
                                .FirstOrDefault();

                            // Panels flagged deleted are skipped; an entry whose IsDeleted is
                            // unset or false is sent.
                            if (result?.IsDeleted == null || result.IsDeleted != true)
                                updatedDevice.App?.Config?.TouchPanel?.Panels.Add(newKey, result);
                        }
                  
                        log.Write("Added new entries to App " + "Touch Panels Entry   " +
                                  JsonConvert.SerializeObject(updatedDevice), "", "", "",
                            outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                        await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                    }
                    else
                    {
                        var updatedDevice = new Device.Models.Device
                        {
                            App = new App
                            {
                                Config = new Settings
                                {
                                    RunTimeSettings = new RunTimeSettings
                                    {
                                        Backgrounds = new Background {CustomBackgroundItems = new Dictionary<string, CustomBackgroundItems>()}
                                    }
                                }
                            }
                        };
                        // Same envelope and App shape as for panels, but holding only the custom
                        // background items.
                        updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                        updatedDevice.App = new App
                        {
                            Config = new Settings
                            {
                                RunTimeSettings = new RunTimeSettings
                                {
                                    Backgrounds = new Background {CustomBackgroundItems = new Dictionary<string, CustomBackgroundItems>()}
                                }
                            },
                            Version = outputDevice?.App?.Version
                        };
                        foreach (var newKey in newEntriesKeys)
                        {
                            originalKeyList.Add(newKey);
                            var result = deviceStateAppTouchPanels?.Config?.RunTimeSettings?.Backgrounds
                                ?.CustomBackgroundItems
                                ?.Where(x => x.Key == newKey).Select(y => y.Value).FirstOrDefault();
                            // Unlike the panel branch, background entries are added without
                            // checking IsDeleted. The keys already exclude flagged entries because
                            // they come from the live device-state list.
                            updatedDevice.App?.Config?.RunTimeSettings?.Backgrounds?.CustomBackgroundItems.Add(newKey,
                                result);
                        }

                        log.Write(
                            "Added new entries to App CustomBackgroundItems Entry " +
                            JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "", "", "", "", "",
                            "", null, Log.Severity.Trace, MessageDirection.NA);
                        await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Sends one message with the entries whose keys exist in both the baseline and the device
        /// state and are still present in the outgoing device. An entry is included only when its
        /// device-state value differs from the original value in the fields compared below.
        /// Unchanged entries are dropped, and no message is sent when none differ.
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject,
            IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState,
            Device.Models.Device originalDevice, ILog log,
            List<string> outputLocalImagesKeys, List<string> updatedEntriesKeys, AppDictionary appDictionary)
        {
            if (updatedEntriesKeys != null && updatedEntriesKeys.Any())
            {
                // Restricts the updated keys to those still live in the outgoing device; the list
                // is logged even when it ends up empty.
                var updateDeviceEntryKeys = outputLocalImagesKeys.Where(x => updatedEntriesKeys.Contains(x)).ToList();
                log.Write("Sending updated keys for " + targetObject + " as " +
                          JsonConvert.SerializeObject(updateDeviceEntryKeys),
                    "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace,
                    MessageDirection.NA);
                if (updateDeviceEntryKeys != null && updateDeviceEntryKeys.Any())
                {
                    if (appDictionary == AppDictionary.Panels)
                    {
                        // updatedApp only gathers the changed entries. They are copied into the
                        // message afterwards, so an empty result can be detected before anything
                        // is sent.
                        var updatedApp = new App
                        {
                            Config = new Settings
                            {
                                TouchPanel = new TouchPanel()
                                {
                                    Panels = new Dictionary<string, Panels>()
                                }
                            }
                        };
                        var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                        updatedDevice.App = new App
                        {
                            Config = new Settings
                            {
                                TouchPanel = new TouchPanel {Panels = new Dictionary<string, Panels>()}
                            },
                            Version = outputDevice?.App?.Version
                        };
                        foreach (var modifiedEntryKey in updateDeviceEntryKeys)
                        {
                            // The original entry is looked up directly. When the dictionary or key
                            // is missing it is null, and the filter below then matches nothing for
                            // that key.
                            var modifiedDevice = originalDevice?.App?.Config?.TouchPanel?.Panels != null &&
                                                 originalDevice.App.Config.TouchPanel.Panels
                                                     .ContainsKey(modifiedEntryKey)
                                ? originalDevice?.App?.Config?.TouchPanel?.Panels?[
                                    modifiedEntryKey]
                                : null;
                            // A panel counts as changed only when Model or Ipid differs from the
                            // original, so a difference in any other field is not sent. For
                            // example, an original Ipid of 3 and a state Ipid of 4 with equal
                            // Model is sent.
                            var result = deviceState.App?.Config?.TouchPanel?.Panels?.Where(x =>
                                    x.Key == modifiedEntryKey &&
                                    (modifiedDevice != null &&
                                     (modifiedDevice.Model != x.Value.Model ||
                                      modifiedDevice.Ipid != x.Value.Ipid)))
                                .Select(y => y.Value).FirstOrDefault();
                            if (result != null)
                            {
                                updatedApp.Config.TouchPanel.Panels.Add(modifiedEntryKey, result);
                            }
                        }

                        // Only a non-empty set of changed panels produces a message.
                        if (updatedApp.Config.TouchPanel.Panels.Count > 0)
                        {
                            updatedApp.Config.TouchPanel.Panels.ToList().ForEach(x =>
                                updatedDevice.App.Config.TouchPanel.Panels.Add(x.Key, x.Value));
                            log.Write(
                                "Sending TouchPanel items updated Dictionary entry  " +
                                JsonConvert.SerializeObject(updatedDevice), "", "", "",
                                outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                            await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                        }
                    }
                    else
                    {
                        var updatedApp = new App
                        {
                            Config = new Settings
                            {
                                RunTimeSettings = new RunTimeSettings
                                {
                                    Backgrounds = new Background {CustomBackgroundItems = new Dictionary<string, CustomBackgroundItems>()}
                                }
                            }
                        };
                        var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                        updatedDevice.App = new App
                        {
                            Config = new Settings
                            {
                                RunTimeSettings = new RunTimeSettings
                                {
                                    Backgrounds = new Background {CustomBackgroundItems = new Dictionary<string, CustomBackgroundItems>()}
                                }
                            },
                            Version = outputDevice?.App?.Version
                        };
                        foreach (var modifiedEntryKey in updateDeviceEntryKeys)
                        {
                            // Same baseline lookup as for panels, giving null for a key the
                            // original lacks.
                            var modifiedDevice =
                                originalDevice?.App?.Config?.RunTimeSettings?.Backgrounds?.CustomBackgroundItems !=
                                null && originalDevice.App.Config.RunTimeSettings.Backgrounds
                                    .CustomBackgroundItems
                                    .ContainsKey(modifiedEntryKey)
                                    ? originalDevice?.App?.Config?.RunTimeSettings?.Backgrounds
                                        ?.CustomBackgroundItems[modifiedEntryKey]
                                    : null;
                            // A background counts as changed when FileType differs. With equal
                            // FileType, an "ImageMgmntFile" entry counts as changed when FileId or
                            // Name differs, and a "Url" entry when URL differs. For example, two
                            // "Url" entries differing only in Name are not sent, while two
                            // "ImageMgmntFile" entries differing in Name are. Any other FileType
                            // is compared on FileType alone.
                            var result = deviceState?.App?.Config?.RunTimeSettings?.Backgrounds?.CustomBackgroundItems
                                .Where(x =>
                                    x.Key == modifiedEntryKey && (modifiedDevice != null &&
                                                                  (modifiedDevice.FileType !=
                                                                   x.Value.FileType
                                                                   || (modifiedDevice.FileType ==
                                                                       "ImageMgmntFile" &&
                                                                       (modifiedDevice.FileId != x.Value.FileId
                                                                        ||
                                                                        modifiedDevice.Name !=
                                                                        x.Value.Name))
                                                                   || (modifiedDevice.FileType == "Url"
                                                                       &&
                                                                       modifiedDevice.URL !=
                                                                       x.Value.URL)))).Select(
                                    y => y.Value).FirstOrDefault();
                            if (result != null)
                                updatedApp.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems.Add(
                                    modifiedEntryKey, result);
                        }

                        // Same guard as for panels: nothing is sent unless at least one background
                        // changed.
                        if (updatedApp.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems?.Count > 0)
                        {
                            updatedApp.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems.ToList().ForEach(
                                x => updatedDevice.App.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems.Add(
                                    x.Key, x.Value));
                            log.Write(
                                "Sending CustomBackgroundItems updated Dictionary entry  " +
                                JsonConvert.SerializeObject(updatedDevice), "", "", "",
                                outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                            await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends one message listing every deleted key of the collection being processed. The keys
        /// are those flagged deleted in the device state, so they are sent even if the outgoing or
        /// original device never had them.
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject,
            IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState,
            ILog log,
            List<string> allCurrentEntries, List<string> deletedEntriesKeys, AppDictionary appDictionary)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                if (appDictionary == AppDictionary.Panels)
                {
                    // Removes the deleted keys from the union list passed in by the caller.
                    allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.App = new App
                    {
                        Config = new Settings
                        {
                            TouchPanel = new TouchPanel {Panels = new Dictionary<string, Panels>()}
                        },
                        Version = outputDevice?.App?.Version
                    };
                    // Each deleted key maps to a new empty Panels object rather than to the
                    // device-state entry, so the message carries the key but none of that entry's
                    // data.
                    deletedEntriesKeys.ForEach(x =>
                        updatedDevice.App.Config.TouchPanel.Panels.Add(x, new Panels()));
                    log.Write(
                        "Sending deleted keys for Touch panels " + targetObject + " as " +
                        JsonConvert.SerializeObject(updatedDevice.App.Config.TouchPanel.Panels.Keys),
                        "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace,
                        MessageDirection.NA);
                    // The log above uses the device state's cid, while the message goes to the cid
                    // and Region copied from the outgoing device.
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
                else
                {
                    allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.App = new App
                    {
                        Config = new Settings
                        {
                            RunTimeSettings = new RunTimeSettings
                            {
                                Backgrounds = new Background {CustomBackgroundItems = new Dictionary<string, CustomBackgroundItems>()}
                            }
                        },
                        Version = outputDevice?.App?.Version
                    };
                    // As for panels, each deleted key is sent with a new empty
                    // CustomBackgroundItems value.
                    deletedEntriesKeys.ForEach(x =>
                        updatedDevice.App.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems.Add(x,
                            new CustomBackgroundItems()));
                    log.Write(
                        "Sending deleted keys for CustomBackgroundItems " + targetObject + " as " +
                        JsonConvert.SerializeObject(updatedDevice.App.Config.RunTimeSettings.Backgrounds
                            .CustomBackgroundItems.Keys),
                        "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace,
                        MessageDirection.NA);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Creates the envelope for a split-off message from the cid and Region of the given
        /// device. It holds a single operation whose Operation, TargetObject and DeliveryState are
        /// copied from the given operation. Callers pass the outgoing device and its first
        /// operation, then set App themselves.
        /// </summary>
        private static Device.Models.Device BuildDevice(Device.Models.Device deviceState,
            DeviceOperation deviceOperation)
        {
            // Only the three copied fields are set on the new operation; the rest keep their
            // defaults.
            Device.Models.Device updatedDevice = new Device.Models.Device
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
        /// Lists the live keys of one collection in the given app, meaning keys whose IsDeleted is
        /// null or false. A null app, a missing section or an empty dictionary gives an empty list,
        /// never null.
        /// </summary>
        private static List<string> GetCurrentEntriesKeys(App appTouchPanelsData, AppDictionary appDictionary)
        {
            var result = new List<string>();

            // Any value other than CustomBackgroundItems selects the touch panel dictionary.
            if (AppDictionary.CustomBackgroundItems == appDictionary)
            {
                result = appTouchPanelsData?.Config?.RunTimeSettings?.Backgrounds?.CustomBackgroundItems != null &&
                         appTouchPanelsData.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems.Any()
                    ? appTouchPanelsData?.Config?.RunTimeSettings?.Backgrounds?.CustomBackgroundItems.Where(x =>
                            x.Value.IsDeleted == null || x.Value.IsDeleted == false)
                        .Select(x => x.Key).ToList()
                    : new List<string>();
            }
            else
            {
                result = appTouchPanelsData?.Config?.TouchPanel?.Panels != null &&
                         appTouchPanelsData.Config.TouchPanel.Panels.Any()
                    ? appTouchPanelsData?.Config?.TouchPanel?.Panels.Where(x =>
                            x.Value.IsDeleted == null || x.Value.IsDeleted == false)
                        .Select(x => x.Key).ToList()
                    : new List<string>();
            }

            return result;
        }

        /// <summary>
        /// Merges two key lists without duplicates, keeping the first list's order followed by any
        /// new keys from the second. For example, [a, b] and [b, c] give [a, b, c].
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceList, List<string> outstandingList)
        {
            List<string> result = null;
            // When only one list is non-null, that same instance is returned, and two nulls give
            // null.
            if (deviceList != null && outstandingList != null)
                result = deviceList.Union(outstandingList).ToList();
            else if (deviceList != null)
                result = deviceList;
            else if (outstandingList != null) result = outstandingList;

            return result;
        }
    }
}
