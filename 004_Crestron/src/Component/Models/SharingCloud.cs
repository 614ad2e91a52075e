/*
 * Holds the server URL for the SharingCloud section, which ThirdPartyApplications_2_2_5 clears
 * unless Mode is SharingCloud.
 */
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class SharingCloud
    {
        /// <summary>
        /// Server URL
        /// </summary>
        public string ServerUrl { get; set; }
    }
}
