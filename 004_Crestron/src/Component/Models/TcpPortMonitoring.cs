/*
 * Holds one nullable port number for TCP port monitoring.
 */
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class TcpPortMonitoring : DevicePropertyDocument
    {
        public int? Port { get; set; }
    }
}
