using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Route sources at schema 2.0.1. Each value is a plain string and is not parsed as a GUID
    /// here.
    /// </summary>
    public class AvMatrixRoute_2_0_1
    {
        // The GUID of the clip source (Audio only)
        public string AudioSource { get; set; }

        // The GUID of the video source
        public string VideoSource { get; set; }

        // The GUID of the USB source
        public string UsbSource { get; set; }
    }
}
