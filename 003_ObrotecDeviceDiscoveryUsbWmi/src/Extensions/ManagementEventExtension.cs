/*
 * Reads properties from WMI management objects, such as the TargetInstance of an arrived event,
 * and turns them into plain values for the discovery models. Every string read goes through
 * GetStringPropertyValue. That method maps a null instance, a null value or a ManagementException
 * to an empty string, so callers can chain string calls without null checks. A device counts as
 * Obrotec by its PnP device ID or by a whole-word match in its manufacturer or name. The network
 * helpers read MAC address, connection status and speed. For the failures they catch they fall
 * back to None, HardwareNotPresent, Unknown or 0 instead of throwing.
 */
using Obrotec.Device.Discovery.Usb.Wmi.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Management;
using System.Net.NetworkInformation;

namespace Obrotec.Device.Discovery.Usb.Wmi.Extensions
{
    public static class ManagementEventExtension
    {
        /// <summary>
        /// Returns null when the event args, the new event, the property collection or the property
        /// value is null, so callers must check the result before using it.
        /// </summary>
        public static ManagementBaseObject? GetTargetInstance(this EventArrivedEventArgs e)
        {
            return (ManagementBaseObject?)e?.NewEvent?.Properties?["TargetInstance"]?.Value;
        }

        /// <summary>
        /// True if any one of three tests holds. The VID is formatted as four uppercase hex digits,
        /// giving the substring "USB\VID_2BD9&amp;", which is matched case-insensitively; the
        /// trailing &amp; requires the VID field to end there. Manufacturer and name use the
        /// whole-word rule of StartsWithOrContains.
        /// </summary>
        public static bool IsObrotecDevice(this ManagementBaseObject targetInstance, ILogger logger)
        {
            string deviceId = targetInstance.GetDeviceId(logger);
            return (deviceId != null && deviceId.Contains($@"USB\VID_{(ushort)0x2BD9:X4}&", StringComparison.OrdinalIgnoreCase))
                || targetInstance.GetManufacturer(logger).StartsWithOrContains("Obrotec")
                || targetInstance.GetName(logger).StartsWithOrContains("Obrotec");
        }

        /// <summary>
        /// Applies the whole-word rule to the name only, so "Obrotec USB to PoE Adapter" matches
        /// and "Obrotec USB to PoEx" does not. The manufacturer and the device ID are not
        /// consulted.
        /// </summary>
        public static bool IsObrotecUsbToPoeAdapter(this ManagementBaseObject targetInstance, ILogger logger) =>
            targetInstance.GetName(logger).StartsWithOrContains("Obrotec USB to PoE");

        /// <summary>
        /// This is a whole-word match. "Obrotec" matches "Obrotec", "Obrotec Cam" and "USB
        /// Obrotec Cam", but not "ObrotecCam" or a name ending in " Obrotec".
        /// </summary>
        static bool StartsWithOrContains(this string input, string value) =>
            input.Equals(value, StringComparison.OrdinalIgnoreCase)
            || input.StartsWith(value + " ", StringComparison.OrdinalIgnoreCase)
            || input.Contains(" " + value + " ", StringComparison.OrdinalIgnoreCase);

        public static string GetName(this ManagementBaseObject targetInstance, ILogger logger)
            => targetInstance.GetStringPropertyValue("Name", logger);

        public static string GetManufacturer(this ManagementBaseObject targetInstance, ILogger logger)
            => targetInstance.GetStringPropertyValue("Manufacturer", logger);

        /// <summary>
        /// Trimmed so that surrounding whitespace cannot break the substring tests that use it. An
        /// unreadable property gives an empty string, not null.
        /// </summary>
        public static string GetDeviceId(this ManagementBaseObject targetInstance, ILogger logger)
            => targetInstance.GetStringPropertyValue("PNPDeviceID", logger).Trim();

        /// <summary>
        /// Only IDs that start with USB\VID_ are compared; null or any other input returns false.
        /// The match is a case-insensitive substring, so "USB\VID_1234&amp;PID_0001" matches a
        /// device ID that goes on with a serial suffix.
        /// </summary>
        public static bool HasUsbHardwareId(this ManagementBaseObject targetInstance, string? hardwareId, ILogger logger)
        {
            if (hardwareId is null || !hardwareId.StartsWith("USB\\VID_", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var deviceId = targetInstance.GetDeviceId(logger);
            return deviceId.Contains(hardwareId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Extracts the quoted DeviceID from the object reference held in Dependent and unescapes
        /// doubled backslashes. For example,
        /// ...Win32_PnPEntity.DeviceID="USB\\VID_1234&amp;PID_0001\\ABC" yields
        /// USB\VID_1234&amp;PID_0001\ABC. A missing prefix or closing quote returns an empty
        /// string.
        /// </summary>
        public static string GetDependentDeviceId(this ManagementBaseObject targetInstance, ILogger logger)
        {
            var dependent = targetInstance.GetStringPropertyValue("Dependent", logger);
            var prefixIdx = dependent.IndexOf("root\\cimv2:Win32_PnPEntity.DeviceID=\"", StringComparison.Ordinal);
            if (prefixIdx == -1)
            {
                return string.Empty;
            }
            var prefixLastIdx = prefixIdx + "root\\cimv2:Win32_PnPEntity.DeviceID=\"".Length;
            var postfixIdx = dependent.IndexOf("\"", prefixLastIdx, StringComparison.Ordinal);
            if (postfixIdx == -1)
            {
                return string.Empty;
            }
            return dependent[prefixLastIdx..postfixIdx].Replace("\\\\", "\\").Trim();
        }

        /// <summary>
        /// A null instance or a null value becomes an empty string. A ManagementException is logged
        /// as a warning and also becomes an empty string.
        /// </summary>
        public static string GetStringPropertyValue(this ManagementBaseObject targetInstance, string propertyName, ILogger logger)
        {
            if (targetInstance is null)
            {
                return string.Empty;
            }

            try
            {
                return (string)targetInstance.GetPropertyValue(propertyName) ?? string.Empty;
            }
            catch (ManagementException e)
            {
                logger.LogWarning(
                "{ErrorType} '{PropertyName}' property error: {ErrorMessage}",
                e.GetType().Name,
                propertyName,
                e.Message);

                return string.Empty;
            }
        }

        /// <summary>
        /// Colons are removed and letters uppercased before parsing, so "00:1a:2b:3c:4d:5e" becomes
        /// "001A2B3C4D5E". A blank value returns PhysicalAddress.None without logging. A parse
        /// failure is logged and also returns None.
        /// </summary>
        public static PhysicalAddress GetMacAddress(this ManagementBaseObject targetInstance, ILogger logger)
        {
            try
            {
                var mac = targetInstance.GetStringPropertyValue("MACAddress", logger);
                if (!string.IsNullOrWhiteSpace(mac))
                {
                    return PhysicalAddress.Parse(mac.Replace(":", "").ToUpperInvariant());
                }
            }
            catch (Exception e)
            {
                logger.LogWarning(
                    "{ErrorType}: {ErrorMessage}",
                    e.GetType().Name,
                    e.Message);
            }
            return PhysicalAddress.None;
        }

        /// <summary>
        /// A null instance gives Unknown. The stored status is returned only when a MAC address can
        /// also be read; otherwise the result is HardwareNotPresent, which IsHardwareConnected
        /// treats as absent.
        /// </summary>
        public static NetConnectionStatus GetNetConnectionStatus(this ManagementBaseObject targetInstance, ILogger logger)
        {
            if (targetInstance is null)
            {
                return NetConnectionStatus.Unknown;
            }
            var status = targetInstance["NetConnectionStatus"];
            return status != null && !targetInstance.GetMacAddress(logger).Equals(PhysicalAddress.None)
                ? (NetConnectionStatus)status
                : NetConnectionStatus.HardwareNotPresent;
        }

        /// <summary>
        /// Divides Speed by 1,000,000 and rounds, so 100,000,000 gives 100; Math.Round's default
        /// round-to-even turns 2,500,000 into 2. Values above 10^12 return 0, which keeps the
        /// result within int range. A null value, a null instance or a caught exception such as a
        /// failed cast also returns 0.
        /// </summary>
        public static int GetSpeedMbps(this ManagementBaseObject targetInstance, ILogger logger)
        {
            if (targetInstance is null)
                return 0;
            try
            {
                var speed = targetInstance["Speed"];

                return speed is not null && (ulong)speed <= 1_000_000_000_000
                    ? (int)(Math.Round((ulong)speed / 1000.0 / 1000.0))
                    : 0;
            }
            catch (Exception e)
            {
                logger.LogWarning(
                       "{ErrorType}: {ErrorMessage}",
                       e.GetType().Name,
                       e.Message);
            }
            return 0;
        }
    }
}
