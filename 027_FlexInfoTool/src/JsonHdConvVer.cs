/*
 * Holds a model name with its FW and FPGA version strings; each is written under the same JSON key
 * as its name and skipped when null.
 */
using Newtonsoft.Json;

namespace FlexInfoTool
{
    public class JsonHdConvVer
    {
        [JsonProperty("Model", NullValueHandling = NullValueHandling.Ignore)]
        public string Model { get; set; }

        [JsonProperty("FW", NullValueHandling = NullValueHandling.Ignore)]
        public string FW { get; set; }

        [JsonProperty("FPGA", NullValueHandling = NullValueHandling.Ignore)]
        public string FPGA { get; set; }
    }
}
