using Crestron.Device.Models;

namespace Crestron.Utilities.Connection.StatusContext.Internal
{
    internal interface IAncillaryDeviceConnectionStatusContext : IConnectionStatusContext
    {
        bool TestSupport(Crestron.Device.Models.Device device, string telemetryPayload, ILog logger);

        /// <summary>
        /// telemetryPayload and logger are optional, here and in TestSupport.
        /// </summary>
        void Initialize(Crestron.Device.Models.Device device, Hydrogen.Model.DeviceStatus deviceStatus, string telemetryPayload = null, ILog logger = null);
    }
}
