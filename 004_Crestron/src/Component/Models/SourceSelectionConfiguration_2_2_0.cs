/*
 * Adds RoutingMode, written as its enum member name by StringEnumConverter, and picks the
 * downscale shape by Version.
 */
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class SourceSelectionConfiguration_2_2_0 : SourceSelectedConfiguration_2_1_0
    {
        private string CurrentVersion = "2.2.0";

        [JsonConverter(typeof(StringEnumConverter))]
        public RoutingMode? RoutingMode { get; set; }

        public override JObject Downscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");

            // At Version 2.2.0 or later, the document is read as SourceSelectionConfiguration, and
            // a RoutingMode of AirMediaOnly is replaced by AirmediaOnly before serializing.
            // Example: Version "2.3.0" with AirMediaOnly comes back with AirmediaOnly. A lower or
            // absent Version goes to the 2.1.0 downscale.
            if (!string.IsNullOrEmpty(version)
                && version.Compare(CurrentVersion) >= 0)
            {
                var newObj = JsonConvert.DeserializeObject<SourceSelectionConfiguration>(originalObject.ToString());

                if (newObj.RoutingMode.HasValue
                    && newObj.RoutingMode.Value == Crestron.Component.Models.RoutingMode.AirMediaOnly)
                {
                    newObj.RoutingMode = Crestron.Component.Models.RoutingMode.AirmediaOnly;
                }

                return JObject.FromObject(newObj);
            }

            return base.Downscale(originalObject);
        }
    }
}
