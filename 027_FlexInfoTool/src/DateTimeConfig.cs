/*
 * Json.NET models for a time and date settings reply: an envelope with result code, message and
 * data, whose data holds SNTP, format, timezone and current clock fields. Three setters turn
 * numeric codes from the reply into readable text through private lookup tables, so the stored
 * values, and any later serialization, carry the text rather than the code.
 */
using System.Collections.Generic;

namespace FlexInfoTool
{
    public class TimeDateInfo
    {
        [Newtonsoft.Json.JsonProperty("result", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Result { get; set; }

        [Newtonsoft.Json.JsonProperty("msg", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Message { get; set; }

        [Newtonsoft.Json.JsonProperty("data", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public TimeDateData Data { get; set; }
    }
    public class TimeDateData
    {
        /// <summary>
        /// The "false" default holds only while "sntp" is absent; a present code goes through
        /// ConvertToBoolean, so "1" becomes "True", and a code outside the table such as "2" leaves
        /// null, since TryGetValue writes the default on a miss.
        /// </summary>
        string _sntpEnabled = "false";
        [Newtonsoft.Json.JsonProperty("sntp", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SNTP_Enabled
        {
            get => _sntpEnabled;
            set
            {
                ConvertToBoolean.TryGetValue(value, out _sntpEnabled);
            }
        }

        [Newtonsoft.Json.JsonProperty("sntp_server", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SNTP_Server { get; set; }

        string _TimeFormat = string.Empty;
        [Newtonsoft.Json.JsonProperty("time_format", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TimeFormat
        {
            get
            {
                return _TimeFormat;
            }
            set
            {
                // Maps "0" to "12H" and "1" to "24H"; an unknown code sets null rather than
                // keeping the previous value. The attribute skips JSON nulls, so a null never
                // reaches TryGetValue.
                DateTimeFormats.TryGetValue(value, out _TimeFormat);
            }
        }

        string _DateFormat = string.Empty;
        [Newtonsoft.Json.JsonProperty("date_format", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DateFormat
        {
            get
            {
                return _DateFormat;
            }
            set
            {
                // Uses the same table as TimeFormat, so "6" yields "YYYYMMDD" and "5" yields
                // "DDMMYY".
                DateTimeFormats.TryGetValue(value, out _DateFormat);
            }
        }

        [Newtonsoft.Json.JsonProperty("timezone", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public TimeDateDataTZ CurrentTZ { get; set; }

        [Newtonsoft.Json.JsonProperty("cur_time", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CurrentTime { get; set; }

        [Newtonsoft.Json.JsonProperty("cur_date", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CurrentDate { get; set; }

        /// <summary>
        /// Field initializers run when the object is constructed, before Json.NET assigns any
        /// property, so these tables exist by the time the setters above use them; being private
        /// and unattributed, they are not serialized.
        /// </summary>
        private Dictionary<string, string>
            ConvertToBoolean = new Dictionary<string, string>() { { "0", "False" }, { "1", "True" } },
            DateTimeFormats = new Dictionary<string, string>() { { "0", "12H" }, { "1", "24H" }, { "4", "MMDDYY" }, { "5", "DDMMYY" }, { "6", "YYYYMMDD" } };
    }
    public class TimeDateDataTZ
    {
        [Newtonsoft.Json.JsonProperty("cur_timezone", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CurrentTimeZone { get; set; }
    }
}
