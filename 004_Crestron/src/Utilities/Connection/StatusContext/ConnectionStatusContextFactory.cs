using Crestron.Device.Models;
using Crestron.Utilities.Connection.ExtensionMethods;
using Crestron.Utilities.Connection.StatusContext.Internal;
using System.Linq;
using Hydrogen.Model;
using AncillaryDeviceConnectionStatusContext = Crestron.Utilities.Connection.StatusContext.Internal.IAncillaryDeviceConnectionStatusContext;

namespace Crestron.Utilities.Connection.StatusContext
{
    /// <summary>
    /// This class contains a method to create connection status contexts.
    /// </summary>
    public class ConnectionStatusContextFactory
    {
        // Order matters!
        private static readonly AncillaryDeviceConnectionStatusContext[] AncillaryDeviceContexts = new AncillaryDeviceConnectionStatusContext[]
        {
            new CcdAncillaryDeviceConnectionStatusContext(),
            new DefaultAncillaryDeviceConnectionStatusContext()
        };

        /// <summary>
        /// A single shared instance serves every non-ancillary call. Get(DeviceStatus)
        /// re-initializes it each time, so it always reflects the status passed in most recently.
        /// </summary>
        private static readonly ConnectionStatusContext DefaultDeviceConnectionContext = new ConnectionStatusContext();

        /// <summary>
        /// This context holds no state, so one instance can be returned for every unclaimed device.
        /// </summary>
        private static readonly IConnectionStatusContext OfflineConnectionStatusContext = new OfflineConnectionStatusContext();
        private static readonly IConnectionStatusContext CloudConnectorOfflineStatusContext = new CloudConnectorOfflineConnectionStatusContext();

        /// <summary>
        /// Get the appropriate IConnectionStatusContext for a given device.
        /// </summary>
        /// <param name="device">The device for which to get the current connection status.</param>
        /// <param name="deviceStatus">The device's status as returned by the deviceManagement service in the deviceStatus endpoint.</param>
        /// <param name="cacheService">The cacheService used to get the parent (if necessary).</param>
        /// <param name="telemetryPayload">For ancillary devices only, the device's associated telemetry.</param>
        /// <param name="logger">The logger for the context to use.</param>
        /// <returns>An IConnection status context initialized to determine the current status of the device</returns>
        public static IConnectionStatusContext Get(Device.Models.Device device, DeviceStatus deviceStatus, ICacheService cacheService, string telemetryPayload = null, ILog logger = null)
        {
            // An unclaimed device is reported offline before its status, gateway or telemetry is
            // looked at.
            if (!device.IsClaimed())
                return OfflineConnectionStatusContext;

            if (device.IsAncillaryDevice())
            {
                // The gateway is checked before any ancillary context. If the parent's cached
                // status converts to anything but Online, the cloud-connector offline context is
                // returned, whatever the device's own telemetry says.
                bool isParentGatewayOnline = device.IsParentGatewayOnline(cacheService);
                logger?.Write($"Parent gateway {(isParentGatewayOnline ? "Online" : "Offline")} for {device.cid}", "", "", "", device.cid);

                if (!isParentGatewayOnline)
                {
                    return CloudConnectorOfflineStatusContext;
                }

                // The first match wins, so the CCD context is tried before the default one. A
                // payload carrying both Communication and BasicMonitoring is therefore read
                // through Communication. A payload that is not valid JSON makes JObject.Parse
                // throw here.
                var context = AncillaryDeviceContexts.FirstOrDefault(c => c.TestSupport(device, telemetryPayload, logger));
                if (context == null)
                {
                    logger?.Write($"Warning - no matching IAncillaryDeviceConnectionStatusContext found for device: {device.cid}. Getting deviceConnectionStatusContext solely based on deviceStatus", "", "", "", device.cid);
                    return Get(deviceStatus);
                }

                // The matched context is a static shared instance, and Initialize overwrites
                // whatever the previous device left in it.
                context.Initialize(device, deviceStatus, telemetryPayload, logger);
                return context;
            }
            else
            {
                return Get(deviceStatus);
            }
        }

        /// <summary>
        /// Get the appropriate IConnectionStatusContext for a given device.
        /// </summary>
        /// <param name="deviceStatus">The device's status as returned by the deviceManagement service in the deviceStatus endpoint.</param>
        /// <returns>A statically cached, dynamically updated IConnectionStatusContext for normal devices.</returns>
        public static IConnectionStatusContext Get(DeviceStatus deviceStatus)
        {
            // A missing status means offline, so Initialize never receives null.
            if (deviceStatus == null)
                return OfflineConnectionStatusContext;

            DefaultDeviceConnectionContext.Initialize(deviceStatus);
            return DefaultDeviceConnectionContext;
        }


    }
}
