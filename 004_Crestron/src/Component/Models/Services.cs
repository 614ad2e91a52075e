/*
 * Device services document whose one section configures the flash policy: on/off and secure flags,
 * a domain string and a list of integer ports.
 */
using System.Collections.Generic;
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class Services : DevicePropertyDocument
    {
        public FlashPolicyConfiguration FlashPolicyConfiguration { get; set; }
    }

    public class FlashPolicyConfiguration
    {
        public bool? IsEnabled { get; set; }

        public bool? IsSecureEnabled { get; set; }

        public string Domain { get; set; }

        public List<int> Ports { get; set; }
    }
}
