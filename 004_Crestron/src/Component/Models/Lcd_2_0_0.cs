using Crestron.Component.Models.Components.Display.Lcd.AutoBrightness;
using Crestron.Component.Models.Components.Display.Lcd.Presets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for LCD backlight settings data.
    /// </summary>
    public class Lcd_2_0_0
    {        
        private string CurrentVersion = "2.0.0";
        /// <summary>
        /// Represents the LCD backlight brightness level.
        /// </summary>
        public int? Brightness { get; set; }

        /// <summary>
        /// Represents the time interval until Standby mode is entered.
        /// </summary>
        public int? StandbyTimeoutMinutes { get; set; }    

        /// <summary>
        /// ON/OFF level used to control the function path to use.(control vs feedback) 
        /// </summary>
        public Components.Display.Lcd.Presets.Presets Presets { get; set; }

        /// <summary>
        /// Represents the Dynamic Backlight level.
        /// </summary>
        public Components.Display.Lcd.AutoBrightness.AutoBrightness AutoBrightness { get; set; }

        /// <summary>
        /// There is no version check here. The round trip keeps only the Lcd_2_0_0 properties, so
        /// StandbyMode from Lcd is dropped.
        /// </summary>
        public virtual JObject Downscale(JObject originalObject)
        {
            var display = JsonConvert.DeserializeObject<Lcd_2_0_0>(originalObject.ToString());
            return JObject.FromObject(display);
        }

        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            JToken autoBrightness = originalObject.SelectToken("AutoBrightness");
            if (autoBrightness != null  && autoBrightness.Type != JTokenType.Null)
            {
                JToken isEnabled = autoBrightness.SelectToken("IsEnabled");
                // A missing or null IsEnabled clears both ThresholdValue and Brightness. False
                // clears only ThresholdValue, true clears only Brightness, and any other text
                // changes nothing.
                if (isEnabled == null || isEnabled.Type == JTokenType.Null)
                {
                    originalObject.SelectToken("AutoBrightness")["ThresholdValue"] = null;
                    originalObject["Brightness"] = null;
                }
                else
                {
                    switch (isEnabled.ToString().ToLower())
                    {
                        case "false": originalObject.SelectToken("AutoBrightness")["ThresholdValue"] = null;
                            break;
                        case "true": originalObject["Brightness"] = null;
                            break;
                    }
                }
            }
            return originalObject;
        }
    }    
}
