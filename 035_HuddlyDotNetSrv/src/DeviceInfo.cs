/*
 * Reads identity, firmware and framing details from a connected device through the SDK and reports
 * them either as key/value SrvSlvMsg items for the client or as readable text. Every reader also
 * writes into the static devState, which the rest of the service reads as the last known camera
 * state, so later calls overwrite earlier values. Framing changes go through SetFramingMode, which
 * reports results by raising DeviceInfoEvent. The object, string and firmware readers catch any
 * exception, log it and return what they had built so far. The feature and framing methods let
 * failures other than cancellation reach their callers.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Huddly.Sdk;
using Huddly.Sdk.Models;
using Huddly.Sdk.Extensions;
using Huddly.Sdk.Devices;
using Semver;


namespace HuddlyDotNetSrv
{
    internal class DeviceInfo
    {
        /// <summary>
        /// Subscribers receive framing results either as a serialized SrvSlvMsg or as a plain error
        /// sentence.
        /// </summary>
        public delegate void DeviceInfoEventHandler(string message);
        public static event DeviceInfoEventHandler DeviceInfoEvent;
        private static void RaiseDeviceInfoEvent(string str)
        {
            DeviceInfoEvent?.Invoke(str);
        }

        /// <summary>
        /// Cuts a version string at "+sha", so "0.7.3-alpha.24+sha.a3580f1" becomes
        /// "0.7.3-alpha.24"; null gives an empty string.
        /// </summary>
        private string CleanVerStr(string SubStr)
        {
            if (SubStr != null) { 
                int shaIndex = SubStr.IndexOf("+sha");

                if (shaIndex != -1)
                {
                    SubStr = SubStr.Substring(0, shaIndex);
                }
            }

            return SubStr ?? "";
        }

        /// <summary>
        /// Items are added in a fixed order, so on an exception the caller still gets every item
        /// added before the failure. A failed name lookup gives "Unknown", which also drives the
        /// model prefix below.
        /// </summary>
        public async static Task<SrvSlvMsg> GetDeviceInfoObject(IDevice device)
        {
            SrvSlvMsg msg = new SrvSlvMsg();

            try { 
                msg.AddItem("DeviceInfo",       "8");
                msg.AddItem("VendorID",         "N/A");
                msg.AddItem("ProducID",         "N/A");
                msg.AddItem("ConnectionState",  device.ConnectionState.ToString());

                devState.SerialNumber = device.Serial.ToString();
                msg.AddItem("Serial",           device.Serial.ToString());
                var nameResult = await device.GetName();
                var str = nameResult.IsSuccess ? nameResult.Value : "Unknown";
                devState.Name = str;
                msg.AddItem("CameraName",       str);

                devState.Manufacturer = device.Manufacturer.ToString();
                msg.AddItem("Manufacturer",     device.Manufacturer.ToString());
                devState.Model = device.Model.ToString();
                msg.AddItem("Model",            device.Model.ToString());

                // ----------------------------------------      For IQ, L1 to display Camera  FW version 
                if (device.Model != Obrotec.Device.Model.DeviceModel.UsbAdapterHub)
                {
                    // The camera name picks a prefix for SoftwareVersion. A name containing IQ, S1
                    // or L1, checked in that order, gives that tag plus a space, and anything else
                    // gives nothing. For example, a name containing IQ with camera firmware
                    // 0.7.3-alpha.24 yields "IQ 0.7.3-alpha.24".
                    if (str.Contains("IQ"))
                    {
                        str = "IQ ";
                    }
                    else if (str.Contains("S1"))
                    {
                        str = "S1 ";
                    }
                    else if (str.Contains("L1"))
                    {
                        str = "L1 ";
                    }
                    else
                    {
                        str = "";
                    }

                    // If the SDK result carries no value, fwVersion is null and no firmware items
                    // are added.
                    FirmwareVersion fwVersion = (await device.GetFirmwareVersion()).Value;

                    if (fwVersion != null)
                    {
                        CSaveMessages.Log("[GetDeviceInfoObject] fwVersion.SubDevice:'" + fwVersion.SubDevice?.ToString() + "' ");
                        CSaveMessages.Log("[GetDeviceInfoObject] fwVersion.MainDevice:'" + fwVersion.MainDevice.ToString() + "' ");

                        // SubDevice and MainDevice are each cut at "+sha", so only the semantic
                        // version remains.
                        string strSubDevice = "";
                        string strMainDevice = "";

                        if (fwVersion.SubDevice != null) {
                            strSubDevice = fwVersion.SubDevice.ToString();
                        }

                        int shaIndex = strSubDevice.IndexOf("+sha");
                        if (shaIndex != -1)
                        {
                            strSubDevice = strSubDevice.Substring(0, shaIndex);
                        }

                        if (fwVersion.MainDevice != null)
                        {
                            strMainDevice = fwVersion.MainDevice.ToString();
                        }

                        shaIndex = strMainDevice.IndexOf("+sha");
                        if (shaIndex != -1)
                        {
                            strMainDevice = strMainDevice.Substring(0, shaIndex);
                        }
                        // "0.7.3-alpha.24+sha.a3580f1"

                        if (strSubDevice.Length > 0 && strMainDevice.Length > 0)
                        {
                            // Two non-empty parts are joined with "+", and a single non-empty part
                            // is used alone. If both are empty, CameraFwVersion keeps its previous
                            // value, and that older value is what gets reported.
                            devState.CameraFwVersion = strSubDevice + "+" + strMainDevice;
                        }
                        else if (strMainDevice.Length > 0)
                        {
                            devState.CameraFwVersion = strMainDevice;
                        }
                        else if (strSubDevice.Length > 0)
                        {
                            devState.CameraFwVersion = strSubDevice;
                        }

                        msg.AddItem("CameraFwVersion",      devState.CameraFwVersion);
                        msg.AddItem("SoftwareVersion",      str + devState.CameraFwVersion);
                    }
                }            

                // --------------------------------------------------
                if (device is UsbAdapterDevice usbAdapterDevice)
                {
                    var fwVersion = (await usbAdapterDevice.GetFirmwareVersion()).Value;
                    // The adapter version is formatted as major.minor.patch plus prerelease; a
                    // missing value gives "unknown".
                    string usbAdapterFwVersion = fwVersion?.ToString(FirmwareStringFormat.MajorMinorPatchPrerelease) ?? "unknown";
                    devState.UsbAdapterFwVersion = usbAdapterFwVersion;
                    msg.AddItem("UsbAdapterFwVersion",  usbAdapterFwVersion);
                }

                await device.GetSupportedFeatures();
                // FindSupportedFeaturesStr is called for its side effects. Its text is discarded,
                // but it refreshes devState.SupportedFramingModes and devState.AutoFramingMode.
                await FindSupportedFeaturesStr(device);
            }
            catch (Exception e)
            {
                CSaveMessages.Log("[GetDeviceInfoObject] Exception caught, error msg:" + e.Message);
            }

            return msg;
        }

        /// <summary>
        /// Gathers the same facts as GetDeviceInfoObject as newline-separated text, with three
        /// differences. It formats the camera firmware with the SDK's MajorMinorPatchPrerelease
        /// format instead of cutting at "+sha", and it uses the whole camera name in the
        /// SoftwareVersion line. It also appends the feature text. On an exception, the text built
        /// so far is returned.
        /// </summary>
        public static async Task<string> GetDeviceInfoString(IDevice device)
        {
            string str = "Device:" + "\n";

            try
            {
                str = $"ConnectionState:{device.ConnectionState}\n";

                str += "Serial: " + device.Serial + "\n";
                devState.SerialNumber = device.Serial.ToString();

                str += $"Manufacturer: {device.Manufacturer}\n";
                devState.Manufacturer = device.Manufacturer.ToString();
                str += $"Model: {device.Model}\n";
                devState.Model = device.Model.ToString();

                var nameResult = await device.GetName();
                var cameraName = nameResult.IsSuccess ? nameResult.Value : "Unknown";
                str += "CameraName: " + cameraName + "\n";
                devState.Name = cameraName;

                // ----------------------------------------      For IQ, L1 to display Camera  FW version 
                if (device.Model != Obrotec.Device.Model.DeviceModel.UsbAdapterHub)
                {
                    var fwVersion = (await device.GetFirmwareVersion()).Value;

                    if (fwVersion != null)
                    {
                        devState.CameraFwVersion = fwVersion.ToString(FirmwareStringFormat.MajorMinorPatchPrerelease);
                        str += $"CameraFwVersion: " + devState.CameraFwVersion + "\n";
                        str += $"SoftwareVersion: {devState.Name} +{devState.CameraFwVersion}\n";
                    }
                }

                // --------------------------------------------------
                if (device is UsbAdapterDevice usbAdapterDevice)
                {
                    // Here the adapter version comes from GetUsbAdapterFwVersion with plain
                    // ToString, whereas GetDeviceInfoObject formats GetFirmwareVersion.
                    var usbAdapterFwVersion = (await usbAdapterDevice.GetUsbAdapterFwVersion()).Value?.ToString() ?? "unknown";
                    str += $"UsbAdapterFwVersion: " + usbAdapterFwVersion + " \n";
                    devState.UsbAdapterFwVersion = usbAdapterFwVersion;
                }

                await device.GetSupportedFeatures();
                // The feature text ends with the current framing mode, so when the mode could be
                // read it is the last line of the returned string.
                str += await FindSupportedFeaturesStr(device);
            }
            catch (Exception e)
            {
                CSaveMessages.Log($"[GetDeviceInfoString] Exception caught, error msg:{e}");
            }

            return str;
        }

        /// <summary>
        /// Builds one line for the device firmware, skipped for a USB adapter hub, and one for a
        /// USB adapter device's own firmware. A missing version is written as "unknown". Unlike the
        /// readers above, it leaves devState untouched.
        /// </summary>
        private async static Task<string> HandleDeviceFirmware(IDevice device)
        {
            string str = "";
            try
            {
                if (device.Model != Obrotec.Device.Model.DeviceModel.UsbAdapterHub)
                {
                    var result = await device.GetFwVersion();
                    var fw = result.Value;
                    str += $"Device fw: {fw?.ToString() ?? "unknown"}";
                    str += "\n";
                }

                if (device is UsbAdapterDevice usbAdapterDevice)
                {
                    var usbAdapterFw = (await usbAdapterDevice.GetUsbAdapterFwVersion()).Value;
                    str += $"USB adapter fw: {usbAdapterFw?.ToString() ?? "unknown"}";
                    str += "\n";
                }
            }
            catch (Exception e)
            {
                CSaveMessages.Log($"[HandleDeviceFirmware] Exception caught, error msg:{e}");
            }

            return str;
        }

        /// <summary>
        /// GetValueOrThrow makes an unsuccessful feature query throw out of this method. Only
        /// cancellation of the mode query is caught here, so callers must handle any other
        /// exception.
        /// </summary>
        public static async Task<string> FindSupportedFeaturesStr(IDevice device)
        {
            string str = "";

            SupportedFeatures supportedFeatures = (await device.GetSupportedFeatures()).GetValueOrThrow();

            if (supportedFeatures != null)
            {
                if (supportedFeatures.Framing != null)
                {
                    // GeniusFraming support is announced on its own line before the full list.
                    if (supportedFeatures.Framing.Contains(FramingMode.GeniusFraming))
                    {
                        str += $"Supported GeniusFraming\n";
                    }

                    if (supportedFeatures?.Framing != null) 
                    {
                        str += $"Supported Framing:\n";
                        // The supported modes are rebuilt from scratch and joined by spaces, so
                        // two modes give "A B ", trimmed to "A B"; this is the text
                        // AutoFraming.GetSupportedModes returns. If Framing is null, the previous
                        // value stays.
                        devState.SupportedFramingModes = "";
                        foreach (var framing in supportedFeatures.Framing)
                        {
                            str += $"\t{framing}\n";

                            devState.SupportedFramingModes += framing.ToString() + " ";
                        }
                        devState.SupportedFramingModes = devState.SupportedFramingModes.TrimEnd();
                    }
                }

                try
                {
                    // The token source is local and never cancelled, so the catch runs only if the
                    // SDK itself cancels.
                    var cancellationTokenSource = new CancellationTokenSource();
                    var framingModeResult = await device.GetFramingMode(cancellationTokenSource.Token);
                    if (framingModeResult.IsSuccess)
                    {
                        string str1 = $"{framingModeResult.Value}";
                        // The mode's enum text is stored for AutoFraming.GetCurrentMode. On
                        // failure devState keeps the old mode, and the failure note is appended
                        // without a newline.
                        devState.AutoFramingMode = str1;
                        str += str1 + "\n";  // to update the AutoFraming mode
                    }
                    else
                    {
                        str += $"Failed to get Current FrammingMode";
                    }
                }
                catch (OperationCanceledException)
                {
                    CSaveMessages.Log("Operation was canceled.");
                }

            }

            return str;
        }

        /// <summary>
        /// Method to find supported features for the device
        /// Example for getting supported features and the current framing mode from the device
        /// </summary>
        /// <param name="device">Connected device instance</param>
        public async static Task<SrvSlvMsg> FindSupportedFeatures(IDevice device)
        {
            // Runs the same queries as FindSupportedFeaturesStr but packs the answers into
            // SrvSlvMsg items: a "SupportsGeniusFraming" flag, the mode count, one item per mode,
            // then the current mode. It refreshes devState.SupportedFramingModes but not
            // devState.AutoFramingMode.
            SrvSlvMsg msg = new SrvSlvMsg();

            Result<SupportedFeatures> result = await device.GetSupportedFeatures();
            SupportedFeatures features = result.GetValueOrThrow();

            if (features != null)
            {
                msg.AddItem("SupportedFeatures",    "7");

                (await device.GetSupportedFeatures()).GetValueOrThrow();
                if (features.Framing != null)
                {
                    if (features.Framing.Contains(FramingMode.GeniusFraming))
                    {
                        msg.AddItem("SupportsGeniusFraming", "true");
                    }

                    if (features?.Framing != null) {
                        devState.SupportedFramingModes = "";
                        msg.AddItem("SupportedFramingModes", features.Framing.Count.ToString());
                        int i = 0;
                        foreach (var framing in features.Framing)
                        {
                            // i++ is a post-increment, so keys run from "FramingMode 0" up to one
                            // below the count item.
                            msg.AddItem("FramingMode " + (i++).ToString(), framing.ToString());

                            devState.SupportedFramingModes += framing.ToString() + " ";
                        }
                        devState.SupportedFramingModes = devState.SupportedFramingModes.TrimEnd();
                    }
                }

                try
                {
                    var cancellationTokenSource = new CancellationTokenSource();
                    var framingModeResult = await device.GetFramingMode(cancellationTokenSource.Token);
                    if (framingModeResult.IsSuccess)
                    {
                        string str1 = $"{framingModeResult.Value}";
                        msg.AddItem("CurrentFramingMode", str1.ToString());     // 1 byte response
                    }
                    else
                    {
                        // On failure the message text is the key and the value is empty.
                        msg.AddItem("Failed to get Current FrammingMode", "");      // 0 byte response 
                    }
                }
                catch (OperationCanceledException ex)
                {
                    CSaveMessages.Log("Operation was canceled.");
                    msg.AddItem("Operation was canceled", ex.Message);
                }

            }

            return msg;
        }

        /// <summary>
        /// The SDK call is awaited before the try, so any exception it throws reaches the caller;
        /// AutoFraming.SetNewModeAsync catches and logs it. The returned string stays empty, and
        /// results travel only through devState and DeviceInfoEvent.
        /// </summary>
        public async static Task<string> SetFramingMode(IDevice device, FramingMode mode)
        {
            string str = "";
            var cancellationTokenSource = new CancellationTokenSource();
            // try to set frammingMode 
            var result = await device.SetFramingMode(mode, cancellationTokenSource.Token);
            try
            {
                // Enum.GetName returns null for a value that is not a named member. In that case a
                // successful set leaves devState and subscribers untouched.
                String strMode = Enum.GetName(typeof(FramingMode), mode);
                if (result.IsSuccess)
                {
                    if (strMode != null)
                    {
                        devState.AutoFramingMode = strMode;
                        Console.WriteLine($"Successfully set FramingMode to '" + strMode+ "'.");
                        // On success, subscribers get a serialized message with the header item
                        // and the new mode. On failure, they get the plain error sentence instead
                        // of a serialized message.
                        SrvSlvMsg msg = new SrvSlvMsg();
                        msg.AddItem("SupportedFeatures",    "1");
                        msg.AddItem("CurrentFramingMode",   strMode);
                        RaiseDeviceInfoEvent(msg.SerializeToString());
                    }
                }
                else
                {
                    string errorMsg =  $"Failed to set FramingMode to '" + strMode+ "'.";
                    Console.WriteLine(errorMsg);
                    RaiseDeviceInfoEvent(errorMsg);
                }
            }
            catch (OperationCanceledException)
            {
                CSaveMessages.Log("SetFramingMode was canceled.");
            }

            return str;
        }

        /// <summary>
        /// One instance is shared by every caller in the process, and each reader above overwrites
        /// its fields as it goes.
        /// </summary>
        public static DeviceState devState = new DeviceState();
    }
}
