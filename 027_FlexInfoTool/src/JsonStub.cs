/*
 * Defines the root object of a JSON report serialized with Newtonsoft.Json. It holds a Version
 * string plus sections for general, network, connected-device, version, display, power-plan and
 * drive data, each written under the JSON name in its attribute. A section left null is omitted
 * from the output entirely.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FlexInfoTool
{
    public class JsonStub
    {
        /// <summary>
        /// Version has no attribute, so it is written under its own name and is always present,
        /// starting as default.
        /// </summary>
        public string Version = "default";
        [JsonProperty("General", NullValueHandling = NullValueHandling.Ignore)]
        public JsonGeneral infoGeneral { get; set; }
        [JsonProperty("NetworkInfo", NullValueHandling = NullValueHandling.Ignore)]
        public JsonNetworkInfo infoNetwork { get; set; }
        [JsonProperty("ConnectedDevices", NullValueHandling = NullValueHandling.Ignore)]
        public JsonConnectedDevices infoDevices { get; set; }
        [JsonProperty("VersionInfo", NullValueHandling = NullValueHandling.Ignore)]
        public JsonVersionInfo infoVersion { get; set; }
        [JsonProperty("Displays", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> infoDisplays { get; set; }
        [JsonProperty("PwrPlanSettings", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> infoPower { get; set; }
        [JsonProperty("DriveInfo", NullValueHandling = NullValueHandling.Ignore)]
        public List<JsonDrivePartitionInfo> infoDrivePartition { get; set; }
    }
}
