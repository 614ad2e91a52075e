/*
 * Static hooks that adjust a device's merged settings after a generic merge, each reading the
 * incoming request device to decide whether to act. Every hook except the diagnostics one first
 * checks the request's Action.Operations for an operation whose TargetObject matches its section
 * name case-insensitively; the programs and AirMedia hooks also fire on a SetPartial with an empty
 * target. When triggered they copy request values over, remove entries, or set fields to null
 * directly on mergedSettings, which is mutated in place and never returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.Component.Models;
using Crestron.Device.Models;
using Crestron.Utilities.Models.EnforcableSettings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.DeviceDBUpdatesHelpers
{
    using Device = Crestron.Device.Models.Device;

    /// <summary>
    /// Contains list of methods to tweak special behavior on complex merges.
    /// </summary>
    internal static class HandleSpecialCases
    {
        /// <summary>
        /// Updates the current video display on the device.
        /// </summary>
        /// <param name="mergedSettings">Merged settings of the device.</param>
        /// <param name="updatedValue">The device object with updated values.</param>
        public static void SetVideoDisplay(Device mergedSettings, Device updatedValue)
        {
            // Fires only when the request has an "app" operation and actually carries a
            // VideoDisplay; mergedSettings.App.Config must then be non-null because it is
            // dereferenced unchecked.
            if (updatedValue.Action != null && updatedValue.Action.Operations.Any()
                && updatedValue.Action.Operations.Exists(x => x.TargetObject != null && x.TargetObject.ToLower() == "app")
                && updatedValue.App != null && updatedValue.App.Config != null && updatedValue.App.Config.VideoDisplay != null)
            {
                // The request's VideoDisplay replaces whatever the merge produced as a whole, not
                // field by field.
                mergedSettings.App.Config.VideoDisplay = updatedValue.App.Config.VideoDisplay;
            }
        }

        /// <summary>
        /// Updates the device programs.
        /// </summary>
        /// <param name="mergedSettings">Merged settings of the device.</param>
        /// <param name="updatedValue">The device object with updated values.</param>
        public static void UpdateProgramSlots(Device mergedSettings, Device updatedValue,ILog log)
        {
            // A SetPartial with an empty target counts as touching programs too. At least one slot
            // must have UploadedProgram equal to an empty string; a null UploadedProgram does not
            // count.
            if (updatedValue.Action != null && updatedValue.Action.Operations.Any()
                && (
                    updatedValue.Action.Operations.Exists(x => (x.TargetObject != null && x.TargetObject.ToLower() == "programs") || ((string.IsNullOrEmpty(x.TargetObject)) && x.Operation == DeviceOperation.OperationEnum.SetPartial))
                   )
                && updatedValue.Programs != null && updatedValue.Programs.ProgramInstanceLibrary != null
                && updatedValue.Programs.ProgramInstanceLibrary.Values.Any()
                && updatedValue.Programs.ProgramInstanceLibrary.Any(x => x.Value.ProgramDetails != null && x.Value.ProgramDetails.UploadedProgram == string.Empty)
                )
            {
                // Unregistered slots have both UploadedProgram and ProgramFileHash empty. Example:
                // slot "1" {"", ""} is removed, slot "2" {"", "abc"} goes to the registered list
                // below, and slot "3" {"", null} is in neither list.
                List<KeyValuePair<string, ProgramInstanceObject>> unregprograms = updatedValue.Programs.ProgramInstanceLibrary.Where(x => x.Value.ProgramDetails != null && x.Value.ProgramDetails.UploadedProgram == string.Empty && x.Value.ProgramDetails.ProgramFileHash == string.Empty).ToList();
                List<string> UnRegAvailableProgramSlots = unregprograms.Select(e => e.Key).ToList();
                foreach (var programId in UnRegAvailableProgramSlots)
                {
                    log.Write("Removing unregistered programs slot " + programId + " from outstanding updates",
                               "",
                               "",
                               "",
                               mergedSettings.cid,
                               "", "",
                               "", "", "", "",
                               null,
                               Log.Severity.Trace,
                               MessageDirection.NA,
                               "UpdateProgramSlots");
                    // Dictionary.Remove just returns false when the slot is absent from the merged
                    // library, so missing keys are tolerated here.
                    mergedSettings.Programs.ProgramInstanceLibrary.Remove(programId);
                }
                // Registered slots have an empty UploadedProgram but a non-empty file hash; they
                // stay in the library.
                List<KeyValuePair<string, ProgramInstanceObject>> registeredPrograms = updatedValue.Programs.ProgramInstanceLibrary.Where(x => x.Value.ProgramDetails != null && x.Value.ProgramDetails.UploadedProgram == string.Empty && !string.IsNullOrEmpty(x.Value.ProgramDetails.ProgramFileHash)).ToList();
                List<string> availableProgramSlots = registeredPrograms.Select(e => e.Key).ToList();
                // Logic for programs which are uploaded on sprint10
                foreach (var programId in availableProgramSlots)
                {
                    log.Write("Making uploadedProgram as null in outstanding updates for the programs which uploaded in sprint 10",
                              "",
                              "",
                              "",
                              mergedSettings.cid,
                              "", "",
                              "", "", "", "",
                              null,
                              Log.Severity.Trace,
                              MessageDirection.NA,
                              "UpdateProgramSlots");
                    // Unlike the removal loop, the indexer throws KeyNotFoundException if the
                    // merged library lacks this slot, so merged settings must contain every
                    // registered slot id.
                    mergedSettings.Programs.ProgramInstanceLibrary[programId].ProgramDetails.UploadedProgram = null;
                }
            }
        }

        /// <summary>
        /// Updates the airmedia objects based on the system mode
        /// </summary>
        /// <param name="mergedSettings"></param>
        /// <param name="updatedValue"></param>
        public static void UpdateAirMediaForSystemMode(Device mergedSettings, Device updatedValue, ILog log)
        {
            // Same trigger rule as the programs hook, with "airmedia" as the target name.
            bool operationValid = updatedValue.Action != null && updatedValue.Action.Operations.Any()
                    && updatedValue.Action.Operations.Exists(
                        x => (x.TargetObject != null && x.TargetObject.ToLower() == "airmedia") ||
                        ((string.IsNullOrEmpty(x.TargetObject)) && x.Operation == DeviceOperation.OperationEnum.SetPartial)
                        );

            if (!operationValid)
            {
                return;
            }

            if (updatedValue.AirMedia == null)
            {
                return;
            }
            // Both mode names are compared against lower-cased values, so a request mode of
            // "OptimizedForVideoQuality" matches.
            var optimizedSystemModes = new string[] { "optimizedforvideoquality", "optimizedformultiplepresentations" };
            // When the request sets a mode, that mode decides. In an optimized mode the enable,
            // canvas, window-limit and routing-mode fields are cleared, and Miracast and login
            // code are adjusted. Any other requested mode changes nothing.
            if (updatedValue.AirMedia.SystemMode != null)
            {
                // code present to update the system mode
                if (optimizedSystemModes.Contains(updatedValue.AirMedia.SystemMode.ToLower()))
                {
                    // for optimized for video quality/multiple presentation mode
                    if (mergedSettings.AirMedia.IsEnabled.HasValue)
                    {
                        mergedSettings.AirMedia.IsEnabled = null;
                    }
                    AM3KHandleMiracastForOptimizedMode(mergedSettings);
                    if (mergedSettings.AirMedia.IsCanvasEnabled.HasValue)
                    {
                        mergedSettings.AirMedia.IsCanvasEnabled = null;
                    }
                    if (mergedSettings.AirMedia.IsCanvasControlEnabled.HasValue)
                    {
                        mergedSettings.AirMedia.IsCanvasControlEnabled = null;
                    }
                    if (mergedSettings.AirMedia.CanvasLimits != null && mergedSettings.AirMedia.CanvasLimits.MaxNumberOfWindows.HasValue)
                    {
                        mergedSettings.AirMedia.CanvasLimits.MaxNumberOfWindows = null;
                    }

                    AM3KHandleLoginCodeModeForOptimizedMode(mergedSettings);

                    // RoutingMode lives on SourceSelectionConfiguration, outside AirMedia, yet is
                    // still cleared by the AirMedia mode change.
                    if (mergedSettings.SourceSelectionConfiguration != null && mergedSettings != null && mergedSettings.SourceSelectionConfiguration.RoutingMode.HasValue)
                    {
                        mergedSettings.SourceSelectionConfiguration.RoutingMode = null;
                    }
                }
            }
            else
            {
                // already on server
                if (mergedSettings.AirMedia.SystemMode != null)
                {
                    // With no mode in the request, the mode already stored on the server decides.
                    // Only the Miracast and login-code rules are reapplied; canvas and routing
                    // fields are left as merged.
                    if (optimizedSystemModes.Contains(mergedSettings.AirMedia.SystemMode.ToLower()))
                    {
                        // for optimized for video quality/multiple presentation mode
                        AM3KHandleMiracastForOptimizedMode(mergedSettings);
                        AM3KHandleLoginCodeModeForOptimizedMode(mergedSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Disables miracast options when optimized mode is on for AM3K devices
        /// </summary>
        /// <param name="mergedSettings"></param>
        private static void AM3KHandleMiracastForOptimizedMode(Device mergedSettings)
        {
            // Miracast is always switched on. Example: {MsMice: true, WifiDirect: false or null}
            // has both mode flags cleared to null, while {MsMice: true, WifiDirect: true} keeps
            // its flags.
            if (mergedSettings.AirMedia.Miracast != null)
            {
                mergedSettings.AirMedia.Miracast.IsEnabled = true;
                if (mergedSettings.AirMedia.Miracast.IsMsMiceModeEnabled == true && mergedSettings.AirMedia.Miracast.IsWifiDirectModeEnabled != true)
                {
                    mergedSettings.AirMedia.Miracast.IsMsMiceModeEnabled = null;
                    mergedSettings.AirMedia.Miracast.IsWifiDirectModeEnabled = null;
                }
            }
            else
            {
                // A missing Miracast object is created with all three flags true.
                mergedSettings.AirMedia.Miracast = new Miracast()
                {
                    IsEnabled = true,
                    IsWifiDirectModeEnabled = true,
                    IsMsMiceModeEnabled = true
                };
            }
        }

        /// <summary>
        /// Disables login code mode when optimized AM3K mode is on
        /// </summary>
        /// <param name="mergedSettings"></param>
        private static void AM3KHandleLoginCodeModeForOptimizedMode(Device mergedSettings)
        {
            // Only the value "Disabled", in any case, is cleared; any other login code mode is
            // kept, and a null AirMedia or LoginCodeMode makes the comparison false, so nothing
            // happens.
            if (mergedSettings.AirMedia?.LoginCodeMode?.Equals("Disabled", System.StringComparison.InvariantCultureIgnoreCase) == true)
            {
                mergedSettings.AirMedia.LoginCodeMode = null;
            }
        }

        /// <summary>
        /// Updates the remote web connection for devices which are deployed previously with some dummy key.
        /// </summary>
        /// <param name="mergedSettings">Merged settings of the device.</param>
        /// <param name="updatedValue">The device object with updated values.</param>
        public static void UpdateRemoteWebConnection(Device mergedSettings, Device updatedValue)
        {
            // Fires only when remote device "1" in the request has a ModelName of "none", compared
            // case-insensitively; any other model name leaves the merge untouched.
            if (updatedValue.Action != null && updatedValue.Action.Operations.Any()
                && updatedValue.Action.Operations.Exists(x => (x.TargetObject != null && x.TargetObject.ToLower() == "remotewebconnection"))
                && updatedValue.RemoteWebConnection != null
                && updatedValue.RemoteWebConnection.RemoteDevices != null
                && updatedValue.RemoteWebConnection.RemoteDevices.ContainsKey("1")
                && updatedValue.RemoteWebConnection.RemoteDevices["1"]?.ModelName?.ToLower() == "none"
                )
            {
                // The key list and the device dictionary are both replaced wholesale from the
                // request rather than merged entry by entry.
                mergedSettings.RemoteWebConnection.RemoteDeviceCurrentKeyList = updatedValue.RemoteWebConnection.RemoteDeviceCurrentKeyList;
                mergedSettings.RemoteWebConnection.RemoteDevices = updatedValue.RemoteWebConnection.RemoteDevices;
            }
        }

        /// <summary>
        /// Updates diagnostics network to null if set by user.
        /// </summary>
        /// <param name="mergedSettings">Merged settings of the device.</param>
        /// <param name="updatedValue">The device object with updated values.</param>
        public static void UpdateDiagnosticsNetwork(Device mergedSettings, Device updatedValue)
        {
            // If the update value has diagnostics.network as null
            if (updatedValue.Diagnostics != null && updatedValue.Diagnostics.Network == null && mergedSettings?.Diagnostics != null)
                mergedSettings.Diagnostics.Network = null;
        }

        /// <summary>
        /// Update specific requirements when Global edid is changed for an AvioV2 device
        /// </summary>
        /// <param name="mergedSettings">Server device settings merged with device request</param>
        /// <param name="deviceRequest">Device request</param>
        public static void UpdateInputEdidOnGlobalEdidChange(Device mergedSettings, Device deviceRequest)
        {
            // Fires only when an "aviov2" operation arrives with a non-empty GlobalEdid in the
            // request.
            if (deviceRequest.Action !=null && deviceRequest.Action.Operations.Any()) 
            {
                if (deviceRequest.Action.Operations.Exists(x => (x.TargetObject != null && x.TargetObject.ToLower() == "aviov2") && deviceRequest.AvioV2?.GlobalConfig != null && !string.IsNullOrEmpty(deviceRequest.AvioV2?.GlobalConfig?.GlobalEdid)))
                {
                    // The merged device is serialized so that the AvioV2 subtree can be handed to
                    // SanitizeSpecialCaseEdid as a JObject. The result is then deserialized back
                    // into a new AvioV2, which replaces the merged one.
                    JObject deviceObject = JObject.FromObject(mergedSettings);
                    JToken subDeviceObject = deviceObject.SelectToken("AvioV2");
                    var Deviceavio = mergedSettings?.AvioV2.SanitizeSpecialCaseEdid((JObject)subDeviceObject);
                    mergedSettings.AvioV2 = JsonConvert.DeserializeObject<AvioV2>(Deviceavio.ToString());
                }
                
            }

        }

        /// <summary>
        /// Always Set Device Mode/TX RX Mode as merged settings.
        /// </summary>
        /// <param name="mergedSettings">Merged Setting of the device.</param>
        /// <param name="updatedValue">Device request body.</param>
        /// <param name="enforceableSettings">Setting to be enforced.</param>
        public static void UpdateModeTransmitterReceiver(Device mergedSettings, Device updatedValue, EnforceableSetting[] enforceableSettings)
        {
            // All of these must hold: the request sets DeviceSpecific.DeviceMode and has a
            // "devicespecific" operation, merged settings have at least one transmit stream and
            // one receive stream, and an enforceable entry exists for "DeviceSpecific.DeviceMode".
            if (updatedValue != null && updatedValue != null && updatedValue.DeviceSpecific?.DeviceMode != null && updatedValue.Action != null && updatedValue.Action.Operations != null && updatedValue.Action.Operations.Exists(x => (x.TargetObject != null && x.TargetObject.ToLower() == "devicespecific")) && mergedSettings != null && mergedSettings.StreamTransmit != null && mergedSettings.StreamTransmit.Streams != null && mergedSettings.StreamTransmit.Streams.Count() > 0 && mergedSettings.StreamReceive != null && mergedSettings.StreamReceive.Streams != null && mergedSettings.StreamReceive.Streams.Count() > 0 && enforceableSettings != null && enforceableSettings.Where(x => x.Path == "DeviceSpecific.DeviceMode").Any())
            {
                EnforceableSetting deviceModeEnforceableSetting = enforceableSettings.Where(x => x.Path == "DeviceSpecific.DeviceMode").FirstOrDefault();
                // Only an explicit Enforced == false clears values. Only the first transmit
                // stream's multicast address and the first receive stream's location are nulled;
                // later streams are untouched.
                if (deviceModeEnforceableSetting?.Enforced == false)
                {
                    mergedSettings.StreamTransmit.Streams[0].MulticastAddress = null;
                    mergedSettings.StreamReceive.Streams[0].StreamLocation = null;
                }
            }
        }
    }
}
