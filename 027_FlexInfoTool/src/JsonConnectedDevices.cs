/*
 * Groups the per-device objects into one JSON node, nesting each as a child object and the remote
 * display entries as an array; a device whose property is null is left out entirely rather than
 * written as null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;

namespace FlexInfoTool
{
    public class JsonConnectedDevices
    {
        [JsonProperty("CameraInfo", NullValueHandling = NullValueHandling.Ignore)]
        public JsonCameraInfo cameraInfo { get; set; }

        [JsonProperty("ContentCamera", NullValueHandling = NullValueHandling.Ignore)]
        public JsonContentCameraInfo contentCameraInfo { get; set; }

        [JsonProperty("AudioDevices", NullValueHandling = NullValueHandling.Ignore)]
        public JsonAudioDevices audioDevices { get; set; }

        [JsonProperty("ContentIngest", NullValueHandling = NullValueHandling.Ignore)]
        public JsonHdConvVer hdConv { get; set; }

        [JsonProperty("ContentTransmitter", NullValueHandling = NullValueHandling.Ignore)]
        public JsonUcPrVer UcPr { get; set; }

        /// <summary>
        /// The key contains a space, so readers must use this exact string.
        /// </summary>
        [JsonProperty("Remote Displays", NullValueHandling = NullValueHandling.Ignore)]
        public List<JsonClientData> RemDisplays { get; set; }
    }
}
