using System.Collections.Generic;

using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Newest routing document, schema 2.1.2. Each Downscale level compares against its own private
    /// version string.
    /// </summary>
    [DatabaseDocument]
    public class AvMatrixRouting : AvMatrixRouting_2_1_1
    {
        // Current version
        private string CurrentVersion = "2.1.2";

        /// <summary>
        /// Declared again with the 2.1.2 route type so that StreamSource is carried in each route.
        /// </summary>
        public Dictionary<string, AvMatrixRoute_2_1_2> Routes { get; set; }

        /// <summary>
        /// Downscale the object to the current version
        /// While downscale, previous version attributes should add to the object
        /// </summary>
        /// <param name="originalObject"></param>
        public override JObject Downscale(JObject originalObject)
        {
            string versionString = (string)originalObject.SelectToken("Version");
            // A document whose Version Compare does not rank below 2.1.2 is read as this shape. A
            // missing or older version goes down the chain to 2.1.1.
            if (!string.IsNullOrEmpty(versionString) && !(versionString.Compare(CurrentVersion) < 0))
            {
                AvMatrixRouting obj = JsonConvert.DeserializeObject<AvMatrixRouting>(originalObject.ToString());
                return JObject.FromObject(obj);
            }

            return base.Downscale(originalObject);
        }
    }
}
