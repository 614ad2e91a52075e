/*
 * LCD backlight settings at schema version 2.5.0, adding StandbyMode to Lcd_2_0_0. Downscale keeps
 * a document whose Version is at or above 2.5.0; any other document goes to Lcd_2_0_0, whose round
 * trip drops StandbyMode. SanitizeDependencies first applies the standby rule, then the base
 * AutoBrightness rules.
 */
using Crestron.Component.Models.Components.Display.Lcd.AutoBrightness;
using Crestron.Component.Models.Components.Display.Lcd.Presets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for LCD backlight settings data.
    /// </summary>
    public class Lcd : Lcd_2_0_0
    {        
        /// <summary>
        /// Private; the base class reads its own value.
        /// </summary>
        private string CurrentVersion = "2.5.0";
        
        /// <summary>
        /// Represents the mode that decides when Standby mode is entered.
        /// </summary>
        public string StandbyMode { get; set; }    
     
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                var LcdModel = JsonConvert.DeserializeObject<Lcd>(originalObject.ToString());
                // Only properties declared on Lcd and Lcd_2_0_0 are kept.
                return JObject.FromObject(LcdModel);
            }
            return base.Downscale(originalObject);
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            // A missing or null StandbyMode skips the rule, so the timeout is kept.
            JToken standbyMode = originalObject.SelectToken("StandbyMode");
            string OccupancyBased = "OccupancyBased";
            string WorkHoursBased = "WorkHoursBased";
            // The match ignores case, so "occupancybased" counts; any other mode, such as
            // "Manual", clears StandbyTimeoutMinutes.
            if (standbyMode != null && standbyMode.Type != JTokenType.Null && standbyMode.ToString().ToLower() != OccupancyBased.ToLower() && standbyMode.ToString().ToLower() != WorkHoursBased.ToLower())
            {
                originalObject["StandbyTimeoutMinutes"] = null;                
            }
            // The base then clears ThresholdValue when AutoBrightness.IsEnabled is false,
            // Brightness when it is true, and both when it is missing or null.
            return base.SanitizeDependencies(originalObject);
        }
    }    
}
