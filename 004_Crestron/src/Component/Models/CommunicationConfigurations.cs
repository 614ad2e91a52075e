using Crestron.Utilities;
using Crestron.Utilities.Models.ObjectComponents.CommunicationConfigration;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all display device CommunicationConfigurations data.
    /// </summary>
    [DatabaseDocument]
    public class CommunicationConfigurations : DevicePropertyDocument
    {
        #region Readonly Properties

        /// <summary>
        /// Gets the ports available for communication to the device.
        /// </summary>
        public CommunicationConfigurationPorts Ports { get; set; }

        /// <summary>
        /// Gets a flag indicating whether SSH connection is enabled to the device.
        /// </summary>
        public bool? IsSshEnabled { get; set; }

        /// <summary>
        /// Gets a flag indicating whether web server is enabled.
        /// </summary>
        public bool? IsWebServerEnabled { get; set; }

        public string VCServerAddress { get; set; }

        /// <summary>
        /// Sanitize dependent JObject.
        /// </summary>
        /// <param name="originalObject">JObject to be sanitized.</param>
        /// 
        /// <returns>Sanitized JObject.</returns>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            var webServerEnabled = originalObject.SelectToken("IsWebServerEnabled");
            // The test compares text after ToLower, so both JSON false and the string "false"
            // count as disabled. Any other value keeps the ports.
            if (webServerEnabled == null || webServerEnabled.Type == JTokenType.Null || webServerEnabled.ToString().ToLower() == "false")
            {
                JToken ports = originalObject.SelectToken("Ports");
                if (ports != null && ports.Type != JTokenType.Null)
                {
                    // The keys are set to JSON null rather than removed, so they stay present in
                    // the stored document.
                    ports["WebPort"] = null;
                    ports["SecureWebPort"] = null;
                    originalObject["Ports"] = ports;
                }
            }
            var sshEnabled = originalObject.SelectToken("IsSshEnabled");
            if(sshEnabled == null || sshEnabled.Type == JTokenType.Null || sshEnabled.ToString().ToLower() == "false")
            {
                JToken ports = originalObject.SelectToken("Ports");
                if (ports != null && ports.Type != JTokenType.Null)
                {
                    ports["SshPort"] = null;
                    originalObject["Ports"] = ports;
                }
            }
            return originalObject;
        }
        #endregion Readonly Properties
    }
}
