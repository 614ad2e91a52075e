/*
 * Pairs a model with its version string, each omitted from JSON when null.
 */
using Newtonsoft.Json;

namespace FlexInfoTool
{
    public class JsonUcPrVer
    {
        [JsonProperty("Model", NullValueHandling = NullValueHandling.Ignore)]
        public string Model { get; set; }

        [JsonProperty("Version", NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }
    }
}
