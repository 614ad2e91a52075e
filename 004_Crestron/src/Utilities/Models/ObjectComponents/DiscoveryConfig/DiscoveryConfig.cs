/*
 * Discovery configuration document holding credentials, agent and discoverer toggles, a clear-all
 * flag, a simulated device count and a Ttl, with every value type nullable so unset fields stay
 * null.
 */
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.DiscoveryConfig
{
   public class DiscoveryConfig:DevicePropertyDocument
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public bool? DiscoveryAgent { get; set; }

        public bool? EnableDiscoverer { get; set; }

        public bool? ClearAll { get; set; }

        public int? NumberOfSimulatedDevices { get; set; }

        public int? Ttl { get; set; }
        
    }
}
