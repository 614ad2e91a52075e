namespace Crestron.Component.Models
{
    using Crestron.Utilities;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Adds three settings to ConnectionDisplayOptions246. All three are nullable, so an unset
    /// value stays distinct from false or Off.
    /// </summary>
    public class ConnectionDisplayOptions : ConnectionDisplayOptions246
    {

        /// <summary>
        /// Gets or sets defines what will be shown in the WiFiInfo section
        /// Options: Off, External, Internal
        /// </summary>
        public string WifiInfoMode { get; set; }

        /// <summary>
        /// Gets or sets a value whether to show the Mircast Connection info area.
        /// </summary>
        public bool? ShowMiracastInfo { get; set; }

        /// <summary>
        /// Gets or sets a value whether to show the Airplay Connection info area
        /// </summary>
        public bool? ShowAirplayInfo { get; set; }
    }

}
