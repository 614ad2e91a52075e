/*
 * Stored audio configuration in which audio mode and AOIP mode each carry a reported status string
 * and a requested string, side by side.
 */
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.AudioConfig
{
    [DatabaseDocument]
    public class AudioConfig : DevicePropertyDocument
    {
        public AudioMode AudioMode { get; set; }

        public AOIPMode AOIPMode { get; set; }
    }

    public class AOIPMode
    {
        public string AOIPModeStatus { get; set; }
        public string AOIPModeRequested { get; set; }
    }

    public class AudioMode
    {
        public string AudioModeStatus { get; set; }
        public string AudioModeRequested { get; set; }
    }
}
