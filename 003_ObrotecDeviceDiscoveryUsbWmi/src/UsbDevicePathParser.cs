using Obrotec.Device.Discovery.Usb.Wmi.Models;
using Obrotec.Device.Model;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obrotec.Device.Discovery.Usb.Wmi;

/// <summary>
/// Parses PnP device ids of the form USB\VID_2BD9&amp;PID_0011\CC15F150730P: vendor id, product
/// id, serial and the hardware id (the part before the serial). Interface ids such as
/// USB\VID_2BD9&amp;PID_0011&amp;MI_00\6&amp;1A2B are USB ids but not root devices.
/// </summary>
public static class UsbDevicePathParser
{
    private static readonly Regex UsbIdRegex = new(@"^USB\\VID_(?<vid>[0-9A-F]{4})&PID_(?<pid>[0-9A-F]{4})(?<rest>[^\\]*)(\\(?<serial>.*))?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly UsbDeviceModelInfo UnknownModel = new(Manufacturer.Unknown, DeviceModel.Unknown, "^$");

    private static readonly UsbDeviceModelInfo[] KnownModels =
        new[] { DeviceModel.UsbCamera, DeviceModel.UsbAdapterHub, DeviceModel.ObrotecUsbToPoe }
        .Select(m => (Model: m, Ids: m.GetVidPid()))
        .Select(m => new UsbDeviceModelInfo(Manufacturer.Obrotec, m.Model, $@"^USB\\VID_{m.Ids.Vid:X4}&PID_{m.Ids.Pid:X4}(&|\\|$)"))
        .ToArray();

    internal static UsbDeviceModelInfo GetModelInfo(string? deviceId) =>
        deviceId is null ? UnknownModel : KnownModels.FirstOrDefault(m => m.Pattern.IsMatch(deviceId)) ?? UnknownModel;

    /// <summary>(0, 0) when the id is not a USB id.</summary>
    public static (ushort Vid, ushort Pid) UsbVidPidFromDeviceId(string? deviceId)
    {
        var match = Match(deviceId);
        return match is null ? ((ushort)0, (ushort)0)
            : (Convert.ToUInt16(match.Groups["vid"].Value, 16), Convert.ToUInt16(match.Groups["pid"].Value, 16));
    }

    /// <summary>The part after the hardware id, or an empty string when there is none.</summary>
    public static string UsbSerialFromDeviceId(string? deviceId) =>
        Match(deviceId)?.Groups["serial"].Value ?? string.Empty;

    /// <summary>USB\VID_xxxx&amp;PID_xxxx of the id, or an empty string when it is not a USB id.</summary>
    public static string UsbHardwareIdFromDeviceId(string? deviceId)
    {
        var match = Match(deviceId);
        return match is null ? string.Empty : $@"USB\VID_{match.Groups["vid"].Value}&PID_{match.Groups["pid"].Value}";
    }

    /// <summary>A USB id with a serial part and no interface (MI_xx) suffix.</summary>
    public static bool IsRootUsbDevice(string? deviceId)
    {
        var match = Match(deviceId);
        return match is not null && match.Groups["rest"].Length == 0 && match.Groups["serial"].Length > 0;
    }

    public static bool IsUsbDevice(string? deviceId) => Match(deviceId) is not null;

    public static bool IsObrotecUsbDevice(string? deviceId) => UsbVidPidFromDeviceId(deviceId).Vid == DeviceModelExtensions.ObrotecVendorId;

    private static System.Text.RegularExpressions.Match? Match(string? deviceId)
    {
        if (string.IsNullOrWhiteSpace(deviceId))
            return null;
        var match = UsbIdRegex.Match(deviceId.Trim());
        return match.Success ? match : null;
    }
}
