using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// End-early settings. Mode chooses which of the two thresholds is kept.
    /// </summary>
    public class EndEarly
    {
        public string Mode { get; set; }

        public int? BeforeAvailableMinutes { get; set; }

        public int? BeforeAvailablePercentage { get; set; }

        /// <summary>
        /// This method sanitizes the dependencies of the EndEarly object
        /// in JSON format installing null values for 
        /// 'Config.Reservation.EndEarly.x' dependencies according to the 'Mode' value provided.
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
                originalObject["BeforeAvailableMinutes"] = null;
                originalObject["BeforeAvailablePercentage"] = null;
            }
            else if (!(mode == null || mode.Type == JTokenType.Null))
            {
                // Mode is non-null here. "Minutes" keeps only BeforeAvailableMinutes, and
                // "percentage" keeps only BeforeAvailablePercentage. Any other Mode keeps both.
                switch (mode.ToString().ToLower())
                {
                    case "minutes":
                        originalObject["BeforeAvailablePercentage"] = null;
                        break;
                    case "percentage":
                        originalObject["BeforeAvailableMinutes"] = null;
                        break;
                    default:
                        break;
                }
            }

            return originalObject;
        }
    }
}
