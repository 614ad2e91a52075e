/*
 * Carries only a device id for a ping.
 */
using Crestron.CynolorMessage;

namespace Net.IOTHUB.Hydrogen.Devices
{
    public class PingMessage
    {
        public string DeviceId { get; set; }
    }
}
