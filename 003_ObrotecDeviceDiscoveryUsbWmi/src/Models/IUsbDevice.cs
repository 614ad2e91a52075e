/*
 * Read-only snapshot contracts for a USB device and for a USB network adapter, which adds MAC
 * address, previous and current connection status, and link speed. Both extend IEquatable, so each
 * implementation defines its own equality.
 */
using System;
using System.Net.NetworkInformation;

namespace Obrotec.Device.Discovery.Usb.Wmi.Models
{
    public interface IUsbDevice : IEquatable<IUsbDevice>
    {
        public string Id { get; }
        public DateTime Timestamp { get; }
        public string Serial { get; }
        public string Description { get; }
        public string ManufacturerName { get; }
        public Obrotec.Device.Model.Manufacturer Manufacturer { get; }
        public bool IsObrotecDevice { get; }
        public Obrotec.Device.Model.DeviceModel Model { get; }
        public UInt16 VID { get; }
        public UInt16 PID { get; }
    }

    public interface IUsbNetworkAdapter : IUsbDevice
    {
        public PhysicalAddress MacAddress { get; }
        public NetConnectionStatus PreviousStatus { get; }
        public NetConnectionStatus CurrentStatus { get; }
        public int SpeedMbps { get; }
    }
}
