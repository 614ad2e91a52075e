/*
 * Newest system clock document, tagged 2.1.1, adding NTP settings and a time zone string to
 * SystemClock_2_0_2. NTP servers sit in a string-keyed GenericDictionary, and the AssigningKeys
 * extension copies each key into that entry's read-only ServerId. Downscale reshapes documents at
 * 2.1.1 or later.
 */
using System.Collections.Generic;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class SystemClock : SystemClock_2_0_2
    {
        private string CurrentVersion = "2.1.1";

        public string DummyVariable { get; set; }

        public Ntp Ntp { get; set; }

        public string TimeZoneString { get; set; }

        /// <summary>
        /// Not an override and has no base fallback: an absent, empty or lower Version, such as
        /// "2.0.2", returns the very same JObject unchanged.
        /// </summary>
        public JObject Downscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version)
                && version.Compare(CurrentVersion) >= 0)
            {
                var newObj =
                    JsonConvert.DeserializeObject<SystemClock>(originalObject.ToString());

                return JObject.FromObject(newObj);
            }

            return originalObject;
        }
    }

    public class Ntp
    {
        public bool? IsEnabled { get; set; }
        public bool? ForceSynchronizationNow { get; set; }

        public List<string> ServersCurrentKeyList { get; set; }

        public GenericDictionary<string, Servers> Servers { get; set; }
    }

    public class Servers : GenericDictionaryEntry
    {
        [DeviceReadonly]
        public string ServerId { get; set; }

        public string Address { get; set; }

        public int? Port { get; set; }

        public string AuthMethod { get; set; }

        [Encrypt, Password]
        public string AuthKey { get; set; }

        public int? AuthKeyId { get; set; }
    }

    internal static class SystemClockExtensions
    {
        /// <summary>
        /// Does nothing when the clock, Ntp or Servers is null, and returns the same instance so
        /// calls can be chained. Example: key "srv1" sets that entry's ServerId to "srv1".
        /// </summary>
        public static SystemClock AssigningKeys(this SystemClock systemClock)
        {
            if (systemClock?.Ntp?.Servers != null)
            {
                foreach (var server in systemClock.Ntp.Servers)
                    server.Value.ServerId = server.Key;
            }

            return systemClock;
        }
    }
}
