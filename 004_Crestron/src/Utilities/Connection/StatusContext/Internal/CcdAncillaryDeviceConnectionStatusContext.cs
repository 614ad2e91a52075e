using Crestron.Device.Models;
using Hydrogen.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.Connection.StatusContext.Internal
{
    /// <summary>
    /// Context for determining the status of an ancillary device who's gateway supports CCD.
    /// Uses the device.Communication.IsConnected value.
    /// </summary>
    internal class CcdAncillaryDeviceConnectionStatusContext : IAncillaryDeviceConnectionStatusContext
    {
        /// <summary>
        /// The telemetry value at this path takes precedence over the device model's
        /// Communication.IsConnected.
        /// </summary>
        private static readonly string DeviceTelemetryJPathIsConnected = "Device.Communication.IsConnected";
        private static readonly string DeviceTelemetryJPathCommunication = "Device.Communication";

        /// <summary>
        /// For TestSupport, the presence of either path in the telemetry is enough. The values
        /// under them are not inspected.
        /// </summary>
        private static readonly List<string> DeviceTelemetrySupportCheckJPaths = new List<string>()
        {
            "Device.CcdConfig",
            "Device.Communication"
        };

        private DeviceStatus _deviceStatus;
        private Device.Models.Device _device;
        private string _telemetryPayload;
        private ILog _logger;

        /// <summary>
        /// Gets the current connectionStatus for a device using either:
        /// A) the device.Communication.IsConnected property (if there is telemetry).
        /// B) Or if there is no telemetry, the CCD Management container.
        /// </summary>
        /// <returns>The connection status of the device.</returns>
        public ConnectionStatus GetConnectionStatus()
        {
            // The device is set by Initialize. Without this check, a context that was never
            // initialized would quietly report Offline.
            if (_device == null)
            {
                throw new InvalidOperationException("Initialize must be called before calling this method");
            }

            bool? communicationIsConnected = null;
            if (!string.IsNullOrEmpty(_telemetryPayload))
            {
                JObject jObject = JObject.Parse(_telemetryPayload);
                // A missing token leaves the value null, so the device model is consulted next. A
                // token that Json.NET cannot convert to bool throws.
                communicationIsConnected = jObject.SelectToken(DeviceTelemetryJPathIsConnected)?.ToObject<bool>();

                if (communicationIsConnected != null)
                    _logger?.Write($"Getting IsConnected from telemetry. Value: {communicationIsConnected}", "", "", "", _device.cid);
            }

            // The device model is used when there is no payload or the payload lacks the path.
            if (communicationIsConnected == null)
            {
                communicationIsConnected = _device?.Communication?.IsConnected;
            }

            // An unknown (null) value is treated as offline.
            return (communicationIsConnected.HasValue && communicationIsConnected.Value) ? ConnectionStatus.Online : ConnectionStatus.Offline;
        }

        /// <summary>
        /// Tests if this context is supported for the specified device and telemetry payload.
        /// </summary>
        /// <param name="device">The device for which to get the current connection status.</param>
        /// <param name="telemetryPayload">For ancillary devices only, the device's associated telemetry.</param>
        /// <param name="logger">The logger for the context to use.</param>
        /// <returns>True if this connectionStatusContext can initialize to provide the current connection, false otherwise.</returns>
        public bool TestSupport(Device.Models.Device device, string telemetryPayload, ILog logger)
        {
            // This ends true if any listed path is found, and the loop stops at the first hit.
            bool propertiesArePresent = false;

            if (!string.IsNullOrEmpty(telemetryPayload))
            {
                JObject jObject = JObject.Parse(telemetryPayload);
                foreach (string jPath in DeviceTelemetrySupportCheckJPaths)
                {
                    propertiesArePresent = jObject.SelectToken(jPath) != null;
                    if (propertiesArePresent)
                    {
                        logger?.Write("Determined that context is supported from telemetry.", "", "", "", device.cid);
                        break;
                    }
                }
            }

            if (!propertiesArePresent)
            {
                // Without evidence from telemetry, the device model decides, and either container
                // being non-null is enough.
                propertiesArePresent = device.CcdConfig != null || device.Communication != null;
            }

            return propertiesArePresent;
        }

        /// <summary>
        /// Initializes the class to provide the current device status.
        /// </summary>
        /// <param name="device">The device to get a status for</param>
        /// <param name="deviceStatus">The device's current status, as obtained from the device management service via the device management endpoint.</param>
        /// <param name="telemetryPayload">For ancillary devices only, the device's associated telemetry.  For non-ancillary devices, this parameter is ignored.</param>
        /// <param name="logger">For ancillary devices only, the logger to log with.  In all other cases, this parameter is ignored.</param>
        public void Initialize(Device.Models.Device device, DeviceStatus deviceStatus, string telemetryPayload = null, ILog logger = null)
        {
            // This only stores references. Nothing is checked until GetConnectionStatus runs.
            _device = device;
            _deviceStatus = deviceStatus;
            _telemetryPayload = telemetryPayload;
            _logger = logger;
        }
    }
}
