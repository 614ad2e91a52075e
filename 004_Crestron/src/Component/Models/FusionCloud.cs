/*
 * Document with an enable flag and a Url; SanitizeDependencies works on raw JSON and blanks Url
 * whenever IsEnabled is missing, null or false.
 */
using Crestron.Utilities;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class FusionCloud : DevicePropertyDocument
    {
        public bool? IsEnabled { get; set; }

        public string Url { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken token = originalObject.SelectToken("IsEnabled");

            // A JSON false gives "False" from ToString, hence the lower-casing; the object is
            // edited in place and the same instance is returned.
            if (token == null || token.Type == JTokenType.Null || token.ToString().ToLower() == "false")
            {
                originalObject["Url"] = null;
            }

            return originalObject;
        }
    }
}
