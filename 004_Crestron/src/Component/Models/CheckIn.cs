namespace Crestron.Component.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;

    /// <summary>
    /// Defines the <see cref="CheckIn" />.
    /// </summary>
    public class CheckIn
    {
        /// <summary>
        /// Gets or sets the Enabled.
        /// </summary>
        public bool? Enabled { get; set; }

        /// <summary>
        /// Gets or sets the AfterMeetingStartMinutes.
        /// </summary>
        public int? AfterMeetingStartMinutes { get; set; }

        /// <summary>
        /// Gets or sets the BeforeMeetingStartMinutes.
        /// </summary>
        public int? BeforeMeetingStartMinutes { get; set; }

        /// <summary>
        /// Gets or sets the RequireNamedCheckin.
        /// </summary>
        public bool? RequireNamedCheckin { get; set; }

        /// <summary>
        /// This method sanitizes the dependencies of the CheckIn JSON object
        /// installing null values for 'Config.CheckIn.x' dependencies
        /// according to the 'Enabled' value provided. False semantic boolean values 
        /// for instance will poison its correlative dependencies with null values.
        /// </summary>
        /// <returns>
        /// returns a fully sanitized JObject
        /// </returns>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            // Check-in timing and naming all depend on Enabled.
            var enabled = originalObject.SelectToken("Enabled");
            // A missing, null or false Enabled clears all three settings, compared
            // case-insensitively. Any other value, including a string such as "yes", keeps them.
            if (enabled == null || enabled.Type == JTokenType.Null || enabled.ToString().ToLower() == "false")
            {
                originalObject["AfterMeetingStartMinutes"] = null;
                originalObject["BeforeMeetingStartMinutes"] = null;
                originalObject["RequireNamedCheckin"] = null;
            }

            return originalObject;
        }
    }
}
