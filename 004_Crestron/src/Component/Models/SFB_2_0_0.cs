using System.Collections.Generic;
using Newtonsoft.Json;
using Crestron.Utilities;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Calling account settings. Credentials, server names and presets depend on Enable, while the
    /// proxy settings are never cleared by it.
    /// </summary>
    public class SFB_2_0_0 : DevicePropertyDocument
    {
        private string CurrentVersion = "2.0.0";
        public bool? Enable { get; set; }

        /// <summary>
        /// External communications server name.
        /// </summary>
        public string ExternalServerName { get; set; }

        /// <summary>
        /// Internal communications server name.
        /// </summary>
        public string InternalServerName { get; set; }

        /// <summary>
        /// Password of the device login
        /// </summary>
        [Encrypt]
        [Password]
        public string Password { get; set; }

        /// <summary>
        /// Pre-configured speed dials
        /// </summary>
        public List<Preset> Presets { get; set; }

        /// <summary>
        /// Password of the proxy login credentials
        /// </summary>
        [Encrypt]
        [Password]
        public string ProxyPassword { get; set; }

        /// <summary>
        /// Proxy type
        /// Valid values - Auto, Manual
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ProxyType? ProxyType { get; set; }

        /// <summary>
        /// Username of the proxy login credentials
        /// </summary>
        [CaseSensitive]
        public string ProxyUsername { get; set; }

        /// <summary>
        /// SIP Address of the device login
        /// </summary>
        public string SipAddress { get; set; }

        /// <summary>
        /// Username of the device login
        /// </summary>
        [CaseSensitive]
        public string Username { get; set; }

        /// <summary>
        /// Sanitization of fields depending on other fields values
        /// </summary>
        public virtual void SanitizeDependencies()
        {
            // A null Enable counts as off. ProxyType, ProxyUsername and ProxyPassword are kept
            // either way.
            if(Enable == null || !Enable.Value)
            {
                Username = null;
                Password = null;
                SipAddress = null;
                InternalServerName = null;
                ExternalServerName = null;                
                Presets = null;
            }

            // This runs after the block above. When the account is off, Presets is already null
            // and the loop is skipped, and an empty list is skipped too.
            if(Presets != null && Presets.Count > 0)
            {
                foreach(var preset in Presets)
                {
                    // A preset without Enable set counts as disabled. It stays in the list, with
                    // every field except Enable cleared.
                    if(preset.Enable == null || !preset.Enable.Value)
                    {
                        preset.Name = null;
                        preset.Number = null;
                        preset.Type = null;
                    }
                }
            }
        }
    }
}
