/*
 * SIP model version 2.1.2 adds a case-sensitive DisplayExtension to FWSIP_2_0_0 and extends its
 * Downscale and SanitizeDependencies.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the class used to encapsulate the room SIP information.
    /// </summary>
    public class FWSIP_2_1_2 : FWSIP_2_0_0
    {
        private string CurrentVersion = "2.1.2";
        

        // DisplayExtension
        [CaseSensitive]
        public string DisplayExtension { get; set; }

        public override JObject Downscale(JObject originalObject)
        {
            var versionToken = (string)originalObject.SelectToken("Version");
            // This is an exact string match, unlike the >= comparison in FWSIP. Any Version other
            // than "2.1.2" goes to FWSIP_2_0_0.Downscale, which drops DisplayExtension from the
            // result.
            if (!string.IsNullOrEmpty(versionToken) && versionToken.Equals(CurrentVersion))
            {
                var result = JsonConvert.DeserializeObject<FWSIP_2_1_2>(originalObject.ToString());
                return JObject.FromObject(result);
            }
            else
                return base.Downscale(originalObject);
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            var token = originalObject.SelectToken("IsEnabled");            

            if (!(token != null && token.Type != JTokenType.Null)
                || token.ToString().ToLower() == "false")
            {
                // Uses the same disabled test as the base. The base repeats that test and clears
                // the 2.0.0 fields before DisplayExtension is nulled here.
                originalObject = base.SanitizeDependencies(originalObject);
                originalObject["DisplayExtension"] = null;
            }

            return originalObject;
        }
    }
}
