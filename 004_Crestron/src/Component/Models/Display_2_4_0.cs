using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Component.Models.Components.Display.Audio;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Compares against "2.5.0" in both Upscale and Downscale, not "2.4.0".
    /// </summary>
    public class Display_2_4_0 : Display_2_3_0
    {
        // Current version
        private string CurrentVersion = "2.5.0";

        /// <summary>
        /// A sub object used to define LCD settings to a display including power and input settings.
        /// </summary>
        public Lcd Lcd { get; set; }

        /// <summary>
        /// A sub object used to define audio settings and profile of a display.
        /// </summary>
        public Crestron.Component.Models.Components.Display.Audio.Audio Audio { get; set; }

        /// <summary>
        /// Upscale the object to the current version.
        /// While Upscale, new version attributes should add to the object.
        /// </summary>
        /// <param name="originalObject"></param>
        public override JObject Upscale(JObject originalObject)
        {
            //Validating version string
            string versionString = (string)originalObject.SelectToken("Version");
            // Compared part by part as numbers, so "2.10.0" ranks above "2.5.0". A missing
            // Version upscales.
            if (!string.IsNullOrEmpty(versionString) && !(versionString.Compare(CurrentVersion) < 0))
            {
                return originalObject;
            }
            else
            {
                // Older levels upgrade first. The result is then re-read as this type so Lcd and
                // Audio appear.
                Display_2_4_0 tempObj = JsonConvert.DeserializeObject<Display_2_4_0>(base.Upscale(originalObject).ToString());
                return JObject.Parse(JsonConvert.SerializeObject(tempObj));
            }
        }

        /// <summary>
        /// Downscale the object to the current version
        /// While downscale, previous version attributes should add to the object
        /// </summary>
        /// <param name="originalObject"></param>
        public override JObject Downscale(JObject originalObject)
        {
            //Validating version string
            string versionString = (string)originalObject.SelectToken("Version");
            // Unlike CcdConfig, a current or newer document is re-read and re-serialized as this
            // type rather than returned as is.
            if (!string.IsNullOrEmpty(versionString) && !(versionString.Compare(CurrentVersion) < 0))
            {
                Display_2_4_0 tempObj = JsonConvert.DeserializeObject<Display_2_4_0>(originalObject.ToString());
                return JObject.Parse(JsonConvert.SerializeObject(tempObj));
            }
            else
            {
                JObject tempObj = base.Downscale(originalObject);

                //Return the downscaled object
                return tempObj;
            }
        }

        /// <summary>
        /// Lcd and Audio are cleaned first. The base sanitizer then runs on the updated object and
        /// sees the cleaned values. A missing or JSON-null sub-object is skipped.
        /// </summary>
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            JToken lcdToken = originalObject.SelectToken("Lcd");
            if (lcdToken != null && lcdToken.Type != JTokenType.Null)
            {
                Lcd lcdObj = JsonConvert.DeserializeObject<Lcd>(lcdToken.ToString());
                JObject cleanLcdObj = lcdObj.SanitizeDependencies(JObject.FromObject(lcdToken));
                originalObject["Lcd"] = cleanLcdObj;
            }

            JToken audioToken = originalObject.SelectToken("Audio");
            if (audioToken != null && audioToken.Type != JTokenType.Null)
            {
                Crestron.Component.Models.Components.Display.Audio.Audio audioObj = JsonConvert.DeserializeObject<Crestron.Component.Models.Components.Display.Audio.Audio>(audioToken.ToString());
                JObject cleanAudioObj = audioObj.SanitizeDependencies(JObject.FromObject(audioToken));
                originalObject["Audio"] = cleanAudioObj;
            }
            
            originalObject = base.SanitizeDependencies(originalObject);            

            return originalObject;
        }
    }
}
