/*
 * Older system clock shape with time zone, daylight savings, time zone option name and version,
 * current time and an SNTP section.
 */
using Crestron.Utilities;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class SystemClock_2_0_2 : DevicePropertyDocument
    {
        public string TimeZone { get; set; }

        public bool? DaylightSavingsEnabled { get; set; }

        public string TimeZoneOptionsName { get; set; }

        public string TimeZoneOptionsVersion { get; set; }

        public string CurrentTime { get; set; }

        public Sntp Sntp { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            var timeZone = originalObject.SelectToken("TimeZone");
            // Turns an empty TimeZone string into JSON null. A missing, null or non-empty TimeZone
            // is left as it is, and the same JObject is returned.
            if (timeZone != null
                && timeZone.Type != JTokenType.Null
                && timeZone.ToString() == "")
            {
                originalObject["TimeZone"] = null;
            }

            return originalObject;
        }
    }

    public class Sntp
    {
        public bool? IsEnabled { get; set; }

        public string SntpServer { get; set; }

        public bool? ForceSynchronizationNow { get; set; }
    }
}
