using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using Crestron.Utilities;

namespace Crestron.Component.Models.Components
{
    /// <summary>
    /// Represents settings for fusion cloud connectivity 
    /// </summary>
    public class FusionCloud
    {
        /// <summary>
        /// Gets or sets the option to enable or disable the IsEnabled.
        /// </summary>
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the value that specifies the fully qualified domain name of Fusion Cloud account
        /// </summary>

        public string Url { get; set; }

        /// <summary>
        /// Sanitizes dependant properties for the originatl object.
        /// </summary>
        ///  <param name="originalObject">originalObject representing the FusionCloud-OptionalAppSettings settings.</param>
        /// <returns>The sanitized JSON object with the original settings and any default values assigned</returns>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            // Looked up by literal name, so renaming the property would make this lookup miss.
            JToken isEnabledToken = originalObject.SelectToken("IsEnabled");

            // Url is cleared when IsEnabled is missing, null or false, compared as lower-case
            // text. Any other value keeps it, including a string "true".
            if (isEnabledToken == null || isEnabledToken.Type == JTokenType.Null || isEnabledToken.ToString().ToLower() == false.ToString().ToLower())
                originalObject["Url"] = null;

            // The same instance is changed in place and returned.
            return originalObject;
        }
    }
}
