using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the Backlight of a Hard Key operation check. 
    /// </summary>
    public class HardKeyBacklight
    {
        /// <summary>
        /// Represents the Hard Key Backlight State ON or OFF
        /// </summary>        
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Represents the Hardkey brightness.
        /// </summary>
        public int? Brightness { get; set; }

        /// <summary>
        /// ON/OFF level used to control the function path to use.(control vs feedback) 
        /// </summary>
        public Presets Presets { get; set; }

        /// <summary>
        /// Cleared completely by SanitizeDependencies whenever the backlight itself is not enabled.
        /// </summary>
        public AutoBrightness AutoBrightness { get; set; }

        /// <summary>
        /// Sanitize dependent JObject.
        /// </summary>
        /// <param name="originalObject">JObject to be sanitized.</param>
        /// 
        /// <returns>Sanitized JObject.</returns>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            // This check runs first. When the backlight is off, AutoBrightness is already null, so
            // the block below is skipped and Brightness stays null.
            JToken OriginalIsEnabled = originalObject.SelectToken("IsEnabled");
            if (OriginalIsEnabled == null || OriginalIsEnabled.Type == JTokenType.Null || OriginalIsEnabled.ToString().ToLower() == "false")
            {
                originalObject["Brightness"] = null;
                originalObject["AutoBrightness"] = null;
            }
            JToken autoBrightness = originalObject.SelectToken("AutoBrightness");
            if (autoBrightness != null && autoBrightness.Type != JTokenType.Null)
            {
                JToken isEnabled = autoBrightness.SelectToken("IsEnabled");
                // Manual Brightness and auto brightness exclude each other. Only a true IsEnabled,
                // either boolean or the string "true", clears Brightness.
                if (isEnabled != null && isEnabled.Type != JTokenType.Null && isEnabled.ToString().ToLower() == "true")
                {
                    originalObject["Brightness"] = null;
                }
                // The nested rule then clears ThresholdValue when auto brightness is not on. For
                // example,
                // {"IsEnabled":true,"Brightness":50,"AutoBrightness":{"IsEnabled":true,"ThresholdValue":40}}
                // ends with Brightness null and ThresholdValue 40.
                AutoBrightness autoBrightnessJsonObject = JsonConvert.DeserializeObject<AutoBrightness>(autoBrightness.ToString());
                JObject sanitizeAutoBrightness = autoBrightnessJsonObject.SanitizeDependencies(JObject.FromObject(autoBrightness));
                originalObject["AutoBrightness"] = sanitizeAutoBrightness;
            }
            return originalObject;
        }
    }

    /// <summary>
    /// Represents the Presets in HardKeyBacklight. 
    /// </summary>
    public class Presets
    {
        /// <summary>
        /// Represents the high backlight level of a hard key.
        /// </summary>        
        public int? HighLevel { get; set; }

        /// <summary>
        /// Represents the medium backlight level of a hard key.
        /// </summary>
        public int? MediumLevel { get; set; }

        /// <summary>
        /// Represents the low backlight level of a hard key.
        /// </summary>
        public int? LowLevel { get; set; }
    }
}
