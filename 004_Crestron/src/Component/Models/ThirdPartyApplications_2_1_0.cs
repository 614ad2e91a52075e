using System;
using Crestron.Component.Models;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    ///     Room service applications.
    /// </summary>
    public class ThirdPartyApplications_2_1_0 : ThirdPartyApplications_2_0_0
    {
        private readonly string CurrentVersion = "2.1.0";

        public AppSpace AppSpace { get; set; }

        #region Methods

        /// <summary>
        /// AppSpace is kept only when Version is 2.1.0 or later. A missing or older Version drops
        /// down to the 2.0.0 shape.
        /// </summary>
        public override JObject Downscale(JObject originalObject)
        {
            var versionToken = (string) originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(versionToken) && versionToken.Compare(CurrentVersion) >= 0)
            {
                var result = JsonConvert.DeserializeObject<ThirdPartyApplications_2_1_0>(originalObject.ToString());
                return JObject.FromObject(result);
            }
            return base.Downscale(originalObject);
        }

        /// <summary>
        /// Only the AppSpace section is handled here, and a missing or null section is left as is.
        /// The deserialized instance is used only to call its SanitizeDependencies. The JSON that
        /// gets cleared is a separate copy parsed from the token, and it replaces the section.
        /// </summary>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            var token = originalObject.SelectToken("AppSpace");
            if (token != null && token.Type != JTokenType.Null)
            {
                var apsp = JsonConvert.DeserializeObject<AppSpace>(token.ToString());
                var sanitizedToken = apsp.SanitizeDependencies(JObject.Parse(token.ToString()));
                originalObject["AppSpace"] = sanitizedToken;
            }

            return originalObject;
        }

        #endregion
    }
}
