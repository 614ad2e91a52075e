/*
 * Gathers version strings and installed packs into one JSON object. Only IntelLan and the firmware
 * list are skipped when null; the rest are written even if null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;

namespace FlexInfoTool
{
    public class JsonVersionInfo
    {
        public string BIOS { get; set; }

        public string BaseBoardProduct { get; set; }

        public string WindowsOS { get; set; }

        public string WindowsBuild { get; set; }

        public string AppVer { get; set; }

        public string IntelVideo { get; set; }

        [JsonProperty("IntelLan", NullValueHandling = NullValueHandling.Ignore)]
        public string IntelLan { get; set; }

        public Dictionary<string, string> Packs { get; set; }

        /// <summary>
        /// Serialized under a key with spaces, not under the property name.
        /// </summary>
        [JsonProperty("Loaded Panel Firmware", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> InetPubFirmware { get; set; }       
    }

}
