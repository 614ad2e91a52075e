/*
 * Start of the source selection chain: auto and priority routing switches plus a string-keyed map
 * of sources.
 */
using System.Collections.Generic;
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class SourceSelectedConfiguration_2_0_1 : DevicePropertyDocument
    {
        private string CurrentVersion = "2.0.1";

        public bool? IsAutoRoutingEnabled { get; set; }

        public bool? IsPriorityRoutingEnabled { get; set; }

        public Dictionary<string, SourceSelectionConfigurationSource> Sources { get; set; }

        /// <summary>
        /// Ends the Downscale chain: with no Version check, it returns the input reshaped through
        /// this class.
        /// </summary>
        public virtual JObject Downscale(JObject originalObject)
        {
            var newObj =
                JsonConvert.DeserializeObject<SourceSelectedConfiguration_2_0_1>(originalObject.ToString());

            return JObject.FromObject(newObj);
        }
    }
}
