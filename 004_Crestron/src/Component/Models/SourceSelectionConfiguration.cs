/*
 * Acts as the newest step of the source-selection configuration chain over
 * SourceSelectionConfiguration_2_2_0. Upscale rebuilds the JSON as this type and replaces the
 * RoutingMode value AirmediaOnly with AirMediaOnly. Downscale rebuilds only input whose Version is
 * 2.4.0 or above and passes the rest to the base.
 */
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class SourceSelectionConfiguration : SourceSelectionConfiguration_2_2_0
    {
        #region Public Methods        

        public JObject Upscale(JObject originalObject)
        {
            var sourceSelectionConfiguration = JsonConvert.DeserializeObject<SourceSelectionConfiguration>(originalObject.ToString());
            // Null and every other RoutingMode pass through unchanged. Example: a RoutingMode of
            // AirmediaOnly comes out serialized as AirMediaOnly.
            if (sourceSelectionConfiguration.RoutingMode != null && sourceSelectionConfiguration.RoutingMode == Crestron.Component.Models.RoutingMode.AirmediaOnly)
            {
                sourceSelectionConfiguration.RoutingMode = Crestron.Component.Models.RoutingMode.AirMediaOnly;
            }
            return JObject.FromObject(sourceSelectionConfiguration);
        }

        private const string CurrentVersion = "2.4.0";

        public override JObject Downscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");
            
            // A missing or empty Version falls straight to the base step.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                var sourceSelectionConfiguration = JsonConvert.DeserializeObject<SourceSelectionConfiguration>(originalObject.ToString());
                return JObject.FromObject(sourceSelectionConfiguration);
            }
            else
            {
                return base.Downscale(originalObject);
            }
        }
        #endregion
    }
}
