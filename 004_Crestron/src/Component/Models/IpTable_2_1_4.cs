/*
 * Adds a list of entry keys and a version-gated Upscale that rebuilds documents at 2.1.4 or newer
 * as this type and delegates older ones.
 */
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    public class IpTable_2_1_4 : IpTable_2_0_1
    {
        public List<string> EntriesCurrentKeyList { get; set; }

        #region Upscale
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");

            // Example: Version "2.0.1", ranked below "2.1.4", falls to IpTable_2_0_1, whose own
            // check then rebuilds it as that type.
            if(!string.IsNullOrEmpty(version) && !(version.Compare(CurrentVersion) < 0))
            {
                // do Nothing
                IpTable_2_1_4 response = JsonConvert.DeserializeObject<IpTable_2_1_4>(originalObject.ToString());
                return JObject.FromObject(response);
            }
            else
            {
                return base.Upscale(originalObject);
            }
        }
        #endregion

        #region Version Control

        string CurrentVersion = "2.1.4";
        #endregion
    }
}
