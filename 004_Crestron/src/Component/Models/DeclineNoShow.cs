using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Decline-for-no-show settings. Every other value depends on Enabled.
    /// </summary>
    public class DeclineNoShow
    {
        public bool? Enabled { get; set; }

        public int? MaxMeetingLengthMinutes { get; set; }

        public int? DeclineForNoShowMinutes { get; set; }

        public bool? DeclineForNoShowEnCheckAtExactMin { get; set; }

        /// <summary>
        /// This method sanitizes the dependencies of the DeclineNoShow object
        /// in JSON format installing null values for 
        /// 'Config.DeclineNoShow.x' dependencies according to the 'Enabled' value provided.
        /// False semantic case values for instance will poison its
        /// correlative properties with null values.
        /// </summary>
        /// <returns>
        /// Returns a fully sanitized JObject
        /// </returns>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            var enabled = originalObject.SelectToken("Enabled");
            // A missing, null or false Enabled counts as off. Json.NET writes a boolean false as
            // "False", so the value is lowered before comparing. Any other value, such as true,
            // keeps all three settings.
            if (enabled == null || enabled.Type == JTokenType.Null || enabled.ToString().ToLower() == "false")
            {
                originalObject["MaxMeetingLengthMinutes"] = null;
                originalObject["DeclineForNoShowMinutes"] = null;
                originalObject["DeclineForNoShowEnCheckAtExactMin"] = null;
            }

            return originalObject;
        }
    }
}
