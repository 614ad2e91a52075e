/*
 * Builds an immutable snapshot of a USB PnP device from a WMI management object.
 * FromManagementObject reads the name, manufacturer and device ID through the management
 * extensions and stamps the current UTC time. The private constructor then derives model, VID and
 * PID from the device ID through UsbDevicePathParser. Equality and hashing cover identity and
 * descriptive fields but skip the timestamp, so repeated snapshots of an unchanged device compare
 * equal.
 */
using Obrotec.Device.Discovery.Usb.Wmi.Extensions;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Management;

namespace Obrotec.Device.Discovery.Usb.Wmi.Models
{
    public class UsbGenericDevice : IUsbDevice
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

        /// <summary>
        /// The device ID serves both as Id and as the deviceId parsed for model, VID and PID, while
        /// the caller supplies the serial. DateTime.UtcNow satisfies the constructor's UTC check.
        /// </summary>
        internal static IUsbDevice FromManagementObject(ManagementBaseObject mgmtObject, string serial)
        {
            var logger = LogFactory.CreateLogger<UsbGenericDevice>();

            var id = mgmtObject.GetDeviceId(LogFactory.CreateLogger<UsbGenericDevice>());
            return new UsbGenericDevice(
                id,
                DateTime.UtcNow,
                serial,
                mgmtObject.GetName(logger),
                mgmtObject.GetManufacturer(logger),
                mgmtObject.IsObrotecDevice(logger) ? Manufacturer.Obrotec : Manufacturer.Unknown,
                id);
        }

        #region Private part
        /// <summary>
        /// Create an instance of <see cref="UsbGenericDevice"/>.
        /// </summary>
        /// <param name="id">Device identifier</param>
        /// <param name="timestamp">UTC timestamp</param>
        /// <param name="serial">Usb serial number</param>
        /// <param name="description">Device description</param>
        /// <param name="manufacturerName">Manufacturer name</param>
        /// <param name="manufacturer"><see cref="Manufacturer"/> value</param>
        /// <param name="deviceId">PnP device id</param>
        /// <exception cref="ArgumentException"><paramref name="timestamp"/> is not of Utc kind</exception>
        private UsbGenericDevice(string id, DateTime timestamp, string serial, string description, string manufacturerName, Manufacturer manufacturer, string deviceId)
        {
            // Local or unspecified timestamps are rejected, so every instance carries a UTC time.
            if (timestamp.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("DateTime must be of UTC kind.", nameof(timestamp));
            }

            this.Id = id;
            this.Timestamp = timestamp;
            this.Serial = serial;
            this.Description = description;
            // A blank manufacturer name falls back to the enum name. A device matched as Obrotec
            // gets "Obrotec", and any other gets "Unknown".
            this.ManufacturerName = string.IsNullOrWhiteSpace(manufacturerName) ? manufacturer.ToString() : manufacturerName;
            this.Manufacturer = manufacturer;
            this.Model = UsbDevicePathParser.GetModelInfo(deviceId).Model;

            var usbVidAndPid = UsbDevicePathParser.UsbVidPidFromDeviceId(deviceId);
            var (vid, pid) = usbVidAndPid;
            this.VID = vid;
            this.PID = pid;
        }
        #endregion

        #region Implements IEquatable<IUsbDevice>
        /// <summary>
        /// Only another UsbGenericDevice can compare equal. A UsbNetworkAdapter with the same
        /// fields casts to null and gives false.
        /// </summary>
        public bool Equals(IUsbDevice? other) => Equals(other as UsbGenericDevice);
        /// <summary>
        /// Timestamp, VID and PID are not compared. When built through FromManagementObject, VID
        /// and PID come from the same device ID that Id holds.
        /// </summary>
        public bool Equals(UsbGenericDevice? other) =>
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
            };

        public override bool Equals(object? obj) => Equals(obj as UsbGenericDevice);
        /// <summary>
        /// Hashes exactly the fields that Equals compares, so equal devices produce the same hash
        /// in sets and dictionaries.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(this.Id, this.Serial, this.Description, this.ManufacturerName, this.Manufacturer, this.Model);
        #endregion
    }
}
