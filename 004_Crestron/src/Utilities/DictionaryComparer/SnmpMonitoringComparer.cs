/*
 * Splits an SNMP monitoring change on a device into separate event-hub messages: one each for
 * added, updated and deleted OID entries, and a last one for the other SNMP settings. SendtoDevice
 * builds key lists from three device snapshots (outputDevice, deviceState, originalDevice), where
 * a key counts only if its entry is not flagged deleted. It then derives the added, updated and
 * deleted keys and calls the three senders in that order. Each partial message is a new device
 * from BuildDevice carrying only cid, region and a copy of the first operation. Log output hides
 * the SNMP secrets by blanking them only while the device is serialized.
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
    class SnmpMonitoringComparer
    {
        /// <summary>
        /// Does nothing unless all three devices and outputDevice.SnmpMonitoring are non-null. If
        /// OidEntries is non-null but empty, neither branch runs and nothing is sent.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                SnmpMonitoring deviceStateSnmpMonitoring = deviceState.SnmpMonitoring;
                // GetCurrentEntriesKeys never returns null, so these three lists can be read
                // without null checks.
                List<string> outputOidEntries = GetCurrentEntriesKeys(outputDevice.SnmpMonitoring);
                List<string> devicestateOidEntries = GetCurrentEntriesKeys(deviceStateSnmpMonitoring);
                List<string> originalOidEntries = GetCurrentEntriesKeys(originalDevice.SnmpMonitoring);

                if (outputDevice.SnmpMonitoring != null)
                {
                    // A null entry dictionary sends the whole outgoing device as one message,
                    // settings included.
                    if (outputDevice.SnmpMonitoring.OidEntries == null)
                    {
                        log.Write("SnmpMonitoringComparer - OID Entries did not change. Sending SNMPMonitoring as it is  " + SerializeForLog(outputDevice), severity: Log.Severity.Warning);
                        await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                    }
                    else if (outputDevice.SnmpMonitoring.OidEntries.Count > 0)
                    {
                        // The union is taken from originalDevice's key list before that list is
                        // pruned below. Because both inputs are non-null, GetUnionOfCurrentKeys
                        // returns a new list.
                        List<string> allCurrentEntries = GetUnionOfCurrentKeys(originalOidEntries, devicestateOidEntries);
                        // Deleted keys are those deviceState entries whose IsDeleted is exactly
                        // true. If deviceState has no entries, this is an empty list.
                        List<string> deletedEntriesKeys = deviceStateSnmpMonitoring?.OidEntries != null && deviceStateSnmpMonitoring.OidEntries.Any() ?
                            deviceStateSnmpMonitoring.OidEntries?.Where(x => x.Value.IsDeleted == true)?.Select(x => x.Key).ToList() :
                            new List<string>();
                        // Prunes the originalDevice key list in place. This pruned list is what
                        // SendNewEntries receives.
                        if (originalOidEntries != null && originalOidEntries.Any())
                            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                                originalOidEntries.RemoveAll(x => deletedEntriesKeys.Contains(x));
                        List<string> updatedCurrentKeys = null;
                        List<string> addedCurrentKeys;
                        // Example: original keys {a,b} and deviceState keys {b,c} give added {c}
                        // and updated {b}. With no original keys, every deviceState key counts as
                        // added and updatedCurrentKeys stays null, so SendUpdatedEntries sends
                        // nothing.
                        if (originalOidEntries != null && originalOidEntries.Any())
                        {
                            addedCurrentKeys = devicestateOidEntries.Where(x => !originalOidEntries.Contains(x)).ToList();
                            updatedCurrentKeys = devicestateOidEntries.Where(x => originalOidEntries.Contains(x)).ToList();
                        }
                        else
                            addedCurrentKeys = devicestateOidEntries;
                        // The senders run one after another. Each one also filters its keys
                        // against outputOidEntries, so a key absent from the outgoing change is
                        // never sent as added or updated.
                        await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceStateSnmpMonitoring, outputOidEntries, originalOidEntries, addedCurrentKeys);
                        await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, outputOidEntries, updatedCurrentKeys);
                        await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);
                        // This clears the entries on the caller's outputDevice itself, so the
                        // final message carries only the scalar settings.
                        outputDevice.SnmpMonitoring.OidEntries = null;
                        // The remaining settings are sent only if at least one of these seven
                        // fields is set. Version alone does not trigger a message.
                        if (outputDevice.SnmpMonitoring.Port != null || outputDevice.SnmpMonitoring.CommunityName != null || outputDevice.SnmpMonitoring.SnmpVersion != null ||
                            outputDevice.SnmpMonitoring.SnmpAuthProtocol != null || outputDevice.SnmpMonitoring.SnmpPrivacyProtocol != null || outputDevice.SnmpMonitoring.SecurityPassword != null ||
                            outputDevice.SnmpMonitoring.PrivacyPassword != null)
                        {
                            log.Write("SnmpMonitoringComparer - OID Entries did change and sending SNMPMonitoring also  " + SerializeForLog(outputDevice), severity: Log.Severity.Trace);
                            await eventhubClient.Send(outputDevice.Region, outputDevice.cid, outputDevice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends only the keys that are both in the outgoing change and newly added. For example,
        /// output {c,d} and added {c} send just c. The entry values are taken from deviceState, not
        /// from outputDevice. Each sent key is also appended to the caller's originalOidKeyList.
        /// </summary>
        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, SnmpMonitoring deviceStateSnmpMonitoring, List<string> outputOidKeyList, List<string> originalOidKeyList, List<string> addedCurrentKeys)
        {
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                List<string> newCurrentKeyList = outputOidKeyList.Where(x => addedCurrentKeys.Contains(x)).ToList();
                log.Write("Sending new keys  for " + targetObject + " as " + JsonConvert.SerializeObject(newCurrentKeyList), cid: deviceState.cid, severity: Log.Severity.Trace);
                if (newCurrentKeyList != null && newCurrentKeyList.Any())
                {
                    SnmpMonitoring newOidEntries = new SnmpMonitoring()
                    {
                        OidEntries = new Dictionary<string, OIDEntryObject>()
                    };
                    Device.Models.Device updatedDevice = new Device.Models.Device();
                    // This needs outputDevice.Action with at least one operation; otherwise
                    // indexing throws.
                    updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.SnmpMonitoring = new SnmpMonitoring()
                    {
                        OidEntries = new Dictionary<string, OIDEntryObject>(),
                        Version = outputDevice == null || outputDevice.SnmpMonitoring == null ? null : outputDevice.SnmpMonitoring.Version
                    };
                    foreach (string newKey in newCurrentKeyList)
                    {
                        originalOidKeyList.Add(newKey);
                        // If deviceState has no entry with this key, FirstOrDefault yields the
                        // type's default value and that value is stored.
                        OIDEntryObject newOids = deviceStateSnmpMonitoring.OidEntries?.ToList().Where(x => x.Key == newKey).Select(y => y.Value).FirstOrDefault();
                        // Dictionary.Add throws on a repeated key. The keys here come from one
                        // dictionary's keys, so they are distinct.
                        newOidEntries.OidEntries.Add(newKey, newOids);
                    }
                    newOidEntries.OidEntries.ToList().ForEach(x => updatedDevice.SnmpMonitoring.OidEntries.Add(x.Key, x.Value));
                    log.Write("Added new entries to SnmpMonitoring.OidEntries  " + JsonConvert.SerializeObject(updatedDevice), cid: outputDevice.cid, severity: Log.Severity.Trace);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Sends every deleted key mapped to a new empty OIDEntryObject, together with the outgoing
        /// SnmpMonitoring version. It does not filter against the outgoing keys as the other two
        /// senders do.
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Removes the deleted keys from the caller's union list in place.
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                Device.Models.Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.SnmpMonitoring = new SnmpMonitoring()
                {
                    OidEntries = new Dictionary<string, OIDEntryObject>(),
                    Version = outputDevice == null || outputDevice.SnmpMonitoring == null ? null : outputDevice.SnmpMonitoring.Version
                };
                deletedEntriesKeys.ForEach(x => updatedDevice.SnmpMonitoring.OidEntries.Add(x, new OIDEntryObject()));
                log.Write("Sending deleted keys for " + targetObject + " as " + JsonConvert.SerializeObject(updatedDevice.SnmpMonitoring.OidEntries.Keys), cid: deviceState.cid, severity: Log.Severity.Trace);
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// For keys present in both the outgoing change and originalDevice, sends the outgoing
        /// entry values. The new SnmpMonitoring gets only OidEntries; its other fields are left
        /// unset.
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, ILog log, List<string> outputSnmpMonitoringEntryKeys, List<string> updatedEntriesKeys)
        {
            if (updatedEntriesKeys != null && updatedEntriesKeys.Any())
            {
                List<string> modifiedEntriesKeys = outputSnmpMonitoringEntryKeys.Where(x => updatedEntriesKeys.Contains(x)).ToList();
                log.Write("Sending updated keys for " + targetObject + " as " + JsonConvert.SerializeObject(modifiedEntriesKeys), cid: deviceState.cid, severity: Log.Severity.Trace);
                if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                {
                    Dictionary<string, OIDEntryObject> updatedEntries = new Dictionary<string, OIDEntryObject>();
                    Device.Models.Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.SnmpMonitoring = new SnmpMonitoring();
                    updatedDevice.SnmpMonitoring.OidEntries = new Dictionary<string, OIDEntryObject>();
                    foreach (string modifiedEntryKey in modifiedEntriesKeys)
                    {
                        // Looks up the value by key in the outgoing dictionary. The key is
                        // guaranteed to exist there, because modifiedEntriesKeys was filtered from
                        // that dictionary's current keys.
                        OIDEntryObject updatedEntry = outputDevice.SnmpMonitoring.OidEntries.Where(x => x.Key == modifiedEntryKey).Select(y => y.Value).ToList().FirstOrDefault();
                        updatedEntries.Add(modifiedEntryKey, updatedEntry);
                    }
                    updatedEntries.ToList().ForEach(x => updatedDevice.SnmpMonitoring.OidEntries.Add(x.Key, x.Value));
                    log.Write("Sending SnmpMonitoring updated Dictionary entry  " + JsonConvert.SerializeObject(updatedDevice), cid: outputDevice.cid, severity: Log.Severity.Trace);
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Builds a fresh device that shares only cid, Region and the operation's Operation,
        /// TargetObject and DeliveryState with the source. Each partial message therefore carries
        /// one operation and no other device data.
        /// </summary>
        private static Device.Models.Device BuildDevice(Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            Device.Models.Device updatedDevice = new Device.Models.Device()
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
            return updatedDevice;
        }

        /// <summary>
        /// Returns the keys whose IsDeleted is false or null. For example, {a: null, b: false, c:
        /// true} gives [a, b]. A null monitoring object, null entries or an empty dictionary give a
        /// new empty list.
        /// </summary>
        private static List<string> GetCurrentEntriesKeys(SnmpMonitoring snmpMonitoring)
        {
            List<string> currentOidEntries = snmpMonitoring == null || snmpMonitoring.OidEntries == null || !snmpMonitoring.OidEntries.Any() ?
                new List<string>() :
                snmpMonitoring.OidEntries?.Where(x => x.Value.IsDeleted == false || x.Value.IsDeleted == null)?.Select(x => x.Key).ToList();
            return currentOidEntries;
        }

        /// <summary>
        /// Nulls CommunityName, SecurityPassword and PrivacyPassword on the live object,
        /// serializes, then restores them in finally, so the device is unchanged afterwards even if
        /// serialization throws.
        /// </summary>
        private static string SerializeForLog(Device.Models.Device device)
        {
            SnmpMonitoring snmpMonitoring = device.SnmpMonitoring;
            if (snmpMonitoring == null)
                return JsonConvert.SerializeObject(device);
            var communityName = snmpMonitoring.CommunityName;
            var securityPassword = snmpMonitoring.SecurityPassword;
            var privacyPassword = snmpMonitoring.PrivacyPassword;
            try
            {
                snmpMonitoring.CommunityName = null;
                snmpMonitoring.SecurityPassword = null;
                snmpMonitoring.PrivacyPassword = null;
                return JsonConvert.SerializeObject(device);
            }
            finally
            {
                snmpMonitoring.CommunityName = communityName;
                snmpMonitoring.SecurityPassword = securityPassword;
                snmpMonitoring.PrivacyPassword = privacyPassword;
            }
        }

        /// <summary>
        /// Union drops duplicates and keeps first-seen order, so [a,b] and [b,c] give [a,b,c]. If
        /// only one list is non-null, that same instance is returned, not a copy. If both are null,
        /// the result is null.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceOidEntries, List<string> outstandingOidEntries)
        {
            List<string> allCurrentEntries = null;
            if (deviceOidEntries != null && outstandingOidEntries != null)
                allCurrentEntries = deviceOidEntries.Union(outstandingOidEntries).ToList();
            else if (deviceOidEntries != null)
                allCurrentEntries = deviceOidEntries;
            else if (outstandingOidEntries != null)
                allCurrentEntries = outstandingOidEntries;
            return allCurrentEntries;
        }
    }
}
