/*
 * Newest screen saver document, tagged 2.2.0, adding TimeoutMinutes to ScreenSaver_2_0_0. Upscale
 * returns documents at 2.2.0 or later untouched; older ones go through the base upscale first and
 * are then reshaped through this class. Downscale keeps this shape at 2.2.0 or later and otherwise
 * defers to the base.
 */
using System;
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class ScreenSaver : ScreenSaver_2_0_0
    {
        private string CurrentVersion = "2.2.0";

        public float? TimeoutMinutes { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version)
                && version.Compare(CurrentVersion) >= 0)
            {
                return originalObject;
            }

            // The base upscale must run first; deserializing its output into ScreenSaver and
            // serializing it again yields JSON laid out by this class's members.
            var deserializedBaseObject = JsonConvert.DeserializeObject<ScreenSaver>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(deserializedBaseObject));
        }

        public override JObject Downscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");
            if (!String.IsNullOrEmpty(version)
                && version.Compare(CurrentVersion) >= 0)
            {
                var newObj = JsonConvert.DeserializeObject<ScreenSaver>(originalObject.ToString());

                return JObject.FromObject(newObj);
            }

            return base.Downscale(originalObject);
        }
    }
}
