using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// AppSpace signage settings. Every value here except IsEnabled depends on IsEnabled.
    /// </summary>
    public class AppSpace
    {
        /// <summary>
        /// Determines if AppSpace is enabled
        /// </summary>
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// AppSpace account location
        /// This is the defining characteristic that differentiates between different account environments
        /// Valid values are: Production or Staging.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AccountLocation? AccountLocation { get; set; }

        /// <summary>
        /// Appspace server Url to be used based on the account location
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// The preference for Display Services to show Signage while the system is in standby.
        /// This configuration controls whether to use an AppSpace Thing in place of a Mirrior in a RB Standby
        /// Valid values are true or false
        /// </summary>
        public bool? IsSignageInStandbyEnabled { get; set; }

        /// <summary>
        /// The preference for Display Services to show Signage while the system is in in use.
        /// This configuration controls whether to use an AppSpace Thing hidden behind Mirrior while in use.
        /// Valid values are true or false
        /// </summary>
        public bool? IsSignageAsBackgroundEnabled { get; set; }

        /// <summary>
        /// A missing or null IsEnabled counts as off, and so does the text "false" in any letter
        /// case. When off, the account location, server URL and both signage switches become JSON
        /// null and their keys remain. The passed object is changed in place and also returned.
        /// </summary>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            var token = originalObject.SelectToken("IsEnabled");

            if (!(token != null && token.Type != JTokenType.Null)
                || token.ToString().ToLower() == "false")
            {
                originalObject["AccountLocation"] = null;
                originalObject["ServerUrl"] = null;
                originalObject["IsSignageInStandbyEnabled"] = null;
                originalObject["IsSignageAsBackgroundEnabled"] = null;
            }

            return originalObject;
        }
    }
}
