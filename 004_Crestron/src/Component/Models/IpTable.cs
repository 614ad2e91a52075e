/*
 * IP table document at schema version 2.3.0, built on IpTable_2_2_0 and adding the master control
 * system entry. Upscale and Downscale keep a document whose Version is at or above 2.3.0 and
 * rebuild it through this class. Any other document goes to the base class. SanitizeDependencies
 * clears the master entry's IpId and Address whenever its IsSlaveModeActive flag is not true.
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for IP Table data.
    /// </summary>
    [DatabaseDocument]
    public class IpTable : IpTable_2_2_0
    {
        /// <summary>
        /// Private, so the inherited base methods never see this value.
        /// </summary>
        private string CurrentVersion = "2.3.0";

        /// <summary>
        /// Gets the current master control system IP ID.
        /// </summary>
        public ControlSystemMasterIpTable ControlSystemMasterIpTable { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if(!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                // Rebuilding through IpTable drops any JSON property this class and its bases do
                // not declare.
                var ip2_3_0 = JsonConvert.DeserializeObject<IpTable>(originalObject.ToString());
                return JObject.FromObject(ip2_3_0);
            }
            // A missing, empty or lower Version is handled wholly by the base class.
            return base.Upscale(originalObject);
        }

        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                var ip2_2_0 = JsonConvert.DeserializeObject<IpTable>(originalObject.ToString());
                return JObject.FromObject(ip2_2_0);
            }
            // Same version test as Upscale; lower versions are left to the base class.
            return base.Downscale(originalObject);
        }

        /// <summary>
        /// Santinitze IP Table JObject data to meet expected response.
        /// </summary>
        /// <param name="originalObject">JObject to be sanitized.</param>
        /// 
        /// <returns>Sanitized JObject.</returns>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            // Only the top-level entry is read; other properties pass through untouched.
            JToken ControlSystemMasterIpTable = originalObject.SelectToken("ControlSystemMasterIpTable");
            // A JSON null token passes this check; its text is empty, so deserializing it yields
            // null, and the null test below leaves the entry as it is.
            if (ControlSystemMasterIpTable!= null)
            {
                var ControlSystemMasterIpTableJsonObject = JsonConvert.DeserializeObject<ControlSystemMasterIpTable>(ControlSystemMasterIpTable.ToString());
                if (ControlSystemMasterIpTableJsonObject != null)
                {
                    // For example, IsSlaveModeActive false or missing sets IpId and Address to
                    // null, while true leaves both as they are.
                    ControlSystemMasterIpTableJsonObject.SanitizeDependencies();
                    // The entry is rebuilt from the class, so only its declared properties are
                    // written back.
                    originalObject["ControlSystemMasterIpTable"] = JObject.FromObject(ControlSystemMasterIpTableJsonObject);
                }
            }
            return originalObject;
        }
    }
}
