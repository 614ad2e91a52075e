using System;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models.Components.Display.Audio
{
    /// <summary>
    /// Represents settings for controlling sound of display.
    /// </summary>
    public class Audio_2_0_0
    {
        /// <summary>
        /// Gets or sets a value indicating whether display beeps roon noises using display's internal speakers.
        /// </summary>
        public bool? IsBeepEnabled { get; set; }

        /// <summary>
        /// Gets or sets the volume, in percentage points, of beeps.
        /// </summary>
        public int? BeepVolume { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the audio is on or being muted via touchscreen.
        /// </summary>
        public bool? IsMuted { get; set; }

        /// <summary>
        /// Gets or sets the volume, in percentage points.
        /// </summary>
        public int? Volume { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the media audio is on or being muted via touchscreen.
        /// </summary>
        public bool? IsMediaMuted { get; set; }

        /// <summary>
        /// Gets or sets the media volume, in percentage points.
        /// </summary>
        public int? MediaVolume { get; set; }

        /// <summary>
        /// Private, so the derived Audio class keeps its own version and does not change this one.
        /// </summary>
        private string CurrentVersion = "2.0.0";
        /// <summary>
        /// There is no version check at this level, so every payload ends here. Round-tripping
        /// through this type drops any property it does not declare, such as IsMicMuted and
        /// Version.
        /// </summary>
        public virtual JObject Downscale(JObject originalObject)
        {
            Audio_2_0_0 convertedObject = JsonConvert.DeserializeObject<Audio_2_0_0>(originalObject.ToString());                        
            return JObject.FromObject(convertedObject);
        }
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            //requires IsBeepEnabled
            JToken isBeepEnabledToken = originalObject.SelectToken("IsBeepEnabled");
            // BeepVolume is kept only when IsBeepEnabled is true. Missing or null counts as
            // disabled.
            if (isBeepEnabledToken == null || isBeepEnabledToken.Type == JTokenType.Null || isBeepEnabledToken.ToString().ToLower() == false.ToString().ToLower())
            {
                originalObject[nameof(BeepVolume)] = null;
            }
            //requires IsMuted
            JToken isMutedToken = originalObject.SelectToken("IsMuted");
            // The sense is reversed here: Volume is kept only when IsMuted is false. A missing or
            // null IsMuted counts as muted and clears the volume.
            if (isMutedToken == null || isMutedToken.Type == JTokenType.Null || isMutedToken.ToString().ToLower() == true.ToString().ToLower())
            {
                originalObject[nameof(Volume)] = null;
            }
            //requires IsMediaMuted
            JToken isMediaMutedToken = originalObject.SelectToken("IsMediaMuted");
            // Same rule for media: MediaVolume survives only when IsMediaMuted is false.
            if (isMediaMutedToken == null || isMediaMutedToken.Type == JTokenType.Null || isMediaMutedToken.ToString().ToLower() == true.ToString().ToLower())
            {
                originalObject[nameof(MediaVolume)] = null;
            }
            return originalObject;
        }
    }

    /// <summary>
    /// Represents settings for controlling sound of display.
    /// </summary>
    public class Audio:Audio_2_0_0
    {
        /// <summary>
        /// Gets or sets a value indicating whether the microphone is muted.
        /// </summary>
        public bool? IsMicMuted { get; set; }

        /// <summary>
        /// Private to this class; it marks the level at which IsMicMuted exists.
        /// </summary>
        private string CurrentVersion = "2.5.0";
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Compared part by part as numbers with the VersionComparison extension, as in the other models.
            if (!string.IsNullOrEmpty(version)&&version.Compare(CurrentVersion) >= 0)
            {
                // Payloads at or after 2.5.0 keep IsMicMuted. Older ones go to the base
                // conversion, which removes it.
                Audio convertedObject = JsonConvert.DeserializeObject<Audio>(originalObject.ToString());
                return JObject.FromObject(convertedObject);
            }
            return base.Downscale(originalObject);
        }
        public override JObject SanitizeDependencies(JObject originalObject)
        {           
            // No rule depends on IsMicMuted, so only the base rules apply.
            return base.SanitizeDependencies(originalObject);
        }
    }
}
