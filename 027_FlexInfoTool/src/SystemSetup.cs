/*
 * Json.NET model of a system setup reply, nested as envelope, then data, then an update block with
 * auto-update switches, download locations and a schedule. Only the day of week is translated,
 * through a private table, from a numeric code into a name. The other schedule values stay raw
 * strings.
 */
using System;
using System.Collections.Generic;

namespace FlexInfoTool
{
    public class SystemSetup
    {
        [Newtonsoft.Json.JsonProperty("result", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Result { get; set; }

        [Newtonsoft.Json.JsonProperty("msg", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Message { get; set; }

        [Newtonsoft.Json.JsonProperty("data", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public SystemSetupData Data { get; set; }
    }

    public class SystemSetupData
    {
        [Newtonsoft.Json.JsonProperty("update", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public SystemSetupUpdate AutoUpdate { get; set; }
    }

    public class SystemSetupUpdate
    {
        [Newtonsoft.Json.JsonProperty("autoupdate", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Enable { get; set; }

        [Newtonsoft.Json.JsonProperty("autoupdate_firmware", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Enable_Firmware { get; set; }

        [Newtonsoft.Json.JsonProperty("autoupdate_apk", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Enable_APK { get; set; }

        [Newtonsoft.Json.JsonProperty("autoupdate_url", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Firmware_Url { get; set; }

        [Newtonsoft.Json.JsonProperty("autoupdate_apk_url", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Apk_Url { get; set; }

        /// <summary>
        /// Code "0" means every day, and "1" to "7" run Sunday to Saturday; for example, "3"
        /// becomes "Tuesday".
        /// </summary>
        private Dictionary<string, string>
            _DayOfWeek = new Dictionary<string, string>() { { "0", "Daily" }, { "1", "Sunday" }, { "2", "Monday" }, { "3", "Tuesday" }, { "4", "Wednesday" }, { "5", "Thursday" }, { "6", "Friday" }, { "7", "Saturday" } };

        private string _DoW = string.Empty;
        [Newtonsoft.Json.JsonProperty("autoupdate_day_of_week", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DayOfWeek
        {
            get
            {
                return _DoW;
            }
            set
            {
                // A code missing from the table, such as "8", sets null, replacing the empty
                // default. JSON nulls are skipped by the attribute and never get here.
                _DayOfWeek.TryGetValue(value, out _DoW);
            }
        }

        /// <summary>
        /// The JSON keys for this property and Interval begin with autoenable_, while the others
        /// begin with autoupdate_. The attribute strings, not the property names, decide what is
        /// matched.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("autoenable_time_of_day", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TimeOfDay { get; set; }

        [Newtonsoft.Json.JsonProperty("autoenable_interval", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Interval { get; set; }
    }
}
