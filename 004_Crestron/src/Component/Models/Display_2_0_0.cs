using Crestron.Component.Models.Components.Display.Audio;
using Crestron.Component.Models.Components.Display.Lcd.AutoBrightness;
using Crestron.Component.Models.Components.Display.Lcd.Presets;
using Crestron.Utilities;
using Crestron.Utilities.Models.ObjectComponents.Display.ScreenSaver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all display device Display data.
    /// </summary>
    public class Display_2_0_0 : DevicePropertyDocument
    {
        /// <summary>
        /// Lower bound for Downscale. Versions that sort below this text are not converted.
        /// </summary>
        private string CurrentVersion = "2.0.0";

        /// <summary>
        /// Represents the supported languages e.g en-US, de-DE, fr-FR
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Current state of display device. e.g Power ON
        /// </summary>
        public string CurrentState { get; set; }

        /// <summary>
        /// Object that has the objects in LCD.
        /// </summary>
        public ScreenSaver ScreenSaver { get; set; }

        /// <summary>
        /// Object that has the HardKeyBacklight objects.
        /// </summary>
        public HardKeyBacklight HardKeyBacklight { get; set; }

        /// <summary>
        /// Object that has the Lcd objects.
        /// </summary>
        public Lcd_2_0_0 Lcd { get; set; }

        /// <summary>
        /// Object that has the Audio Objects.
        /// </summary>
        public Audio_2_0_0 Audio { get; set; }

        /// <summary>
        /// This property can Set as True to allow the user to wake the display from standby by pressing front panel buttons other than Power
        /// </summary>
        public bool? IsLcdWakeByHardKeysEnabled { get; set; }

        /// <summary>
        /// This property can Set as True to allow the user to access the on-screen setup menu while the display is in standby mode.
        /// </summary>
        public bool? IsLocalSetupAccessEnabled { get; set; }


        /// <summary>
        /// Start of the upscale chain. There is no version check here; the document is only
        /// reshaped to the Display_2_0_0 property set.
        /// </summary>
        public virtual JObject Upscale(JObject originalObject)
        {
            Display_2_0_0 display = JsonConvert.DeserializeObject<Display_2_0_0>(originalObject.ToString());
            return JObject.FromObject(display);
        }

        /// <summary>
        /// End of the downscale chain. A missing or empty Version, or one below "2.0.0"
        /// (for example "1.9.0"), gives null rather than a document, and callers must handle that
        /// null.
        /// </summary>
        public virtual JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!String.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
                return originalObject;
            return null;
        }

        /// <summary>
        /// Each nested section is sanitized by its own model. A section that is missing or JSON
        /// null is left as it is.
        /// </summary>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            JToken hardKeyBacklight = originalObject.SelectToken("HardKeyBacklight");
            if (hardKeyBacklight != null && hardKeyBacklight.Type != JTokenType.Null)
            {
                // The typed instance only provides the SanitizeDependencies call.
                // HardKeyBacklight's rules read the JObject passed in, not the instance's
                // properties.
                HardKeyBacklight hardKeyBacklightJsonObject = JsonConvert.DeserializeObject<HardKeyBacklight>(hardKeyBacklight.ToString());
                JObject sanitizeHardKeyBacklight = hardKeyBacklightJsonObject.SanitizeDependencies(JObject.FromObject(hardKeyBacklight));
                originalObject["HardKeyBacklight"] = sanitizeHardKeyBacklight;
            }
            JToken lcd = originalObject.SelectToken("Lcd");
            if (lcd != null && lcd.Type != JTokenType.Null)
            {
                // The section is deserialized as Lcd_2_0_0, so the Lcd_2_0_0 rules run here and
                // the StandbyMode rule of Lcd does not.
                Lcd_2_0_0 lcdJsonObject = JsonConvert.DeserializeObject<Lcd_2_0_0>(lcd.ToString());
                JObject sanitizeLcd = lcdJsonObject.SanitizeDependencies(JObject.FromObject(lcd));
                originalObject["Lcd"] = sanitizeLcd;
            }
            JToken audio = originalObject.SelectToken("Audio");
            if (audio != null && audio.Type != JTokenType.Null)
            {
                Audio_2_0_0 audioJsonObject = JsonConvert.DeserializeObject<Audio_2_0_0>(audio.ToString());
                JObject sanitizeAudio = audioJsonObject.SanitizeDependencies(JObject.FromObject(audio));
                originalObject["Audio"] = sanitizeAudio;
            }
            return originalObject;
        }
    }
}
