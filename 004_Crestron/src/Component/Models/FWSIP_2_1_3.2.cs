using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the class used to encapsulate the room SIP information.
    /// </summary>
    [DatabaseDocument()]
    public class FWSIP_2_1_3 : FWSIP_2_1_2
    {
        /// <summary>
        /// Version 2.1.3 adds only the outbound proxy port. Downscale and SanitizeDependencies are
        /// inherited unchanged from 2.1.2.
        /// </summary>
        private string CurrentVersion = "2.1.3";


        // OutBoundProxyPortPort
        public uint? OutBoundProxyPortPort { get; set; }
    }
}
