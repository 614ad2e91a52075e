using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Extend settings. Mode chooses which of the two thresholds is kept.
    /// </summary>
    public class Extend
    {
        public string Mode { get; set; }

        public int? IntoMeetingNeededMinutes { get; set; }

        public int? IntoMeetingNeededPercentage { get; set; }

        /// <summary>
        /// This method sanitizes the dependencies of the Extend object
        /// in JSON format installing null values for 
        /// 'Config.Reservation.Extend.x' dependencies according to the 'Mode' value provided.
        /// An 'off' mode value for instance will poison its
        /// correlative properties with null values.
        /// </summary>
        /// <returns>
        /// Returns a fully sanitized JObject
        /// </returns>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            var mode = originalObject.SelectToken("Mode");
            // A missing, null or "off" Mode, in any case, clears both thresholds.
            if (mode == null || mode.Type == JTokenType.Null || mode.ToString().ToLower() == "off")
            {
                originalObject["IntoMeetingNeededMinutes"] = null;
                originalObject["IntoMeetingNeededPercentage"] = null;
            }
            else if (!(mode == null || mode.Type == JTokenType.Null))
            {
                // Mode is non-null here. "Minutes" keeps only IntoMeetingNeededMinutes, and
                // "percentage" keeps only IntoMeetingNeededPercentage. Any other Mode keeps both.
                switch (mode.ToString().ToLower())
                {
                    case "minutes":
                        originalObject["IntoMeetingNeededPercentage"] = null;
                        break;
                    case "percentage":
                        originalObject["IntoMeetingNeededMinutes"] = null;
                        break;
                    default:
                        break;
                }
            }

            return originalObject;
        }
    }
}
