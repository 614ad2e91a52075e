/*
 * Wraps a single name under the JSON key Name, skipped when null.
 */
using Newtonsoft.Json;

namespace FlexInfoTool
{
    public class JsonContentCameraInfo
    {
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    }
}
