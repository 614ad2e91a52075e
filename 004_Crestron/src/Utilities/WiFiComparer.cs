/*
 * Splits a device's WiFi access-point changes into separate event hub messages for added, updated
 * and deleted entries. SendtoDevice compares three snapshots of one device: the outgoing device,
 * the stored device state and the original device. GetCurrentEntriesKeys reduces each snapshot to
 * the keys of entries not flagged deleted. The resulting key sets feed SendNewEntries,
 * SendUpdatedEntries and SendDeletedEntries in that order, and each builds a fresh device through
 * BuildDevice that carries only cid, region, the first operation and WiFi content. The original
 * key list is shared and mutated along the way, and the outgoing device's WiFi collections are
 * cleared at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Component.Models;
using Crestron.Device.Models;
using MessageDirection = Crestron.Utilities.MessageDirection;
using Newtonsoft.Json;

namespace Crestron.Utilities
{
    /// <summary>
    /// Has no fields; each call works only on the devices and lists passed to it.
    /// </summary>
    internal class WiFiComparer
    {
        /// <summary>
        /// Worked example: original current keys [a, b]; the device state holds a, c and a b
        /// flagged deleted; outgoing current keys are [a, c]. This gives deleted [b], original
        /// reduced to [a], added [c] and updated [a], so three messages go out: c as new with key
        /// list [a, c], a as updated, and key list [a, c] for the deletion.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice,
            Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            // Nothing is sent unless all three devices are non-null.
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                var deviceStateAccessPoints = deviceState.WiFi;
                // Deleted-flagged entries are excluded here, so a key marked deleted in the device
                // state never appears in devicestateAccessPointsCurrentKeys, only in
                // deletedEntriesKeys below.
                var outputAccessPointsCurrentKeys = GetCurrentEntriesKeys(outputDevice.WiFi);

                var devicestateAccessPointsCurrentKeys = GetCurrentEntriesKeys(deviceStateAccessPoints);
                var originalAccessPointsCurrentKeys = GetCurrentEntriesKeys(originalDevice.WiFi);


                if (outputDevice.WiFi != null)
                {
                    // if accesspoint key list and Dictionary are both null, send the device as it is
                    if (outputDevice.WiFi.AccessPoints == null &&
                        outputDevice.WiFi.AccessPointsCurrentKeyList == null)
                    {
                        // With neither access points nor a key list there is nothing to split, so
                        // the outgoing device goes out unchanged as one message.
                        await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                    }

                    else
                    {
                        // Taken before the original list loses its deleted keys, so a key in
                        // either snapshot survives here; [a, b] and [a, c] give [a, b, c],
                        // original order first. GetCurrentEntriesKeys never returns null, so this
                        // is always a new list, separate from the original list.
                        var allCurrentEntries =
                            GetUnionOfCurrentKeys(originalAccessPointsCurrentKeys, devicestateAccessPointsCurrentKeys);


                        // Deletion is read from the device state only, by IsDeleted being true;
                        // entries with a null or false flag are not treated as deleted.
                        List<string> deletedEntriesKeys =
                            deviceStateAccessPoints != null &&
                            deviceStateAccessPoints.AccessPoints != null &&
                            deviceStateAccessPoints.AccessPoints.Any()
                                ? deviceStateAccessPoints.AccessPoints.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList()
                                : new List<string>();

                        // update original list
                        if (originalAccessPointsCurrentKeys != null && originalAccessPointsCurrentKeys.Any())
                            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                                originalAccessPointsCurrentKeys.RemoveAll(x => deletedEntriesKeys.Contains(x));

                        // updatedCurrentKeys stays null when the original has no current keys,
                        // which SendUpdatedEntries treats as nothing to send.
                        List<string> updatedCurrentKeys = null;
                        List<string> addedCurrentKeys;
                        // Both sets are computed before SendNewEntries appends to the original
                        // list, so a key added in this call is never also reported as updated.
                        if (originalAccessPointsCurrentKeys != null && originalAccessPointsCurrentKeys.Any())
                        {
                            addedCurrentKeys =
                                devicestateAccessPointsCurrentKeys.Where(x => !originalAccessPointsCurrentKeys.Contains(x))
                                    .ToList();

                            updatedCurrentKeys =
                                devicestateAccessPointsCurrentKeys.Where(x => originalAccessPointsCurrentKeys.Contains(x))
                                    .ToList();
                        }
                        else
                            addedCurrentKeys = devicestateAccessPointsCurrentKeys;

                        // send new entries

                        await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log,
                            deviceStateAccessPoints, outputAccessPointsCurrentKeys, originalAccessPointsCurrentKeys,
                            addedCurrentKeys);

                        // send updated entries

                        await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, log,
                            outputAccessPointsCurrentKeys, updatedCurrentKeys);

                        // Runs after new and updated entries are sent; it sends the full remaining
                        // key list rather than the deleted keys themselves.
                        await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log,
                            allCurrentEntries, deletedEntriesKeys);

                        // Both collections are cleared only on this path; the single-send path
                        // above leaves them as they were.
                        outputDevice.WiFi.AccessPointsCurrentKeyList = null;
                        outputDevice.WiFi.AccessPoints = null;
                    }
                }
            }
        }

        /// <summary>
        /// Sends a device whose WiFi holds only the version and the key list of remaining current
        /// entries, with no access points. allCurrentEntries is modified in place, and nothing is
        /// sent when no keys are deleted. Example: [a, b, c] with b deleted sends [a, c].
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient,
            Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log,
            List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));

                // Operations[0] is read with no count check, so the outgoing device must carry at
                // least one operation; only the first is copied.
                var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.WiFi = new WiFi();
                updatedDevice.WiFi.Version = outputDevice != null && outputDevice.WiFi != null
                    ? outputDevice.WiFi.Version
                    : null;
                updatedDevice.WiFi.AccessPointsCurrentKeyList = allCurrentEntries;
                log.Write("Sending deleted keys for " + targetObject + " as " +
                          JsonConvert.SerializeObject(updatedDevice.WiFi.AccessPointsCurrentKeyList), "", "", "",
                    deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Sends the changed entries with values taken from the outgoing device; unlike the other
        /// two messages, no key list is set. Updated keys are filtered again against the outgoing
        /// device's current keys, so when none match no message goes out, though the empty key list
        /// is still logged.
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient,
            Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, List<string> outputAccessPointsCurrentKeys,
            List<string> updatedCurrentKeys)
        {
            if (updatedCurrentKeys != null && updatedCurrentKeys.Any())
            {
                var modifiedEntriesKeys =
                    outputAccessPointsCurrentKeys.Where(x => updatedCurrentKeys.Contains(x)).ToList();
                log.Write("Sending updated keys for " + targetObject + " as " +
                          JsonConvert.SerializeObject(modifiedEntriesKeys), "", "", "",
                    deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                {
                    var updatedEntries = new GenericDictionary<string, AccessPoints>();
                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.WiFi = new WiFi();
                    updatedDevice.WiFi.Version = outputDevice != null && outputDevice.WiFi != null
                        ? outputDevice.WiFi.Version
                        : null;
                    updatedDevice.WiFi.AccessPoints = new GenericDictionary<string, AccessPoints>();
                    foreach (var modifiedEntryKey in modifiedEntriesKeys)
                    {
                        // The key came from the outgoing device's current keys, so a matching
                        // entry exists in its access points.
                        var updatedEntry = outputDevice.WiFi.AccessPoints.Where(x => x.Key == modifiedEntryKey)
                            .ToList()
                            .Select(y => y.Value).FirstOrDefault();
                        updatedEntries.Add(modifiedEntryKey, updatedEntry);
                    }
                    updatedEntries.ToList()
                        .ForEach(x =>
                            updatedDevice.WiFi.AccessPoints.Add(x.Key, x.Value));

                    log.Write("Sending WIFI updated Dictionary entry  " + JsonConvert.SerializeObject(updatedDevice), "", "", "",
                        outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Sends entries that are new relative to the original, with values copied from the device
        /// state rather than the outgoing device, and with the key list extended by the new keys.
        /// Only added keys that the outgoing device also lists as current are sent.
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient,
            Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log,
            WiFi deviceStateWiFi,
            List<string> outputAccessPointsCurrentKeys,
            List<string> originalAccessPointsCurrentKeys,
            List<string> addedCurrentKeys)
        {
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                var newCurrentKeyList = outputAccessPointsCurrentKeys.Where(x => addedCurrentKeys.Contains(x)).ToList();
                log.Write("Sending new keys  for " + targetObject + " as " + JsonConvert.SerializeObject(newCurrentKeyList), "", "", "",
                    deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                

                if (newCurrentKeyList != null && newCurrentKeyList.Any())
                {
                    var newAccessPoints = new GenericDictionary<string, AccessPoints>();
                    var updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.WiFi = new WiFi();
                    updatedDevice.WiFi.Version = outputDevice != null && outputDevice.WiFi != null
                        ? outputDevice.WiFi.Version
                        : null;
                    updatedDevice.WiFi.AccessPoints = new GenericDictionary<string, AccessPoints>();
                    // Appending mutates the caller's original list, so the key list sent is that
                    // list plus the new keys; [a] plus c becomes [a, c]. When the original had no
                    // current keys, that list is a separate empty list and simply fills with the
                    // new keys.
                    foreach (var newKey in newCurrentKeyList)
                    {
                        // Add newkey to original key list
                        originalAccessPointsCurrentKeys.Add(newKey);

                        // Each key here came from the device state's current keys, so its access
                        // points are non-null and hold the entry.
                        var newAccessPoint = deviceStateWiFi.AccessPoints.Where(x => x.Key == newKey)
                            .ToList()
                            .Select(y => y.Value).FirstOrDefault();
                        newAccessPoints.Add(newKey, newAccessPoint);
                    }

                    // update original wifi accesspoints key list
                    updatedDevice.WiFi.AccessPointsCurrentKeyList = originalAccessPointsCurrentKeys;

                    newAccessPoints.ToList()
                        .ForEach(x =>
                            updatedDevice.WiFi.AccessPoints.Add(x.Key, x.Value));

                    log.Write("Added new entries to WIFI  " + JsonConvert.SerializeObject(updatedDevice), "", "", "",
                        outputDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Creates a new device carrying only cid, region and a single-operation MergeAction whose
        /// Operation, TargetObject and DeliveryState are copied from the given operation; WiFi is
        /// left for the caller to fill. Every caller passes the outgoing device as deviceState.
        /// </summary>
        private static Device.Models.Device BuildDevice(Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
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
        /// Returns the keys of entries whose IsDeleted is null or false, in dictionary enumeration
        /// order. A null WiFi or null or empty access points gives a new empty list, never null.
        /// </summary>
        private static List<string> GetCurrentEntriesKeys(WiFi wiFi)
        {
            var entries = wiFi != null && wiFi.AccessPoints != null && wiFi.AccessPoints.Any()
                ? wiFi.AccessPoints.Where(x => x.Value.IsDeleted == null || x.Value.IsDeleted == false)
                    .Select(x => x.Key)
                    .ToList()
                : new List<string>();
            return entries;
        }

        /// <summary>
        /// Returns the distinct keys of the first list followed by new keys from the second. When
        /// only one list is non-null, that same list instance is returned, and when both are null
        /// the result is null.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceAccessPointsCurrentKeys,
            List<string> outstandingAccessPointsCurrentKeys)
        {
            List<string> accessPointsCurrentKeys = null;
            if (deviceAccessPointsCurrentKeys != null && outstandingAccessPointsCurrentKeys != null)
                accessPointsCurrentKeys =
                    deviceAccessPointsCurrentKeys.Union(outstandingAccessPointsCurrentKeys).ToList();
            else if (deviceAccessPointsCurrentKeys != null)
                accessPointsCurrentKeys = deviceAccessPointsCurrentKeys;
            else if (outstandingAccessPointsCurrentKeys != null)
                accessPointsCurrentKeys = outstandingAccessPointsCurrentKeys;
            return accessPointsCurrentKeys;
        }
    }
}
