/*
 * Holds LED settings: an enable flag, a flag that allows custom colors, and red, green and blue
 * brightness levels for five room states. SanitizeDependencies prunes the JSON form of these
 * settings in two dependent stages. It changes the JObject in place and returns the same instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    public class LedControl
    {
        public bool? IsEnabled { get; set; }

        public bool? IsColorConfigurable { get; set; }

        public int? AvailableRedBrightness { get; set; }

        public int? AvailableGreenBrightness { get; set; }

        public int? AvailableBlueBrightness { get; set; }

        public int? ReservedRedBrightness { get; set; }

        public int? ReservedGreenBrightness { get; set; }

        public int? ReservedBlueBrightness { get; set; }

        public int? AvailableOccupiedRedBrightness { get; set; }

        public int? AvailableOccupiedGreenBrightness { get; set; }

        public int? AvailableOccupiedBlueBrightness { get; set; }

        public int? CheckedInRedBrightness { get; set; }

        public int? CheckedInGreenBrightness { get; set; }

        public int? CheckedInBlueBrightness { get; set; }

        public int? MaintenanceRedBrightness { get; set; }

        public int? MaintenanceGreenBrightness { get; set; }

        public int? MaintenanceBlueBrightness { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            var isEnabled = originalObject.SelectToken("IsEnabled");
            // A missing, null or false IsEnabled clears IsColorConfigurable. The test compares
            // lowercased text, so a JSON string "False" also counts as off.
            if (isEnabled == null || isEnabled.Type == JTokenType.Null || isEnabled.ToString().ToLower() == "false")
            {
                originalObject["IsColorConfigurable"] = null;
            }

            // The token is read again after the first stage on purpose. Disabling the LEDs has
            // just nulled IsColorConfigurable, so this check also passes and all fifteen
            // brightness values are cleared. Example: {IsEnabled:false, IsColorConfigurable:true,
            // AvailableRedBrightness:80} ends with both IsColorConfigurable and
            // AvailableRedBrightness null.
            var isColorConfigurable = originalObject.SelectToken("IsColorConfigurable");
            if (isColorConfigurable == null || isColorConfigurable.Type == JTokenType.Null || isColorConfigurable.ToString().ToLower() == "false")
            {
                // Each field is set to a JSON null, not removed, so the key stays present in the
                // returned object.
                originalObject["AvailableRedBrightness"] = null;
                originalObject["AvailableGreenBrightness"] = null;
                originalObject["AvailableBlueBrightness"] = null;
                originalObject["ReservedRedBrightness"] = null;
                originalObject["ReservedGreenBrightness"] = null;
                originalObject["ReservedBlueBrightness"] = null;
                originalObject["AvailableOccupiedRedBrightness"] = null;
                originalObject["AvailableOccupiedGreenBrightness"] = null;
                originalObject["AvailableOccupiedBlueBrightness"] = null;
                originalObject["CheckedInRedBrightness"] = null;
                originalObject["CheckedInGreenBrightness"] = null;
                originalObject["CheckedInBlueBrightness"] = null;
                originalObject["MaintenanceRedBrightness"] = null;
                originalObject["MaintenanceGreenBrightness"] = null;
                originalObject["MaintenanceBlueBrightness"] = null;
            }

            return originalObject;
        }
    }
}
