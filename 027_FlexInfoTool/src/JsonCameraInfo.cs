/*
 * Carries a camera's name, serial number, version and framing setting as strings under fixed JSON
 * keys, with null ones skipped when serialized.
 */
using Newtonsoft.Json;
using System;
using System.Windows;

namespace FlexInfoTool
{
    public class JsonCameraInfo
    {
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// Stored as SerialNumber in JSON, so renaming the property keeps the key.
        /// </summary>
        [JsonProperty("SerialNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNo { get; set; }

        [JsonProperty("Version", NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }

        [JsonProperty("GeniusFraming", NullValueHandling = NullValueHandling.Ignore)]
        public string GeniusFraming { get; set; }
    }
}
