using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;

namespace Obrotec.Device.Discovery.Usb.Wmi;

/// <summary>
/// WMI queries and watchers for USB PnP devices and USB network adapters.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class DeviceManagement
{
    private static readonly TimeSpan PollingInterval = TimeSpan.FromSeconds(1);

    public static WqlEventQuery UsbDeviceCreationEventQuery() =>
        new("__InstanceCreationEvent", PollingInterval, "TargetInstance ISA 'Win32_PnPEntity'");

    public static WqlEventQuery UsbDeviceDeletionEventQuery() =>
        new("__InstanceDeletionEvent", PollingInterval, "TargetInstance ISA 'Win32_PnPEntity'");

    public static WqlEventQuery NetworkAdapterModificationQuery() =>
        new("__InstanceModificationEvent", PollingInterval, "TargetInstance ISA 'Win32_NetworkAdapter'");

    public static ObjectQuery UsbGenericDeviceQuery() =>
        new("SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'USB\\\\%'");

    public static ObjectQuery UsbNetworkAdapterQuery() =>
        new("SELECT * FROM Win32_NetworkAdapter WHERE PNPDeviceID LIKE 'USB\\\\%'");

    /// <summary>The watcher is returned stopped, with the handler attached.</summary>
    public static ManagementEventWatcher CreateEventWatcher(WqlEventQuery query, EventArrivedEventHandler handler)
    {
        var watcher = new ManagementEventWatcher(query);
        watcher.EventArrived += handler;
        return watcher;
    }

    public static IList<ManagementBaseObject> SearchObjects(ObjectQuery query)
    {
        using var searcher = new ManagementObjectSearcher(query);
        return searcher.Get().Cast<ManagementBaseObject>().ToList();
    }
}
