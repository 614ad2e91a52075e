/*
 * Builds the audio part of the report. In Teams mode it finds three entries in
 * ConnectedDevices.DeviceList: the default communication microphone, the communication speaker and
 * the default speaker. From each entry it cuts out the first brace-delimited JSON object and keeps
 * only its name. The soundbar version is added in every mode. The whole result becomes null when
 * ClassIsNullOrEmpty.IsAllNullOrEmpty reports it empty, so callers must handle a null return.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using static FlexInfoTool.GlobalVars;

namespace FlexInfoTool
{
    public class AudioDevices
    {
        public AudioDevices() { }

        public static JsonAudioDevices GetAudioInfo()
        {
            JsonAudioDevices JAudioDevices = new JsonAudioDevices();

            if (Instance.UceClientAppMode == UcAppMode.Teams)
            {
                // [\D\w] matches any character, including line breaks, and * is greedy, so a match
                // runs from the first '{' to the last '}' in the entry; e.g. 'mic: {"name":"X"}'
                // yields '{"name":"X"}'.
                string patern = @"(?:{[\D\w]*})";
                if (ConnectedDevices.DeviceList != null)
                {
                    // Device Microphone
                    AudioDeviceInfo Info = new AudioDeviceInfo { };
                    // When no entry contains the key, the ?? hands Regex.Match an empty string
                    // instead of null, so the match fails and the field is set to null.
                    Match DeviceMic = Regex.Match(ConnectedDevices.DeviceList.Where(c => c.Contains("defaultCommunicationMicrophone")).FirstOrDefault() ?? string.Empty, patern);
                    if (DeviceMic.Success)
                    {
                        Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AudioDeviceInfo>(DeviceMic.Value);
                        JAudioDevices.Microphone = Info.name;
                    }
                    else
                        JAudioDevices.Microphone = null;

                    // Device Speaker (Communications)
                    Match Speaker = Regex.Match(ConnectedDevices.DeviceList.Where(c => c.Contains("defaultCommunicationSpeaker")).FirstOrDefault() ?? string.Empty, patern);
                    if (Speaker.Success)
                    {
                        Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AudioDeviceInfo>(Speaker.Value);
                        JAudioDevices.ConfSpeaker = Info.name;
                    }
                    else
                        JAudioDevices.ConfSpeaker = null;

                    // Device Speaker (Default)
                    Match DefaultSpkr = Regex.Match(ConnectedDevices.DeviceList.Where(c => c.Contains("defaultSpeaker")).FirstOrDefault() ?? string.Empty, patern);
                    if (DefaultSpkr.Success)
                    {
                        Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AudioDeviceInfo>(DefaultSpkr.Value);
                        JAudioDevices.DefaultSpeaker = Info.name;
                    }
                    else
                        JAudioDevices.DefaultSpeaker = null;

                }
            }
            // This runs outside Teams mode too, so the result can be non-null through this field
            // alone.
            JAudioDevices.UCSB1Ver = SoundbarVersion.GetUcSb1Ver();
            if (ClassIsNullOrEmpty.IsAllNullOrEmpty(JAudioDevices))
                JAudioDevices = null;

            return JAudioDevices;
        }
    }

    public class AudioDeviceInfo
    {
        public string instanceId { get; set; }
        public string deviceId { get; set; }
        public string name { get; set; }
    }
}
