/*
 * Wraps a scheduling panel's Monitoring, Config and Commands sections. Downscale round-trips the
 * whole document through this class with no Version check. SanitizeDependencies touches only
 * Config, leaving Monitoring and Commands as they are.
 */
using System;

using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class SchedulingPanel_2_8_0 : DevicePropertyDocument
    {
        private string CurrentVersion = "2.8.0";

        public Monitoring Monitoring { get; set; }
        public Config_2_8_0 Config { get; set; }
        public Commands Commands { get; set; }

        public virtual JObject Downscale(JObject originalObject)
        {
            var newObj = Newtonsoft.Json.JsonConvert.DeserializeObject<SchedulingPanel_2_8_0>(originalObject.ToString());

            return JObject.FromObject(newObj);
        }

        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            // A missing or JSON-null Config is left alone. Otherwise the section is deserialized
            // as Config and run through that type's SanitizeDependencies, and the result replaces
            // the section in the returned originalObject.
            var originalConfig = originalObject.SelectToken("Config");
            if (originalConfig != null
                && originalConfig.Type != JTokenType.Null)
            {
                var config = Newtonsoft.Json.JsonConvert.DeserializeObject<Config>(originalConfig.ToString());
                var configObject = config.SanitizeDependencies(JObject.FromObject(originalConfig));
                originalObject["Config"] = configObject;
            }

            return originalObject;
        }
    }
}
