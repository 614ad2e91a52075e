/*
 * Sits at the top of a versioned scheduling-panel document chain and adds the Config section.
 * Upscale rebuilds the JSON by deserializing into this type and serializing it back. Downscale
 * does the same only for Version 2.9.0 or later and otherwise defers to SchedulingPanel_2_8_0.
 * SanitizeDependencies runs the base pass first, then Config's, both on the same JObject.
 */
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class SchedulingPanel : SchedulingPanel_2_8_0
    {
        public Config Config { get; set; }

        private const string CurrentVersion = "2.9.0";

        /// <summary>
        /// Always rebuilds the input as this type, whatever Version it names.
        /// </summary>
        public virtual JObject Upscale(JObject originalObject)
        {
            var subpanelConfig = JsonConvert.DeserializeObject<SchedulingPanel>(originalObject.ToString());
            return JObject.FromObject(subpanelConfig);
        }

        public override JObject Downscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                var subpanelConfig = JsonConvert.DeserializeObject<SchedulingPanel>(originalObject.ToString());
                return JObject.FromObject(subpanelConfig);
            }
            else
            {                
                return base.Downscale(originalObject);
            }
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            base.SanitizeDependencies(originalObject);

            // The Config property of this instance decides whether this pass runs, not any Config
            // read from originalObject.
            if (Config != null)
                Config.SanitizeDependencies(originalObject);

            return originalObject;
        }
    }
}
