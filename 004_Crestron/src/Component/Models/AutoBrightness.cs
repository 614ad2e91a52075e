using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the automatic brightness settings of a hard key backlight.
    /// </summary>
    public class AutoBrightness
    {
        /// <summary>
        /// Represents whether automatic brightness is enabled.
        /// </summary>
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Represents the threshold used by automatic brightness.
        /// </summary>
        public int? ThresholdValue { get; set; }

        /// <summary>
        /// Sanitize dependent JObject.
        /// </summary>
        /// <param name="originalObject">JObject to be sanitized.</param>
        /// 
        /// <returns>Sanitized JObject.</returns>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            // A threshold only matters while auto brightness is on. A missing, null or false
            // IsEnabled clears ThresholdValue, so {"IsEnabled":false,"ThresholdValue":40} is
            // stored with ThresholdValue null.
            JToken isEnabled = originalObject.SelectToken("IsEnabled");
            if (isEnabled == null || isEnabled.Type == JTokenType.Null || isEnabled.ToString().ToLower() == "false")
            {
                originalObject["ThresholdValue"] = null;
            }
            return originalObject;
        }
    }
}
