using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Routing schema 2.1.0. It adds the automatic and follow-output flags.
    /// </summary>
    public class AvMatrixRouting_2_1_0 : AvMatrixRouting_2_0_1
    {
        // Current version
        private readonly string CurrentVersion = "2.1.0";
        
        public bool? IsAutomaticRoutingEnabled { get; set; }

        public bool? IsFollowOutputEnabled { get; set; }

        /// <summary>
        /// Downscale the object to the current version
        /// While downscale, previous version attributes should add to the object
        /// </summary>
        /// <param name="originalObject"></param>
        public override JObject Downscale(JObject originalObject)
        {
            string versionString = (string)originalObject.SelectToken("Version");
            // For example, a 2.1.0 document given to AvMatrixRouting fails the 2.1.2 and 2.1.1
            // checks and stops here. It keeps IsAutomaticRoutingEnabled and IsFollowOutputEnabled
            // but has no IsPriorityRoutingEnabled.
            if (!string.IsNullOrEmpty(versionString) && !(versionString.Compare(CurrentVersion) < 0))
            {
                AvMatrixRouting_2_1_0 obj = JsonConvert.DeserializeObject<AvMatrixRouting_2_1_0>(originalObject.ToString());
                return JObject.FromObject(obj);
            }

            return base.Downscale(originalObject);
        }
    }
}
