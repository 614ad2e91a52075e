using Crestron.Component.Models;
using Crestron.Utilities;

namespace Crestron.Device.Models
{
    /// <summary>
    /// Fan control device properties object class
    /// </summary>
    [DatabaseDocument]
    public class FanControl : DevicePropertyDocument
    {
        /// <summary>
        /// Property of FanControl object
        ///  </summary>
        public System.Collections.Generic.Dictionary<string, Fans> Fans { get; set; }

        /// <summary>
        /// Private field holding the schema version of this document shape. Newtonsoft.Json
        /// serializes public members only by default, so this value is not written out.
        /// </summary>
        private string CurrentVersion = "2.0.0";
    }

    /// <summary>
    /// Property of FanControl object
    /// </summary>
    public class Fans
    {
        /// <summary>
        /// Property of Fans object
        /// </summary>
        public string FanMode { get; set; }
        /// <summary>
        /// Property of Fans object
        /// </summary>
        public string FanStatus { get; set; }
    }
}
