/*
 * Wraps one TelemetryDevice as the payload of a device message.
 */
using Crestron.CynolorMessage;

namespace Net.IOTHUB.Hydrogen.Devices
{
    public class DeviceMessage
    {
        public TelemetryDevice TelemetryPayLoad
        {
            get;
            set;
        }
    }
}
