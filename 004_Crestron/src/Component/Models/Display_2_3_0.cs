/*
 * Display settings document at schema version 2.3.0, adding VirtualButtons on top of
 * Display_2_1_3. Upscale and Downscale work the same way as the inherited ones: keep the document
 * when it is at or above this version, otherwise delegate down the chain. Each stage that stops
 * re-serializes through its own class, so properties unknown to it are dropped.
 */
using Crestron.Component.Models.Components.Display.Audio;
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all display device Display data.
    /// </summary>
    public class Display_2_3_0 : Display_2_1_3
    {
        /// <summary>
        /// Private, so the inherited methods read their own version strings rather than this one.
        /// </summary>
        private string CurrentVersion = "2.3.0";

        /// <summary>
        /// Virtual Button Objects.
        /// </summary>
        public VirtualButtons VirtualButtons { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
                return originalObject;
            // A 2.1.3 document comes back unchanged from the base and is then read into this
            // class, leaving VirtualButtons null.
            var display3_0 = JsonConvert.DeserializeObject<Display_2_3_0>(base.Upscale(originalObject).ToString());           
            return JObject.Parse(JsonConvert.SerializeObject(display3_0));
        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // At or above 2.3.0, the round trip through Display_2_3_0 drops any property this
            // class lacks.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                var Display = JsonConvert.DeserializeObject<Display_2_3_0>(originalObject.ToString());
                return JObject.Parse(JsonConvert.SerializeObject(Display));                
            }
            // Below 2.3.0, Display_2_1_3 takes over, so a document Compare ranks at 2.1.3 or
            // higher loses VirtualButtons in that class's round trip.
            var display2_0 = base.Downscale(originalObject);
            return display2_0;
        }

        /// <summary>
        /// VirtualButtons gets no dependency rule.
        /// </summary>
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }
    }
}
