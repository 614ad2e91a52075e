using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the class used to encapsulate the room SIP information.
    /// </summary>
    public partial class FWSIP_2_1_3 : FWSIP_2_1_2
    {
        // Version 2.1.3 adds only the outbound proxy port.

        // OutBoundProxyPortPort
        public uint? OutBoundProxyPortPort { get; set; }
    }
}
