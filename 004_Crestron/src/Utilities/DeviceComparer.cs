/*
 * Turns a desired device state into per-target update messages, and decides whether outstanding
 * updates still differ from the original device. Each entry point walks the operations in the
 * desired state's Action and skips blank and LicenseRegistry targets. For each remaining
 * TargetObject it serializes both devices to JSON with Json.NET, selects that target's subtree and
 * compares it through CompareUtility, using a JTokenComparer built from the original device.
 * SendDeviceState runs through ProcessActions and ProcessOperations to BuildDeviceObject, which
 * yields a single-operation Device holding either the merged target or only its diff; that Device
 * is then sent through the event hub client or DictionaryEntryComparer.
 * GetDevicePendingDeliveryState and CompareDeviceState use the same comparison only to report
 * whether a difference exists, and exceptions are logged and turned into false or null results
 * rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Device.Models;
using Crestron.Component.Models;
using microservice_configManagerLib;
using static Crestron.Component.Models.DeviceOperation;
using Crestron.Utilities.DeviceComparerHelpers;
using Crestron.Utilities.Models.ObjectComponents.RemoteWebConnection;
using Microsoft.ApplicationInsights.Extensibility.Implementation;

namespace Crestron.Utilities
{
    using Device = Crestron.Device.Models.Device;

    /// <summary>
    ///  This class is used for sending the desired device state to the Device.
    /// </summary>
    public class DeviceComparer
    {

        /// <summary>
        /// Arguments are passed on with updatedDevice as the desired state and originalDevice as
        /// the current one; ProcessActions takes them in that order. The result is true when the
        /// updated device had at least one operation and processing was started, even if individual
        /// sends were skipped or failed.
        /// </summary>
        public async static Task<bool> SendDeviceState(Device originalDevice, Device updatedDevice,
             ILog log, IEventHubClient eventHubClient, IConfigManager config, List<HiddenTargetObjects> hiddenTargetObjects, string scheduledId = null)
        {
            bool isSent = await ProcessActions(updatedDevice, originalDevice, eventHubClient, log, config, hiddenTargetObjects, scheduledId);
            return isSent;
        }
        /// <summary>
        /// This is used for getting the Device settings (Excluded Readonly and Hidden)
        /// and the algorithm down below is same as the compare Utility.
        /// </summary>

        public static List<Device> GetDeviceSettings(string cid, Device originalDevice, Device updatedDevice, ILog log, List<HiddenTargetObjects> hiddenTargetObjects)
        {
            // All filtering of read-only and hidden settings happens in DeviceStateComparer; the
            // desired device goes first and the original second.
            List<Device> cleanedDevice = DeviceStateComparer.ProcessOutstandingActions(updatedDevice, originalDevice, log,  hiddenTargetObjects);

            return cleanedDevice;
        }

        /// <summary>
        /// This is used to check if device have any pending field operation state.
        /// </summary>
        public static bool GetDevicePendingDeliveryState(string cid, Device originalDevice, Device outstandingUpdates, ILog log, List<HiddenTargetObjects> hiddenTargetObjects)
        {
            try
            {
                // Without at least one operation there is nothing pending, so the method returns
                // false straight away.
                if (outstandingUpdates != null && outstandingUpdates.Action != null && outstandingUpdates.Action.Operations != null && outstandingUpdates.Action.Operations.Any())
                {
                    var settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };

                    // Remove Encrypted Properties as well as the Encrypted Values.
                    Device originalDeviceWithNulledReadOnlyEncryptProperties = EncryptAttribute.NullProperties(originalDevice);
                    // The outstanding state gets the same encrypted-property nulling as the
                    // original, so encrypted values are left out of both sides of the comparison.
                    outstandingUpdates = EncryptAttribute.NullProperties(outstandingUpdates);
                    // Despite its name, modifiedObject is the original device with encrypted and
                    // read-only properties nulled; NullValueHandling.Ignore drops those nulls from
                    // the JSON, so the properties are absent rather than null. It is the baseline
                    // passed to isDevicePendingDeliveryState for every operation.
                    var modifiedObject = JObject.Parse(JsonConvert.SerializeObject(DeviceReadonlyAttribute.NullProperties(originalDeviceWithNulledReadOnlyEncryptProperties), settings));
                    // The comparer is built from attribute property paths read from originalDevice
                    // and is shared by every operation's comparison below.
                    var jTokenComparer = new Helpers.JTokenComparer(Helpers.BuildCaseSensitiveProperties.GetAttributePropertyPaths(originalDevice));
                    JObject devicestate = null;
                    // Removing the keys from Outstanding updates which are present in HiddenSettings Collection.
                    if (hiddenTargetObjects != null)
                    {
                        // Hidden settings are stripped from the outstanding state, and the result
                        // replaces it through a JSON round trip into a new Device, so the loop
                        // below iterates the sanitized operations.
                        devicestate = HiddenSettingsSanitization.SanitizeHiddenSettings(hiddenTargetObjects, outstandingUpdates, originalDevice, log);
                        outstandingUpdates = JsonConvert.DeserializeObject<Device>(JsonConvert.SerializeObject(devicestate));
                    }
                    foreach (var deviceOperation in outstandingUpdates.Action.Operations)
                    {
                        // Operations with no TargetObject, and LicenseRegistry and
                        // AutoUpdateMaster targets (matched ignoring case), never make the device
                        // pending.
                        if (string.IsNullOrEmpty(deviceOperation.TargetObject))
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(deviceOperation.TargetObject) && deviceOperation.TargetObject.Equals("LicenseRegistry", StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(deviceOperation.TargetObject) && deviceOperation.TargetObject.Equals("AutoUpdateMaster", StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }

                        // The first operation whose target still differs makes the whole device
                        // pending, and later operations are not checked. Example: with operations
                        // for targets A and B where only B differs, A yields false, B yields true
                        // and the method returns true.
                        if (isDevicePendingDeliveryState(outstandingUpdates, deviceOperation, modifiedObject, jTokenComparer, log))
                            return true;
                    }
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                // Errors are logged against the outstanding state's cid, and the method falls
                // through to return false.
                log.WriteException(e, "", "", "", "", outstandingUpdates.cid, "", "", "", "", "", "", null,
                    Log.Severity.Exception, MessageDirection.NA, "GetDevicePendingDeliveryState");
            }
            return false;
        }

        /// <summary>
        /// This method compares the target object of the outstanding device state with the original object
        /// and returns true if they differ.
        /// </summary>
        /// <param name="deviceState"></param>
        /// <param name="deviceOperation"></param>
        /// <param name="originalObject"></param>
        /// <param name="comparer"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        private static bool isDevicePendingDeliveryState(Device deviceState, DeviceOperation deviceOperation, JObject originalObject, Helpers.JTokenComparer comparer, ILog log)
        {
            try
            {
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                var mergeSettings = new JsonMergeSettings
                {
                    MergeArrayHandling = MergeArrayHandling.Replace,
                    MergeNullValueHandling = MergeNullValueHandling.Ignore
                };

                // The outstanding state is stripped of encrypted and then read-only properties
                // before serialization, matching how the caller prepared the original baseline, so
                // only settable values are compared.
                var outstandingUpdatesDevice = EncryptAttribute.NullProperties(deviceState);


                var outstandingUpdatesObject = JObject.Parse(JsonConvert.SerializeObject(DeviceReadonlyAttribute.NullProperties(outstandingUpdatesDevice), settings));
                // When any operation in the state targets drivermgmnt (compared in lower case),
                // driver settings are nulled through HandleSpecialCases and the object is rebuilt
                // from JSON. This removes them from the comparison whichever target this call is
                // checking.
                if (deviceState.Action != null && deviceState.Action.Operations != null && deviceState.Action.Operations.Any() && deviceState.Action.Operations.Exists(y => !string.IsNullOrEmpty(y.TargetObject) && y.TargetObject.ToLower() == "drivermgmnt"))
                {
                    var modifiedOutstandingUpdates = outstandingUpdatesObject.ToObject<Device>();
                    modifiedOutstandingUpdates = HandleSpecialCases.NullifyDriverSettings(modifiedOutstandingUpdates);
                    outstandingUpdatesObject = JObject.Parse(JsonConvert.SerializeObject(modifiedOutstandingUpdates, settings));
                }

                if (deviceState.Action != null && deviceState.Action.Operations != null && deviceState.Action.Operations.Any() && deviceState.Action.Operations.Exists(y => !string.IsNullOrEmpty(y.TargetObject) && y.TargetObject.ToLower() == "remotewebconnection"))
                {
                    // The baseline JObject is turned back into a Device so its RemoteWebConnection
                    // can be inspected through the model.
                    var originalDeviceObject = JsonConvert.DeserializeObject<Device>(JsonConvert.SerializeObject(originalObject));
                    // check if outstanding state updates says device should have no remote webconnections and device already has 0 connections
                    // if so null out remote webconnection/devices in merged difference so it isnt requeued for send
                    if (deviceState.RemoteWebConnection != null && deviceState.RemoteWebConnection.RemoteDevices != null && deviceState.RemoteWebConnection.RemoteDevices.Count() > 0 && deviceState.RemoteWebConnection.RemoteDevices.ContainsKey("1") && deviceState.RemoteWebConnection.RemoteDevices["1"].ModelName == "None"
                        && originalDeviceObject.RemoteWebConnection != null && originalDeviceObject.RemoteWebConnection.RemoteDevices != null && originalDeviceObject.RemoteWebConnection.RemoteDevices.Count() == 0)
                    {
                        // Example: outstanding RemoteDevices holding key "1" with ModelName
                        // "None", against an original whose RemoteDevices has Count 0, takes this
                        // branch. If the original had one entry, the branch is skipped and the
                        // normal comparison decides.
                        var modifiedOutstandingUpdates = outstandingUpdatesObject.ToObject<Device>();
                        modifiedOutstandingUpdates = HandleSpecialCases.NullifyRemoteDevices(modifiedOutstandingUpdates);
                        outstandingUpdatesObject = JObject.Parse(JsonConvert.SerializeObject(modifiedOutstandingUpdates, settings));
                    }
                }
                
                // SelectToken will Return the JObject from Modified JObject.
                JToken modifiedToken = null;
                // A target missing from the outstanding JSON, for example because the target
                // itself was null and so omitted, is treated as not pending.
                if ((modifiedToken = outstandingUpdatesObject.SelectToken(deviceOperation.TargetObject)) != null)
                {
                    // CompareDeviceState returns true when the subtrees match, so a false result
                    // means original and outstanding still differ for this target.
                    if (!CompareUtility.CompareDeviceState(originalObject, outstandingUpdatesObject, deviceOperation.TargetObject, deviceState.cid, comparer, log))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and reported as not pending.
                log.WriteException(e, "", "", "", "", deviceState.cid, "", "", "", "", "", "", null,
                    Log.Severity.Exception, MessageDirection.NA, "isDevicePendingDeliveryState");
            }
            return false;
        }

        /// <summary>
        /// This process the list of Actions.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="originalDevice"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        private async static Task<bool> ProcessActions(Device device, Device originalDevice, IEventHubClient eventhubClient,
            ILog log, IConfigManager config, List<HiddenTargetObjects> hiddenTargetObjects, string scheduledId = null)
        {
            try
            {
                // Only a state with at least one operation is processed. The else branch just logs
                // which level is missing, and the method then returns false.
                if (device.Action != null && device.Action.Operations != null && device.Action.Operations.Any())
                {
                    await ProcessOperations(device, originalDevice, eventhubClient, log, config, hiddenTargetObjects, scheduledId);
                    // True is returned once ProcessOperations finishes, whatever it did for each
                    // operation, because ProcessOperations logs its own errors and always returns
                    // true.
                    return true;
                }
                else
                {
                    if (device.Action == null)
                    {
                        log.Write("Action does not exist for this device", "", "", "", device.cid, "", "",
                           "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA, "ProcessActions");
                    }
                    else if (device.Action.Operations == null)
                    {
                        log.Write("Operations do not exist for this device (null)", "", "", "", device.cid, "", "",
                           "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA, "ProcessActions");
                    }
                    else if (device.Action.Operations.Count() <= 0)
                    {
                        log.Write("Operations do not exist for this device (count <= 0)", "", "", "", device.cid, "", "",
                           "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA, "ProcessActions");
                    }
                }
            }
            catch (Exception err)
            {
                // Exceptions are logged against the device cid and result in false.
                log.WriteException(err, "", "", "", "", device.cid, "", "", "", "", "", "", null,
                    Log.Severity.Exception, MessageDirection.NA, "ProcessActions");
            }
            return false;
        }

        /// <summary>
        /// This process the device operations in which it looks for TargetObject in the device Settings.
        /// If the targetObject is not present then the Settings will be sent for all the Device.
        /// If the targetObject is present, then the more specific TargetObject settings will be copied
        /// from the original device.
        /// 
        /// A CollectionDifference could be added for the more specific TargetObject.
        /// 
        /// Albeit a little complicated but has been simplied a lot.
        /// </summary>
        /// <param name="deviceState"></param>
        /// <param name="originalDevice"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        private async static Task<bool> ProcessOperations(Device deviceState, Device originalDevice, IEventHubClient eventhubClient,
            ILog log, IConfigManager config, List<HiddenTargetObjects> hiddenTargetObjects, string scheduledId = null)
        {
            try
            {
                // One comparer, built from the original device's attribute property paths, is
                // shared by every operation in the loop.
                var comparer = new Helpers.JTokenComparer(Helpers.BuildCaseSensitiveProperties.GetAttributePropertyPaths(originalDevice));
                JObject sanitizedDeviceState = null;
                // Removing the keys from Device State which are present in HiddenSettings Collection.
                if (hiddenTargetObjects != null)
                {
                     // Hidden settings are removed from the desired state before anything is
                     // built. The sanitized JObject replaces deviceState through a JSON round
                     // trip, so every later step sees only the sanitized state and its operations.
                     sanitizedDeviceState = HiddenSettingsSanitization.SanitizeHiddenSettings(hiddenTargetObjects, deviceState, originalDevice, log);
                    deviceState = JsonConvert.DeserializeObject<Device>(JsonConvert.SerializeObject(sanitizedDeviceState));
                }
                
                foreach (var deviceOperation in deviceState.Action.Operations)
                {
                    // Blank and LicenseRegistry targets are never sent from here.
                    if (string.IsNullOrEmpty(deviceOperation.TargetObject))
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(deviceOperation.TargetObject) && deviceOperation.TargetObject.Equals("LicenseRegistry", StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(deviceOperation.TargetObject) && deviceOperation.TargetObject.Equals("AutoUpdateMaster",StringComparison.InvariantCultureIgnoreCase))
                    {
                        // AutoUpdateMaster is sent only when isAutoUpdateRequired returns true;
                        // other targets skip this check.
                        if(!isAutoUpdateRequired(originalDevice, deviceState))
                        {
                            continue;
                        }
                    }


                    // A null result means the target is absent, unchanged or failed to build, and
                    // nothing is sent for it.
                    var outputDevice = BuildDeviceObject(deviceState, deviceOperation, originalDevice, comparer, log);
                    if (outputDevice != null)
                    {
                        // PasswordExcludeSettings is read from configuration for each operation;
                        // when the key is missing, the exclusion check is bypassed entirely.
                        bool validateExcludeSettings = config.AppSettings.Keys.Contains("PasswordExcludeSettings");
                        string excludeSettings = validateExcludeSettings ? config["PasswordExcludeSettings"].ToString() : null;

                        // The update is skipped only when all three hold: the key exists, the
                        // output holds nothing but excluded settings, and the operation is already
                        // Delivered. Example: with the key configured, an output containing only
                        // excluded settings is still sent for an operation in any other delivery
                        // state, but the same output on a Delivered operation is dropped.
                        if (!validateExcludeSettings || !ExcludeSettingValidation.HasExcludeSettingsOnly(JObject.FromObject(outputDevice), log, config, excludeSettings) || deviceOperation.DeliveryState != DeliveryStateEnum.Delivered)
                        {
                            // The outgoing region is taken from the original device rather than
                            // the desired state, the same region used for the direct send below.
                            outputDevice.Region = originalDevice.Region;

                            // Special-case helpers adjust the output for particular targets,
                            // matched on the lower-cased TargetObject. Each helper also receives
                            // the full desired state, not just the built output.
                            if(deviceOperation.TargetObject.ToLower() == "app")
                                            HandleSpecialCases.SetVideoDisplay(outputDevice, deviceState);
                            
                            // Program and UI project targets pass through SetAutoUpdateMaster,
                            // which uses the desired state's data.
                            if (deviceOperation.TargetObject.ToLower() == "programs" || deviceOperation.TargetObject.ToLower() == "uiuserproject"
                                || deviceOperation.TargetObject.ToLower() == "uimobilityprojects" || deviceOperation.TargetObject.ToLower() == "uiwebbrowserprojects")
                                HandleSpecialCases.SetAutoUpdateMaster(outputDevice, deviceState);

                            if(deviceOperation.TargetObject.ToLower() == "autoupdatemaster")
                                HandleSpecialCases.SetAutoUpdateMasterProperties(outputDevice, deviceState);

                            if (deviceOperation.TargetObject.ToLower() == "aviov2")
                            {
                                HandleSpecialCases.SetGlobalEdidType(outputDevice, deviceState);
                            }

                            if(deviceOperation.TargetObject.ToLower() == "connecteddevices")
                            {
                                HandleSpecialCases.SetConnectedDeviceDriver(outputDevice, deviceState);
                            }

                            log.Write("Sending Device State", "", "", "", outputDevice.cid, "", "",
                                    "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA, "ProcessOperations");

                            // Targets registered in DictionaryEntryComparer's map are sent through
                            // it with both full devices available. Every other target goes
                            // straight to the event hub, keyed by the original region and the
                            // output cid and carrying scheduledId.
                            if (DictionaryEntryComparer.dictionaryEntryComprarers.Keys.Contains(deviceOperation.TargetObject))
                                await DictionaryEntryComparer.SendtoDevice(deviceOperation.TargetObject, eventhubClient, outputDevice, deviceState, originalDevice, log);
                            else
                                await eventhubClient.Send(originalDevice.Region, outputDevice.cid, outputDevice, scheduledId);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // An exception stops processing of the remaining operations and is logged; the
                // method still returns true.
                log.WriteException(err, "", "", "", "", deviceState.cid, "", "", "", "", "", "", null,
                    Log.Severity.Exception, MessageDirection.NA, "ProcessOperations");
            }
            return true;
        }
        /// <summary>
        /// Decides whether an AutoUpdateMaster operation should be sent. IsUpdateSent matters only
        /// when the desired state has AutoUpdateMaster and the original model is one of the three
        /// listed model strings, compared in lower case; then null or false means send, and true
        /// means skip. Example: a listed model in any letter case with IsUpdateSent true returns
        /// false, while any other model returns true. The original device's DeviceInfo must be
        /// non-null whenever AutoUpdateMaster is set.
        /// </summary>
        private static bool isAutoUpdateRequired(Device originalDevice, Device deviceState)
        {
            if (deviceState.AutoUpdateMaster != null && (originalDevice.DeviceInfo.Model.ToLower() == "uc-engine"
                       || originalDevice.DeviceInfo.Model.ToLower() == "uc-engine-sd"
                       || originalDevice.DeviceInfo.Model.ToLower() == "uc-engine-sd-z"))
            {
                if (deviceState.AutoUpdateMaster.IsUpdateSent == null || (deviceState.AutoUpdateMaster.IsUpdateSent != null && deviceState.AutoUpdateMaster.IsUpdateSent == false))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        
        /// <summary>
        /// This method takes 2 device object and returns the resultant device object.
        /// </summary>
        /// <param name="deviceState"></param>
        /// <param name="deviceOperation"></param>
        /// <param name="originalDevice"></param>
        /// <param name="comparer"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        private static Device BuildDeviceObject(Device deviceState, DeviceOperation deviceOperation, Device originalDevice,
            Helpers.JTokenComparer comparer, ILog log)
        {
            try
            {
                // The output carries only cid, region and a single copy of the operation being
                // processed; the target's data is added below through JSON.
                Device outputDevice = new Device()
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

                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                // Arrays from the desired state replace original arrays wholesale, and nulls in
                // the desired state leave original values in place; this shapes SetFull merges.
                var mergeSettings = new JsonMergeSettings
                {
                    MergeArrayHandling = MergeArrayHandling.Replace,
                    MergeNullValueHandling = MergeNullValueHandling.Ignore
                };


                JObject originalObject;
                JObject modifiedObject;

                // For the listed targets (programs, UI projects, IP tables, router, system clock
                // and remotewebconnectionv2), read-only properties are kept on both sides. For all
                // others they are nulled and, because null values are ignored, dropped from the
                // JSON before comparison.
                if (deviceOperation.TargetObject.ToLower() != "programs" && deviceOperation.TargetObject.ToLower() != "uiuserproject"
                    && deviceOperation.TargetObject.ToLower() != "iptable" && deviceOperation.TargetObject.ToLower() != "iptablev2"
                    && deviceOperation.TargetObject.ToLower() != "uimobilityprojects" && deviceOperation.TargetObject.ToLower() != "uiwebbrowserprojects"
                    && deviceOperation.TargetObject.ToLower() != "router" && deviceOperation.TargetObject.ToLower() != "systemclock"
                    && deviceOperation.TargetObject.ToLower() != "remotewebconnectionv2")
                {
                    originalObject = JObject.Parse(JsonConvert.SerializeObject(DeviceReadonlyAttribute.NullProperties(originalDevice), settings));
                    modifiedObject = JObject.Parse(JsonConvert.SerializeObject(DeviceReadonlyAttribute.NullProperties(deviceState), settings));
                }
                else
                {
                    originalObject = JObject.Parse(JsonConvert.SerializeObject(originalDevice, settings));
                    modifiedObject = JObject.Parse(JsonConvert.SerializeObject(deviceState, settings));
                }

                // Starting the response from the serialized output device means the target is
                // added as one more top-level property next to cid, Region and Action.
                var jsonResponseObject = JObject.Parse(JsonConvert.SerializeObject(outputDevice, settings));

                // SelectToken will Return the JObject from Modified JObject.
                JToken modifiedToken = null;
                // The target name is used as a JSON path into the desired state; if it resolves to
                // nothing, the method returns null.
                if ((modifiedToken = modifiedObject.SelectToken(deviceOperation.TargetObject)) != null)
                {
                    // Work is done only when CompareUtility reports a difference; equal targets
                    // fall through to null.
                    if (!CompareUtility.CompareDeviceState(originalObject, modifiedObject, deviceOperation.TargetObject, originalDevice.cid, comparer, log))
                    {
                        JToken originalToken = originalObject.SelectToken(deviceOperation.TargetObject);

                        var originalJObject = originalToken as JObject;
                        var modifiedJObject = modifiedToken as JObject;


                        // With no original subtree, the whole desired subtree is sent.
                        if (originalToken == null)
                        {
                            jsonResponseObject.Add(deviceOperation.TargetObject, modifiedToken);
                        }
                        else
                        {
                            // SetFull sends the original subtree overlaid with the desired one, so
                            // properties the desired state omits keep their original values.
                            // Example: original {A:1,B:2} and desired {B:3} give {A:1,B:3}.
                            if (deviceOperation.Operation == OperationEnum.SetFull)
                            {
                                originalJObject.Merge(modifiedJObject, mergeSettings);
                                jsonResponseObject.Add(deviceOperation.TargetObject, originalJObject);
                            }
                            else
                            {
                                // Other operations send only what JsonDiff reports between
                                // original and desired. When the diff is non-null and the original
                                // subtree has a non-empty Version, that Version is added to the
                                // diff.
                                var diff = JsonDiff.Diff(originalJObject, modifiedJObject, comparer, "");
                                if (diff != null)
                                {
                                    JToken modifiedVersion = originalJObject.SelectToken("Version");
                                    if (modifiedVersion != null && !string.IsNullOrEmpty(modifiedVersion.ToString()))
                                        diff["Version"] = modifiedVersion;
                                    jsonResponseObject.Add(deviceOperation.TargetObject, diff);
                                }
                                else
                                {
                                    // A null diff means there is nothing to send; this is logged
                                    // at trace level and the operation is skipped.
                                    log.Write($"Device state values for {deviceOperation.TargetObject} are the same as device values."
                                            , "", "", "", originalDevice.cid, "", "",
                                            "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA, "BuildDeviceObject");
                                    return null;
                                }
                            }
                        }
                        // The assembled JSON is converted back to a Device for the caller to send.
                        return jsonResponseObject.ToObject<Device>();
                    }

                }
            }
            catch (Exception err)
            {
                // Any failure is logged and yields null, so callers treat the target as having
                // nothing to send.
                log.WriteException(err, "", "", "", "", deviceState.cid, "", "", "", "", "", "", null,
                    Log.Severity.Exception, MessageDirection.NA, "BuildDeviceObject");
            }

            return null;
        }

        #region CompareDeviceState

        /// <summary>
        /// This is used to compare the state of the device and return bool variable.
        /// </summary>
        public async static Task<bool> CompareDeviceState(Device originalDevice, Device updatedDevice,
          DeviceOperation deviceOperation, ILog log)
        {
            try
            {
                // Only the given deviceOperation is checked; the updated device's own operation
                // list just has to be non-empty.
                if (updatedDevice.Action != null && updatedDevice.Action.Operations != null && updatedDevice.Action.Operations.Any())
                {
                    var comparer = new Helpers.JTokenComparer(Helpers.BuildCaseSensitiveProperties.GetAttributePropertyPaths(originalDevice));

                    // Blank and LicenseRegistry targets count as no difference. AutoUpdateMaster
                    // is not excluded here, unlike in ProcessOperations.
                    if (string.IsNullOrEmpty(deviceOperation.TargetObject))
                    {
                        return false;
                    }

                    if (!string.IsNullOrEmpty(deviceOperation.TargetObject) && deviceOperation.TargetObject.Equals("LicenseRegistry", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }

                    // No hidden-setting sanitizing or exclude-setting check is applied here, so a
                    // non-null built device alone means a difference.
                    var outputDevice = BuildDeviceObject(updatedDevice, deviceOperation, originalDevice, comparer, log);
                    if (outputDevice != null)
                    {
                        log.Write("Diff exists for " + deviceOperation.TargetObject, "", "", "", outputDevice.cid, "", "",
                            "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA, "CompareDeviceState");
                        return true;
                    }
                }
                else
                {
                    if (updatedDevice.Action == null)
                    {
                        log.Write("Action does not exist for this device", "", "", "", updatedDevice.cid, "", "",
                           "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA, "CompareDeviceState");
                    }
                    else if (updatedDevice.Action.Operations == null)
                    {
                        log.Write("Operations do not exist for this device (null)", "", "", "", updatedDevice.cid, "", "",
                           "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA, "CompareDeviceState");
                    }
                    else if (updatedDevice.Action.Operations.Count() <= 0)
                    {
                        log.Write("Operations do not exist for this device (count <= 0)", "", "", "", updatedDevice.cid,
                            "", "", "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA, "CompareDeviceState");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged against the updated device's cid and reported as no
                // difference.
                log.WriteException(ex, "", "", "", "", updatedDevice.cid, "", "", "", "", "", "", null,
                    Log.Severity.Exception, MessageDirection.NA, "CompareDeviceState");
            }
            return false;
        }
        #endregion
    }
}
