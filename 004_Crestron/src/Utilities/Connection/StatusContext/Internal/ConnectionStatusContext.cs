using Crestron.Utilities.Connection.ExtensionMethods;
using Hydrogen.Model;
using System;

namespace Crestron.Utilities.Connection.StatusContext.Internal
{
    /// <summary>
    /// Houses state information about a device and being able to return that device's latest status.
    /// </summary>
    internal class ConnectionStatusContext : IConnectionStatusContext
    {
        /// <summary>
        /// This stays null until Initialize runs, which is how GetConnectionStatus detects an
        /// uninitialized context.
        /// </summary>
        private DeviceStatus _deviceStatus;

        /// <summary>
        /// Initializes the class to provide the current device status.
        /// </summary>
        /// <param name="deviceStatus">The device's current status, as obtained from the device management service via the device management endpoint.</param>
        internal void Initialize(DeviceStatus deviceStatus)
        {
            _deviceStatus = deviceStatus;
        }

        /// <summary>
        /// Gets the current connection status for the MpaasDevice this context wraps.
        /// </summary>
        public ConnectionStatus GetConnectionStatus()
        {
            if (_deviceStatus == null)
            {
                throw new InvalidOperationException("Initialize must be called before calling this method");
            }

            // The user-facing status string is matched first, with the send/receive flags as a
            // fallback.
            return _deviceStatus.ToConnectionStatus();
        }
    }
}
