/*
 * Carries the read-only list of device info that makes up the app status.
 */
using Obrotec.Device.Discovery;
using Obrotec.Device.Model;

namespace RalroTia.Models.Notification;

public record AppStatus(IReadOnlyList<DeviceInfo> Devices);
