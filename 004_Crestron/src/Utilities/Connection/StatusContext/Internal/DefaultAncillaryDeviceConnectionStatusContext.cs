using Crestron.Device.Models;
using Hydrogen.Model;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Utilities.Connection.StatusContext.Internal
{
    /// <summary>
    /// Context for determining the status of an ancillary device who's gateway doesn't support CCD.
    /// Uses the BasicMonitoring.IsOnline value.
    /// </summary>
    internal class DefaultAncillaryDeviceConnectionStatusContext : IAncillaryDeviceConnectionStatusContext
    {
        /// <summary>
        /// The telemetry value at this path takes precedence over the device model's
        /// BasicMonitoring.IsOnline.
        /// </summary>
        private static readonly string DeviceTelemetryJPathIsOnline = "Device.BasicMonitoring.IsOnline";
        /// <summary>
        /// The presence of this container alone makes TestSupport succeed.
        /// </summary>
        private static readonly string DeviceTelemetryJPathBasicMonitoring = "Device.BasicMonitoring";

        private DeviceStatus _deviceStatus;
        private Device.Models.Device _device;
        private string _telemetryPayload;
        private ILog _logger;

        /// <summary>
        /// Gets the current connectionStatus for a device using either:
        /// A) the device.BasicMonitoring.IsOnline property (if there is telemetry).
        /// B) Or if there is no telemetry, the basic monitoring container.
        /// C) Or if there is no telemetry and no basic monitoring container, the default value for ConnectionStatus.Offline.
        /// </summary>
        /// <returns>The connection status of the device.</returns>
        public ConnectionStatus GetConnectionStatus()
        {
            // The device is set by Initialize. Without this check, an uninitialized context
            // would quietly report Offline.
            if (_device == null)
            {
                throw new InvalidOperationException("Initialize must be called before calling this method");
            }

            bool? isOnline = null;
            if (!string.IsNullOrEmpty(_telemetryPayload))
            {
                JObject jObject = JObject.Parse(_telemetryPayload);
                // A missing token falls through to the device model. A value Json.NET cannot
                // convert to bool throws.
                isOnline = jObject.SelectToken(DeviceTelemetryJPathIsOnline)?.ToObject<bool>();

                if (isOnline != null)
                    _logger?.Write($"Getting IsConnected from telemetry. Value: {isOnline}", "", "", "", _device.cid);
            }

            // This is reached when there is no payload, or the payload has no IsOnline.
            if (isOnline == null)
            {
                isOnline = _device?.BasicMonitoring?.IsOnline;
            }

            // An unknown value, from neither telemetry nor the model, is reported as Offline.
            return (isOnline.HasValue && isOnline.Value) ? ConnectionStatus.Online : ConnectionStatus.Offline;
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
            bool propertiesArePresent = false;

            if (!string.IsNullOrEmpty(telemetryPayload))
            {
                JObject jObject = JObject.Parse(telemetryPayload);
                // Only the container is checked. A payload with BasicMonitoring but no IsOnline
                // still counts as supported, and GetConnectionStatus then falls back to the model.
                propertiesArePresent = jObject.SelectToken(DeviceTelemetryJPathBasicMonitoring) != null;

                if (propertiesArePresent)
                    logger?.Write("Determined that context is supported from telemetry.", "", "", "", device.cid);
            }

            if (!propertiesArePresent)
            {
                // This context is last in the factory's list, so false here makes the factory use
                // the device status alone.
                propertiesArePresent = device.BasicMonitoring != null;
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
            _device = device;
            _deviceStatus = deviceStatus;
            _telemetryPayload = telemetryPayload;
            _logger = logger;
        }
    }
}
