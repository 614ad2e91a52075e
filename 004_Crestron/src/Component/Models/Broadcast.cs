using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Broadcast settings. TimeoutMinutes only has meaning while Enabled is true.
    /// </summary>
    public class Broadcast
    {        
        /// <summary>
        /// Gets or sets the Enabled.
        /// </summary>
        public bool? Enabled { get; set; }

        /// <summary>
        /// Gets or sets the TimeoutMinutes.
        /// </summary>
        public int? TimeoutMinutes { get; set; }

        /// <summary>
        /// This method sanitizes the dependencies of the Broadcast object in JSON format
        /// installing null values for 'Config.Broadcast.x' dependencies
        /// according to the 'Enabled' value provided. False semantic boolean values 
        /// for instance will poison its correlative dependencies with null values.
        /// </summary>
        /// <returns>
        /// Returns a fully sanitized JObject
        /// </returns>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            var enabled = originalObject.SelectToken("Enabled");
            // A missing, null or false Enabled clears TimeoutMinutes. Any other value keeps it.
            if (enabled == null || enabled.Type == JTokenType.Null || enabled.ToString().ToLower() == "false")
            {
                originalObject["TimeoutMinutes"] = null;
            }

            return originalObject;
        }
    }
}
