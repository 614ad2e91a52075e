using System.Collections.Generic;

using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Oldest connected-device config. Upscale stops here and Downscale ends here.
    /// </summary>
    [DatabaseDocument]
    public class CcdConfig_2_1_2 : DevicePropertyDocument
    {
        private string CurrentVersion = "2.1.2";

        /// <summary>
        /// A public field rather than a property. Newtonsoft still serializes it by default.
        /// </summary>
        public Dictionary<string, CcdConfigUserAttributeObject> UserAttributes;
        public bool? IsEnabled { get; set; }

        public string DriverId { get; set; }

        public string DriverVersion { get; set; }

        public string DriverDownloadPath { get; set; }

        public string DriverType { get; set; }

        public string LocalDriverLocation { get; set; }

        public int? Channel { get; set; }

        public CcdConfigIpConfigObject IpConfig { get; set; }

        public CcdConfigSerialConfigObject SerialConfig { get; set; }

        public CcdConfigJoinMappingObject JoinMapping { get; set; }

        /// <summary>
        /// Another implementation which will supercede this.
        /// </summary>
        public string PortPath { get; set; }

        public string InterfaceType { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Kept as a plain string in this model. The Encrypt and Password attributes are what mark
        /// it.
        /// </summary>
        [Encrypt]
        [Password]
        public string Password { get; set; }

        public string StatusInfo { get; set; }

        public int? StatusId { get; set; }


        /// <summary>
        /// Upscale the object to the current version
        /// While Upscale, new version attributes should add to the object
        /// </summary>
        /// <param name="originalObject"></param>
        public virtual JObject Upscale(JObject originalObject)
        {
            // Nothing older exists to upgrade from, so the same instance is returned.
            return originalObject;
        }

        /// <summary>
        /// Downscale the object to the current version
        /// While downscale, previous version attributes should add to the object
        /// </summary>
        /// <param name="originalObject"></param>
        public virtual JObject Downscale(JObject originalObject)
        {
            // No version check. Any document is read as the 2.1.2 shape and serialized again.
            CcdConfig_2_1_2 obj = JsonConvert.DeserializeObject<CcdConfig_2_1_2>(originalObject.ToString());

            return JObject.Parse(JsonConvert.SerializeObject(obj));
        }
    }
}
