/*
 * Root of the settings model chain at version 2.0.0, grouping per-area sub-settings. Its Upscale
 * and Downscale both project a JObject onto this type's shape whatever the version argument, and
 * act as the fallback when derived overrides pass an older version down. SanitizeDependencies
 * forwards to the sub-settings that define their own rules.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    public class Settings_2_0_0
    {
        public string DeviceAppModel { get; set; }

        public string ContentVersion { get; set; }
        public DateTime? ContentTimestamp { get; set; }

        //General Setup Settings
        public General_2_0_0 General { get; set; }     

        // Simpl, Hidden Group, Run-Time Variables
        public RunTimeSettings_2_0_0 RunTimeSettings { get; set; }

        public TimeOptions TimeOptions { get; set; }
        public FusionSetup FusionSetup { get; set; }
        public AudioDevices_2_0_0 AudioDevices { get; set; }
        public Scheduling Scheduling { get; set; }
        public VideoDisplay VideoDisplay { get; set; }
        public OccupancySensor2 OccupancySensor { get; set; }
        public TouchPanel TouchPanel { get; set; }

        private string CurrentVersion = "2.0.0";

        #region Methods

        public virtual JObject Upscale(JObject originalObject, string settingsVersion)
        {
            var result = JsonConvert.DeserializeObject<Settings_2_0_0>(originalObject.ToString());
            return JObject.FromObject(result);
        }

        public virtual JObject Downscale(JObject originalObject, string settingsVersion)
        {
            // Deserializing and then reserializing drops any properties this type does not
            // declare.
            var result = JsonConvert.DeserializeObject<Settings_2_0_0>(originalObject.ToString());
            return JObject.FromObject(result);
        }

        public virtual void SanitizeDependencies()
        {
            // Each child is null-checked, so a document missing a section is left as is; only
            // FusionSetup, RunTimeSettings and Scheduling are sanitized.
            if (FusionSetup != null)
                FusionSetup.SanitizeDependencies();

            if (RunTimeSettings != null)
                RunTimeSettings.SanitizeDependencies();

            if (Scheduling != null)
                Scheduling.SanitizeDependencies();
        }

        #endregion Methods
    }
}
