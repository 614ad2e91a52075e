using Newtonsoft.Json;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// DmPowerSelect is kept as a raw string. It expects DMHIGH or DMNONE but does not validate
    /// them.
    /// </summary>
    public class AvioV2InputPortPower
    {
        /// <summary>
        /// A sub object that is used to describe the type of StaticPower or None for DM ports to indicate whether or not
        /// it is capable of providing DM-HDMI or DTP (100W) power for DmPowerImpact for each DM port installed.
        /// This is released as read only, but will eventually be read write.
        /// Values:
        /// DMHIGH = 100W at 24 VDC
        /// DMNONE = Not capable of providing power
        /// Mode : Read/Discovered Only 
        /// </summary>
        public string DmPowerSelect { get; set; }
    }
}
