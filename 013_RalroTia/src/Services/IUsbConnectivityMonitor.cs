using RalroTia.Models;
using Obrotec.Device.Discovery.Usb.Wmi.Models;

namespace RalroTia.Services;

/// <summary>
/// Raises an event on each change of camera presence (USB, USB-to-PoE adapter or SDK) and of the
/// adapter network.
/// </summary>
public interface IUsbConnectivityMonitor
{
    event EventHandler ObrotecAnyConnected;
    event EventHandler ObrotecAllDisconnected;
    event EventHandler ObrotecNetworkConnected;
    event EventHandler ObrotecNetworkDisconnected;
    event EventHandler<(IUsbNetworkAdapter adapter, AssociatedCameraInfo associatedCamera)> ObrotecUsbToPoeConnected;

    Task StartAsync(CancellationToken ct);
}
