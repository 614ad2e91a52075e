/*
 * Adjusts Device models between a stored state and an incoming change. The Nullify methods clear
 * fields in place on the given instance and return it, passing null through unchanged. The Set
 * methods act only when the change's Action holds an operation whose TargetObject matches a given
 * name, ignoring case, and then copy values from the other device into the first argument.
 */
using System.Linq;

namespace Crestron.Utilities.DeviceComparerHelpers
{
    using Crestron.Device.Models;

    public static class HandleSpecialCases
    {
        public static void SetVideoDisplay(Device diffSettings, Device updatedValue)
        {
            // Once these checks pass, updatedValue.App.Config must be non-null, since it is
            // dereferenced without a check.
            if (diffSettings.Action != null
                    && diffSettings.Action.Operations.Any()
                    && diffSettings.Action.Operations.Exists(x => x.TargetObject != null && x.TargetObject.ToLower() == "app")
                    && diffSettings.App != null
                    && diffSettings.App.Config != null
                    && diffSettings.App.Config.VideoDisplay != null)
            {
                diffSettings.App.Config.VideoDisplay = updatedValue.App.Config.VideoDisplay;
            }
        }

        public static Device NullifyVideoDisplayReadOnlySettings(Device deviceState)
        {
            if (deviceState != null
                   && deviceState.App != null
                   && deviceState.App.Config != null
                   && deviceState.App.Config.VideoDisplay != null)
            {
                // Only Model and Control are cleared; the rest of VideoDisplay is kept.
                deviceState.App.Config.VideoDisplay.Model = null;
                deviceState.App.Config.VideoDisplay.Control = null;
            }
            return deviceState;
        }

        public static Device NullifyEdidSettings(Device deviceState)
        {
            if (deviceState != null
                 && deviceState.EdidMgmnt != null
                 && deviceState.EdidMgmnt.CustomEdidList != null
                 && deviceState.EdidMgmnt.CustomEdidList.Count > 0)
            {
                // Each entry's Value is changed in place, so the list keeps its entries and only
                // AppliedPortsMask is cleared.
                foreach (var ccdDevice in deviceState.EdidMgmnt.CustomEdidList)
                {
                    ccdDevice.Value.AppliedPortsMask = null;
                }
            }
            return deviceState;
        }

        public static Device NullifyDriverSettings(Device deviceState)
        {
            if (deviceState != null
                 && deviceState.DriverMgmnt != null
                 && deviceState.DriverMgmnt.CustomDrivers != null
                 && deviceState.DriverMgmnt.CustomDrivers.Count > 0)
            {
                foreach (var ccdDevice in deviceState.DriverMgmnt.CustomDrivers)
                {
                    // Same pattern as NullifyEdidSettings: driver entries stay, with BaseModel and
                    // UploadFilePath cleared.
                    ccdDevice.Value.BaseModel = null;
                    ccdDevice.Value.UploadFilePath = null;
                }
            }
            return deviceState;
        }

        public static Device NullifyRemoteDevices(Device deviceState)
        {
            // An empty RemoteDevices collection is left as it is rather than set to null, so
            // callers may see either empty or null afterwards.
            if (deviceState != null
                 && deviceState.RemoteWebConnection != null
                 && deviceState.RemoteWebConnection.RemoteDevices != null
                 && deviceState.RemoteWebConnection.RemoteDevices.Count() > 0)
            {
                                deviceState.RemoteWebConnection.RemoteDevices = null;
            }

            return deviceState;
        }

        public static void SetAutoUpdateMaster(Device diffSettings, Device updatedValue)
        {
            // Any of the four project-related targets triggers this; for example, an operation on
            // "UiUserProject" matches because of ToLower.
            if (diffSettings.Action != null
                    && diffSettings.Action.Operations.Any()
                    && diffSettings.Action.Operations.Exists(x => x.TargetObject != null && (x.TargetObject.ToLower() == "programs"
                                                                 || x.TargetObject.ToLower() == "uiuserproject"
                                                                 || x.TargetObject.ToLower() == "uimobilityprojects"
                                                                 || x.TargetObject.ToLower() == "uiwebbrowserprojects")))
            {
                diffSettings.AutoUpdateMaster = updatedValue.AutoUpdateMaster;
                var operation = new Crestron.Component.Models.DeviceOperation()
                {
                    TargetObject = "AutoUpdateMaster",
                    Operation = Crestron.Component.Models.DeviceOperation.OperationEnum.SetFull
                };

                // The whole Action is replaced, so every earlier operation, including the one that
                // matched, is dropped and only a SetFull on AutoUpdateMaster remains.
                diffSettings.Action = new Crestron.Component.Models.MergeAction()
                {
                    Operations = new System.Collections.Generic.List<Crestron.Component.Models.DeviceOperation>() { operation }
                };
            }
        }

        public static void SetAutoUpdateMasterProperties(Device outputDevice, Device deviceState)
        {
            // Both devices need an AutoUpdateMaster. The two flags are then taken from the stored
            // state, and "?? null" yields the same value, so a null flag in the stored state
            // overwrites a set one in the output.
            if (outputDevice.AutoUpdateMaster != null && deviceState.AutoUpdateMaster != null)
            {
                outputDevice.AutoUpdateMaster.IsFWUpdateManifestSent = deviceState.AutoUpdateMaster.IsFWUpdateManifestSent ?? null;
                outputDevice.AutoUpdateMaster.IsUpdateSent = deviceState.AutoUpdateMaster.IsUpdateSent ?? null;
            }
        }

        public static void SetGlobalEdidType(Device outputDevice, Device deviceState)
        {
            if (outputDevice.Action != null
                 && outputDevice.Action.Operations.Any()
                 && outputDevice.Action.Operations.Exists(x => x.TargetObject != null && x.TargetObject.ToLower() == "aviov2")
                 && !string.IsNullOrEmpty(outputDevice?.AvioV2?.GlobalConfig?.GlobalEdid))
            {
                // A GlobalEdidType already set in the request is kept. Only an empty one is filled
                // from the stored state, and it stays null if the stored state has no AvioV2 or
                // GlobalConfig.
                if (string.IsNullOrEmpty(outputDevice.AvioV2.GlobalConfig.GlobalEdidType))
                    outputDevice.AvioV2.GlobalConfig.GlobalEdidType = deviceState.AvioV2?.GlobalConfig?.GlobalEdidType;
            }
        }

        /// <summary>
        /// When the request targets "connecteddevices" with a non-empty list, the whole list is
        /// replaced by the stored state's list, if the stored state has one.
        /// </summary>
        public static void SetConnectedDeviceDriver(Device outputDevice, Device deviceState)
        {
            // deviceState is read without a null check, so it must be non-null when the first
            // checks pass. An empty incoming list leaves the output unchanged.
            if (outputDevice.Action != null
                 && outputDevice.Action.Operations.Any()
                 && outputDevice.Action.Operations.Exists(x => x.TargetObject != null && x.TargetObject.ToLower() == "connecteddevices")
                 && outputDevice?.ConnectedDevices?.CcdDevices?.DeviceList != null
                 && outputDevice.ConnectedDevices.CcdDevices.DeviceList.Any()
                 && deviceState.ConnectedDevices?.CcdDevices?.DeviceList != null)
            {
                outputDevice.ConnectedDevices.CcdDevices.DeviceList = deviceState.ConnectedDevices.CcdDevices.DeviceList;
            }
        }
    }
}
