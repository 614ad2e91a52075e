/*
 * Database document for reachability monitoring: an enable flag, a target address, a check
 * interval in minutes, a retry count and an online flag, each nullable so absent settings stay
 * null.
 */
using Crestron.Utilities;
using Newtonsoft.Json.Converters;


namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class BasicMonitoring : DevicePropertyDocument
    {
        public bool? IsEnabled { get; set; }

        public string Address { get; set; }

        public int? IntervalFrequencyInMinutes { get; set; }

        public int? RetryCount { get; set; }

        public bool? IsOnline { get; set; }
    }
}
