/*
 * Models the audio section as JSON; any property left null is left out of the output instead of
 * being written as null.
 */
using Newtonsoft.Json;

namespace FlexInfoTool
{
    public class JsonAudioDevices
    {
        [JsonProperty("Microphone", NullValueHandling = NullValueHandling.Ignore)]
        public string Microphone { get; set; }

        [JsonProperty("ConferenceSpeaker", NullValueHandling = NullValueHandling.Ignore)]
        public string ConfSpeaker { get; set; }

        [JsonProperty("DefaultSpeaker", NullValueHandling = NullValueHandling.Ignore)]
        public string DefaultSpeaker { get; set; }

        /// <summary>
        /// The JSON key here differs from the property name.
        /// </summary>
        [JsonProperty("SoundBarVer", NullValueHandling = NullValueHandling.Ignore)]
        public string UCSB1Ver { get; set; }
    }
}
