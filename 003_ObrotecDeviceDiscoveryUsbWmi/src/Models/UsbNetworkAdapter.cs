/*
 * Builds an immutable snapshot of a USB network adapter. The caller supplies the device ID, the
 * MAC address and the current and previous connection status, and the rest is read from the WMI
 * object. Serial, model, VID and PID are all parsed from the device ID through
 * UsbDevicePathParser, and speed comes from GetSpeedMbps. Equality adds MAC, current status and
 * speed to the device fields but leaves out previous status and timestamp. Two snapshots that
 * differ only in how the adapter reached its current status therefore compare equal.
 */
using Obrotec.Device.Discovery.Usb.Wmi.Extensions;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Management;
using System.Net.NetworkInformation;

namespace Obrotec.Device.Discovery.Usb.Wmi.Models
{
    public class UsbNetworkAdapter : IUsbNetworkAdapter
    {
        public string Id { get; private set; }
        public DateTime Timestamp { get; private set; }
        public string Serial { get; private set; }
        public string Description { get; private set; }
        public string ManufacturerName { get; private set; }
        public Manufacturer Manufacturer { get; private set; }
        public bool IsObrotecDevice => Manufacturer == Manufacturer.Obrotec;
        public DeviceModel Model { get; private set; }
        public UInt16 VID { get; private set; }
        public UInt16 PID { get; private set; }
        public PhysicalAddress MacAddress { get; private set; }
        public NetConnectionStatus PreviousStatus { get; private set; }
        public NetConnectionStatus CurrentStatus { get; private set; }
        public int SpeedMbps { get; private set; }

        /// <summary>
        /// The device ID is passed in rather than read from mgmtObject, so the caller's ID feeds
        /// Id, Serial, Model, VID and PID. Name, manufacturer, the Obrotec test and speed still
        /// come from mgmtObject.
        /// </summary>
        internal static IUsbNetworkAdapter FromManagementObject(string deviceId, PhysicalAddress macAddress, NetConnectionStatus currentStatus, NetConnectionStatus previousStatus, ManagementBaseObject mgmtObject)
        {
            var logger = LogFactory.CreateLogger<UsbNetworkAdapter>();
            return new UsbNetworkAdapter(
                deviceId,
                DateTime.UtcNow,
                UsbDevicePathParser.UsbSerialFromDeviceId(deviceId),
                mgmtObject.GetName(logger),
                mgmtObject.GetManufacturer(logger),
                mgmtObject.IsObrotecDevice(logger) ? Manufacturer.Obrotec : Manufacturer.Unknown,
                deviceId,
                macAddress,
                currentStatus,
                previousStatus,
                mgmtObject.GetSpeedMbps(logger));
        }

        #region Implementation

        /// <summary>
        /// Create an instance of <see cref="UsbNetworkAdapter"/>.
        /// </summary>
        /// <param name="id">Device identifier</param>
        /// <param name="timestamp">UTC timestamp</param>
        /// <param name="serial">Usb serial number</param>
        /// <param name="description">Device description</param>
        /// <param name="manufacturerName">Manufacturer name</param>
        /// <param name="manufacturer"><see cref="Manufacturer"/> value</param>
        /// <param name="deviceId">PnP device id</param>
        /// <exception cref="ArgumentException"><paramref name="timestamp"/> is not of Utc kind</exception>
        private UsbNetworkAdapter(string id, DateTime timestamp, string serial, string description, string manufacturerName, Manufacturer manufacturer, string deviceId, PhysicalAddress macAddress, NetConnectionStatus currentStatus, NetConnectionStatus previousStatus, int speedMbps)
        {
            // Local or unspecified timestamps are rejected, so every snapshot carries a UTC time.
            if (timestamp.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("DateTime must be of UTC kind.", nameof(timestamp));
            }

            this.Id = id;
            this.Timestamp = timestamp;
            this.Serial = serial;
            this.Description = description;
            // A blank manufacturer name falls back to the enum's name, for example "Obrotec".
            this.ManufacturerName = string.IsNullOrWhiteSpace(manufacturerName) ? manufacturer.ToString() : manufacturerName;
            this.Manufacturer = manufacturer;
            // Model, VID and PID are all parsed from the same deviceId that the factory also
            // stores as Id.
            this.Model = UsbDevicePathParser.GetModelInfo(deviceId).Model;

            var usbVidAndPid = UsbDevicePathParser.UsbVidPidFromDeviceId(deviceId);
            var (vid, pid) = usbVidAndPid;
            this.VID = vid;
            this.PID = pid;
            this.MacAddress = macAddress;
            this.CurrentStatus = currentStatus;
            // Both statuses are stored as given, with no check that the previous status differs
            // from the current one.
            this.PreviousStatus = previousStatus;
            this.SpeedMbps = speedMbps;
        }
        #endregion

        #region Implements IEquatable<IUsbDevice>
        /// <summary>
        /// A UsbGenericDevice never equals an adapter, because the cast yields null.
        /// </summary>
        public bool Equals(IUsbDevice? other) => Equals(other as UsbNetworkAdapter);
        /// <summary>
        /// PreviousStatus and Timestamp are excluded, so a MediaDisconnected-to-NetworkConnected
        /// snapshot equals a NetworkDisconnected-to-NetworkConnected one. object.Equals on
        /// MacAddress also handles a null address on either side.
        /// </summary>
        public bool Equals(UsbNetworkAdapter? other) =>
           other switch
           {
               null => false,
               var o when ReferenceEquals(this, o) => true,
               var o => this.Id == other.Id
                   && this.Serial == other.Serial
                   && this.Description == other.Description
                   && this.ManufacturerName == other.ManufacturerName
                   && this.Manufacturer == other.Manufacturer
                   && this.Model == other.Model
                   && object.Equals(this.MacAddress, other.MacAddress)
                   && this.CurrentStatus == other.CurrentStatus
                   && this.SpeedMbps == other.SpeedMbps,
           };

        public override bool Equals(object? obj) => Equals(obj as UsbNetworkAdapter);
        /// <summary>
        /// Model is compared in Equals but not hashed. This stays consistent, because equal
        /// adapters share every hashed field and so hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(this.Id, this.Serial, this.Description, this.ManufacturerName, this.Manufacturer, this.MacAddress, this.CurrentStatus, this.SpeedMbps);
        #endregion
    }
}
