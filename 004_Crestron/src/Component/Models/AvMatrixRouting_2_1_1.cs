using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Routing schema 2.1.1. It adds IsPriorityRoutingEnabled to the 2.1.0 shape.
    /// </summary>
    public class AvMatrixRouting_2_1_1 : AvMatrixRouting_2_1_0
    {
        // Current version
        private readonly string CurrentVersion = "2.1.1";

        public bool? IsPriorityRoutingEnabled { get; set; }

        /// <summary>
        /// Downscale the object to the current version
        /// While downscale, previous version attributes should add to the object
        /// </summary>
        /// <param name="originalObject"></param>
        public override JObject Downscale(JObject originalObject)
        {
            string versionString = (string)originalObject.SelectToken("Version");
            // At or above 2.1.1 the document is read as this shape. A missing or older version
            // goes down to 2.1.0.
            if (!string.IsNullOrEmpty(versionString) && !(versionString.Compare(CurrentVersion) < 0))
            {
                AvMatrixRouting_2_1_1 obj = JsonConvert.DeserializeObject<AvMatrixRouting_2_1_1>(originalObject.ToString());
                return JObject.FromObject(obj);
            }

            return base.Downscale(originalObject);            
        }
    }
}
