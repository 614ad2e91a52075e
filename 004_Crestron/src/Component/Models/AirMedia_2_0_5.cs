/*
 * Adds the 2.0.5 step to the AirMedia chain, carrying ClientData: a status, a user count and a map
 * of connected clients. Upscale and Downscale follow the earlier steps: objects already at 2.0.5
 * or newer are returned or reshaped, anything older passes to 2.0.4. SanitizeDependencies adds no
 * rule, so cleaning is exactly the inherited rules.
 */
using Crestron.Utilities.Models.ObjectComponents.FeatureConfig;
using Newtonsoft.Json.Linq;
using static Crestron.Utilities.VersionComparison.CompareVersionsExtension;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    public class AirMedia_2_0_5:AirMedia_2_0_4
    {
        /// <summary>
        /// Private to this class; the 2.0.4 step keeps comparing against its own "2.0.4".
        /// </summary>
        private string CurrentVersion { get; set; } = "2.0.5";
        public ClientData ClientData { get; set; }
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (version != null && version.Compare(CurrentVersion) >= 0)
                return originalObject;

            // ClientData has no older counterpart, so the base result is only reshaped as 2.0.5.
            AirMedia_2_0_5 tempResult = JsonConvert.DeserializeObject<AirMedia_2_0_5>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(tempResult));
        }
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Example: Version "2.0.4" fails this check and is downscaled by the 2.0.4 step.
            if (!string.IsNullOrEmpty(version) && version.Compare(CurrentVersion) >= 0)
            {
                AirMedia_2_0_5 airMedia = JsonConvert.DeserializeObject<AirMedia_2_0_5>(originalObject.ToString());
                return JObject.FromObject(airMedia);
            }
            return base.Downscale(originalObject); //Downscaling 2_0_4 object
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }
    }

    /// <summary>
    /// ConnectedClients maps a string key to one client's details.
    /// </summary>
    public class ClientData
    {
        public string Status { get; set; }
        /// <summary>
        /// Nullable ushort: 0 to 65535, or null when absent from the JSON.
        /// </summary>
        public ushort? TotalUsers { get; set; }
        public Dictionary<string, ConnectedClientEntry> ConnectedClients { get; set; }

    }

    /// <summary>
    /// A plain class rather than a GenericDictionaryEntry, so it carries its own IsDeleted and gets
    /// no PropertyType stamp from GenericDictionary.
    /// </summary>
    public class ConnectedClientEntry
    {
        public string SenderVersion { get; set; }
        public string OsVersion { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string VideoResolution { get; set; }
        public string SessionType { get; set; }
        public string UserName { get; set; }
        public string Platform { get; set; }
        public string IpAddress { get; set; }
        public bool? IsClientActive { get; set; }
        public bool? IsDeleted { get; set; }
    }

}
