/*
 * Holds the general system fields under fixed JSON keys and omits any that are null. Several
 * properties serialize under keys unlike their names, so the JSON shape stays the same if a
 * property is renamed.
 */
using System;
using Newtonsoft.Json;

namespace FlexInfoTool
{
    public class JsonGeneral
    {
        [JsonProperty("Model", NullValueHandling = NullValueHandling.Ignore)]
        public string Model { get; set; }

        [JsonProperty("SerialNum", NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNum { get; set; }

        [JsonProperty("Mode", NullValueHandling = NullValueHandling.Ignore)]
        public string Mode { get; set; }

        [JsonProperty("Version", NullValueHandling = NullValueHandling.Ignore)]
        public string CCS400Ver { get; set; }

        [JsonProperty("ImageLevel", NullValueHandling = NullValueHandling.Ignore)]
        public string ImageLvl { get; set; }

        [JsonProperty("RoomName", NullValueHandling = NullValueHandling.Ignore)]
        public string RoomName { get; set; }

        /// <summary>
        /// Written under the key Domain, not TenantName.
        /// </summary>
        [JsonProperty("Domain", NullValueHandling = NullValueHandling.Ignore)]
        public string TenantName { get; set; }

        /// <summary>
        /// A plain string, not a culture object; it is stored under OsLanguage.
        /// </summary>
        [JsonProperty("OsLanguage", NullValueHandling = NullValueHandling.Ignore)]
        public string CultureInfo { get; set; }
    }
}
