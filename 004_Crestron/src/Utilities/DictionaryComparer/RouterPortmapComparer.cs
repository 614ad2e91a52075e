/*
 * Splits a router port-map change into separate event hub messages, one per kind of change.
 * SendtoDevice gathers the non-deleted port-map keys of the output, device-state and original
 * devices and sorts the device-state keys into added and updated against the original keys. It
 * also collects the keys flagged deleted, then calls SendNewEntries, SendUpdatedEntries and
 * SendDeletedEntries in that order. Each helper builds a bare device with BuildDevice, fills in
 * only its own slice of the port map or current key list, logs it and sends it. The port map is
 * then stripped from the output device, and the remaining router settings go out on their own.
 */
using Crestron.Component.Models;
using Crestron.Device.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComparer
{
    internal class RouterPortmapComparer
    {
        /// <summary>
        /// Sends nothing unless all three devices are given and the output device has a Router.
        /// Example: original keys {a,b} and device-state entries a, b (IsDeleted true) and c give
        /// deleted {b}, added {c}, updated {a}, and {a,c} as the key list in the deleted message.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, global::Crestron.Device.Models.Device outputDevice, global::Crestron.Device.Models.Device deviceState, global::Crestron.Device.Models.Device originalDevice, ILog log)
        {
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                Router deviceStateRouter = deviceState.Router;
                // Each list holds only keys whose entry has IsDeleted null or false; it is empty,
                // never null, when the router or its port map is missing.
                List<string> outputRouterPortmapKeys = GetCurrentEntriesKeys(outputDevice.Router);
                List<string> devicestateRouterPortmapKeys = GetCurrentEntriesKeys(deviceStateRouter);
                List<string> originalDeviceRouterPortmapKeys = GetCurrentEntriesKeys(originalDevice.Router);

                // Send the appropriate emulator generated output back to the device
                if (outputDevice.Router != null)
                {
                    if (outputDevice.Router.PortMap == null && outputDevice.Router.PortMapCurrentKeyList == null)
                    {
                        await eventhubClient.Send<global::Crestron.Device.Models.Device>(outputDevice.Region, outputDevice.cid, outputDevice);
                    }
                    else
                    {
                        // Built as a new list before deleted keys are removed from the original
                        // list, so that later removal does not reach it; it already holds every
                        // device-state key, including added ones.
                        List<string> allCurrentEntries = GetUnionOfCurrentKeys(originalDeviceRouterPortmapKeys, devicestateRouterPortmapKeys);

                        // Keys whose device-state entry has IsDeleted true; these are absent from
                        // devicestateRouterPortmapKeys, so they reach the union only through the
                        // original list.
                        List<string> deletedEntriesKeys = deviceStateRouter != null && deviceStateRouter.PortMap != null && deviceStateRouter.PortMap.Any() ? deviceStateRouter.PortMap.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList() : new List<string>();
                        // Removing deleted keys here keeps them out of the updated set and out of
                        // the key list sent with new entries.
                        if (originalDeviceRouterPortmapKeys != null && originalDeviceRouterPortmapKeys.Any() && deletedEntriesKeys != null && deletedEntriesKeys.Any())
                            originalDeviceRouterPortmapKeys.RemoveAll(x => deletedEntriesKeys.Contains(x));

                        List<string> updatedEntriesKeys = null;
                        List<string> addedEntriesKeys;
                        // With no original keys, every device-state key counts as added and
                        // updatedEntriesKeys stays null, which SendUpdatedEntries treats as
                        // nothing to send.
                        if (originalDeviceRouterPortmapKeys != null && originalDeviceRouterPortmapKeys.Any())
                        {
                            addedEntriesKeys = devicestateRouterPortmapKeys.Where(x => !(originalDeviceRouterPortmapKeys.Contains(x))).ToList();
                            updatedEntriesKeys = devicestateRouterPortmapKeys.Where(x => originalDeviceRouterPortmapKeys.Contains(x)).ToList();
                        }
                        else
                            addedEntriesKeys = devicestateRouterPortmapKeys;

                        // SendNewEntries appends to originalDeviceRouterPortmapKeys, but
                        // updatedEntriesKeys was computed beforehand, so the update set is
                        // unaffected.
                        await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceStateRouter, outputRouterPortmapKeys,
                            originalDeviceRouterPortmapKeys, addedEntriesKeys);

                        await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, outputRouterPortmapKeys, updatedEntriesKeys);

                        await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);

                        // The port map has already gone out in the partial messages, so it is
                        // cleared on the caller's output device.
                        outputDevice.Router.PortMapCurrentKeyList = null;
                        outputDevice.Router.PortMap = null;

                        // A last message is sent only when at least one non-port-map router
                        // setting is present.
                        if (outputDevice.Router.AdapterId != null || outputDevice.Router.AutomaticMode != null ||
                            outputDevice.Router.RouterPrefix != null || outputDevice.Router.RouterOnlineDelay != null ||
                            outputDevice.Router.IsIsolationModeEnabled != null)
                            await eventhubClient.Send<global::Crestron.Device.Models.Device>(outputDevice.Region, outputDevice.cid, outputDevice);
                    }
                }
            }
        }

        /// <summary>
        /// The message's router carries only the current key list minus the deleted keys, with no
        /// port map, so deleted keys show only by their absence from that list.
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, global::Crestron.Device.Models.Device outputDevice,
            global::Crestron.Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedPortmapKeys)
        {
            if (deletedPortmapKeys != null && deletedPortmapKeys.Any())
            {
                allCurrentEntries.RemoveAll(entry => deletedPortmapKeys.Contains(entry));

                global::Crestron.Device.Models.Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.Router = new Router();
                updatedDevice.Router.PortMapCurrentKeyList = allCurrentEntries;
                log.Write($"Sending deleted keys for {targetObject} as {JsonConvert.SerializeObject(updatedDevice.Router.PortMapCurrentKeyList)}", "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                await eventhubClient.Send<Device.Models.Device>(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Sends the updated keys that also appear in the output port map, with values taken from
        /// the output device, and sets no current key list. Example: updated {a,b} and output keys
        /// {a,c} send only entry a.
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient, global::Crestron.Device.Models.Device outputDevice,
            global::Crestron.Device.Models.Device deviceState, ILog log, List<string> outputRouterPortmapKeys, List<string> updatedRouterPortmapKeys)
        {
            if (updatedRouterPortmapKeys != null && updatedRouterPortmapKeys.Any())
            {
                // The keys are logged before the emptiness check, so an empty list is still logged
                // even though no message follows.
                List<string> modifiedEntriesKeys = outputRouterPortmapKeys.Where(x => updatedRouterPortmapKeys.Contains(x)).ToList();
                log.Write($"Sending updated keys for {targetObject} as {JsonConvert.SerializeObject(modifiedEntriesKeys)}", "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                {
                    GenericDictionary<string, PortMapObject> updatedEntries = new GenericDictionary<string, PortMapObject>();
                    global::Crestron.Device.Models.Device updatedDevice =
                        BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.Router = new Router();
                    updatedDevice.Router.PortMap = new GenericDictionary<string, PortMapObject>();
                    foreach (string modifiedEntryKey in modifiedEntriesKeys)
                    {
                        // Each key came from this same output port map, so a matching entry
                        // exists.
                        PortMapObject updatedEntry = outputDevice.Router.PortMap.Where(x => x.Key == modifiedEntryKey)
                            .Select(y => y.Value).ToList().FirstOrDefault();
                        updatedEntries.Add(modifiedEntryKey, updatedEntry);
                    }

                    updatedEntries.ToList().ForEach(x => updatedDevice.Router.PortMap.Add(x.Key, x.Value));

                    log.Write($"Sending Router updated Dictionary entry  {JsonConvert.SerializeObject(updatedDevice)}",
                        "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                    await eventhubClient.Send<global::Crestron.Device.Models.Device>(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Sends the added keys that the output port map also holds, with values taken from device
        /// state, plus a key list of the original keys and these new ones. Example: original {a,b},
        /// added {c,d} and output keys {a,c} send entry c with {a,b,c}.
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, global::Crestron.Device.Models.Device outputDevice,
            global::Crestron.Device.Models.Device deviceState, ILog log, Router deviceStateRouter, List<string> outputRouterPortmapKeys,
            List<string> originalRouterPortmapKeys, List<string> addedEntriesKeys)
        {
            if (addedEntriesKeys != null && addedEntriesKeys.Any())
            {
                List<string> newEntriesKeys = outputRouterPortmapKeys.Where(x => addedEntriesKeys.Contains(x)).ToList();

                log.Write($"Sending new keys  for {targetObject} as {JsonConvert.SerializeObject(newEntriesKeys)}", "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                if (newEntriesKeys != null && newEntriesKeys.Any())
                {
                    // get the new added entry from the Device State because the new entry will have the "LocalIp" 
                    GenericDictionary<string, PortMapObject> newEntries = new GenericDictionary<string, PortMapObject>();
                    global::Crestron.Device.Models.Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.Router = new Router();
                    updatedDevice.Router.PortMap = new GenericDictionary<string, PortMapObject>();
                    foreach (string newKey in newEntriesKeys)
                    {
                        // Mutates the caller's originalDeviceRouterPortmapKeys, which is then sent
                        // as PortMapCurrentKeyList.
                        originalRouterPortmapKeys.Add(newKey);
                        // deviceStateRouter cannot be null here, because newEntriesKeys is
                        // non-empty only when the device state had port-map keys.
                        PortMapObject newEntry = deviceStateRouter.PortMap.Where(x => x.Key == newKey)
                            .Select(y => y.Value).ToList().FirstOrDefault();
                        newEntries.Add(newKey, newEntry);
                    }

                    updatedDevice.Router.PortMapCurrentKeyList = originalRouterPortmapKeys;

                    newEntries.ToList().ForEach(x => updatedDevice.Router.PortMap.Add(x.Key, x.Value));
                    log.Write($"Added new entries to Router  {JsonConvert.SerializeObject(updatedDevice)}", "", "", "", outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                    await eventhubClient.Send<global::Crestron.Device.Models.Device>(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Carries only the given device's cid and region and one copy of the operation's
        /// Operation, TargetObject and DeliveryState. Callers pass
        /// outputDevice.Action.Operations[0], so at least one operation must exist, and they fill
        /// the Router themselves.
        /// </summary>
        private static global::Crestron.Device.Models.Device BuildDevice(global::Crestron.Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            var updatedDevice = new global::Crestron.Device.Models.Device
            {
                cid = deviceState.cid,
                Region = deviceState.Region,
                Action = new MergeAction
                {
                    Operations = new List<DeviceOperation>
                    {
                        new global::Crestron.Component.Models.DeviceOperation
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
        /// Returns a new list that is empty when the router or its port map is missing or when
        /// every entry is flagged deleted.
        /// </summary>
        private static List<string> GetCurrentEntriesKeys(Router Router)
        {
            List<string> currentEntries = Router != null && Router.PortMap != null && Router.PortMap.Any() ?
                Router.PortMap.Where(x => x.Value.IsDeleted == null || x.Value.IsDeleted == false).Select(x => x.Key).ToList() : new List<string>();
            return currentEntries;
        }

        /// <summary>
        /// Union drops duplicates, with the first list's keys first; one null argument returns the
        /// other list itself, and two null arguments return null. Here both arguments are always
        /// non-null.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(
            List<string> deviceRouterCurrentKeys, List<string> outstandingRouterCurrentKeys)
        {
            List<string> allCurrentEntries = null;
            if (deviceRouterCurrentKeys != null && outstandingRouterCurrentKeys != null)
                allCurrentEntries = deviceRouterCurrentKeys.Union(outstandingRouterCurrentKeys).ToList();
            else if (deviceRouterCurrentKeys != null)
                allCurrentEntries = deviceRouterCurrentKeys;
            else if (outstandingRouterCurrentKeys != null)
                allCurrentEntries = outstandingRouterCurrentKeys;

            return allCurrentEntries;
        }
    }
}
