/*
 * Holds a proxy's HTTP address, port and credentials, and clears those values from their JSON form
 * when IsEnabled is off.
 */
using Crestron.Utilities;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class HttpSettings
    {
        public bool? IsEnabled { get; set; }
        public string Address { get; set; }
        public int? Port { get; set; }
        public string Username { get; set; }

        [Encrypt]
        [Password]
        public string Password { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken isEnabled = originalObject.SelectToken("IsEnabled");

            // Off means IsEnabled is missing, JSON null, or prints as "false" in any case; e.g.
            // {"IsEnabled":false,"Port":8080} ends with Port, Address, Username and Password all
            // set to JSON null.
            if (isEnabled == null || isEnabled.Type == JTokenType.Null || isEnabled.ToString().ToLower() == "false")
            {
                originalObject["Address"] = null;
                originalObject["Port"] = null;
                originalObject["Username"] = null;
                originalObject["Password"] = null;
            }
            return originalObject;
        }
    }
}
