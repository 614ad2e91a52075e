using Crestron.Utilities;
using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Null means the setting was never reported, which stays distinct from false.
    /// </summary>
    [DatabaseDocument]
    public class ProximitySensor : DevicePropertyDocument
    {
        /// <summary>
        /// Indication if touch screen wake is enabled.
        /// </summary>
        public bool? IsWakeOnProximityEnabled { get; set; }
    }
}
