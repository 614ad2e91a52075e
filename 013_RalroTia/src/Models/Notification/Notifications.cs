using Obrotec.Device.Model;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;

namespace RalroTia.Models.Notification;

/// <summary>
/// One device in an AppStatus notification. FramingMode is null when it could not be read.
/// </summary>
public record DeviceInfo(string Id, string Serial, ConnectionType ConnectionType, DeviceModel Model,
    FirmwareVersion FirmwareVersion, FramingMode? FramingMode);

public record FirmwareChanged(ConnectionType ConnectionType, DeviceModel Model, string Serial,
    FirmwareVersion FromFirmwareVersion, FirmwareVersion ToFirmwareVersion);

public record FirmwareChangeFailed(ConnectionType ConnectionType, DeviceModel Model, string Serial,
    FirmwareVersion FromFirmwareVersion, FirmwareVersion ToFirmwareVersion, string Reason);

public record FeatureApplied(ConnectionType ConnectionType, DeviceModel Model, string Serial,
    FirmwareVersion FirmwareVersion, string Feature)
{
    public static FeatureApplied Create(IDevice device, FirmwareVersion firmwareVersion, string feature) =>
        new(device.ConnectionType, device.Model, device.Serial, firmwareVersion, feature);
}

public record FeatureApplyFailed(ConnectionType ConnectionType, DeviceModel Model, string Serial,
    FirmwareVersion FirmwareVersion, string Feature, string Reason)
{
    public static FeatureApplyFailed Create(IDevice device, FirmwareVersion firmwareVersion, string feature, string reason) =>
        new(device.ConnectionType, device.Model, device.Serial, firmwareVersion, feature, reason);
}

/// <summary>
/// The camera's framing mode changed between two known modes.
/// </summary>
public record FramingChanged(ConnectionType ConnectionType, DeviceModel Model, string Serial,
    FirmwareVersion FirmwareVersion, FramingMode FromFraming, FramingMode ToFraming)
{
    public static FramingChanged Create(IDevice device, FirmwareVersion firmwareVersion, FramingMode fromFraming, FramingMode toFraming) =>
        new(device.ConnectionType, device.Model, device.Serial, firmwareVersion, fromFraming, toFraming);
}
