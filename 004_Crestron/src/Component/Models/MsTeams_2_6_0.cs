using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class MsTeams_2_6_0 : MsTeams_2_5_0
    {
        private string CurrentVersion = "2.6.0";

        [DeviceReadonly]
        public string CallStatus { get; set; }

        public override JObject Downscale(JObject originalObject)
        {
            var version = (string)originalObject.SelectToken("Version");
            // Example: "2.5.1" falls below "2.6.0", so MsTeams_2_5_0 round-trips it instead of
            // this type.
            if (!string.IsNullOrEmpty(version)
                && CompareVersions(version, CurrentVersion) >= 0)
            {
                var newObj = JsonConvert.DeserializeObject<MsTeams_2_6_0>(originalObject.ToString());

                return JObject.FromObject(newObj);
            }

            return base.Downscale(originalObject);
        }

        private static int CompareVersions(string left, string right)
        {
            var l = left.Split('.');
            var r = right.Split('.');
            for (var i = 0; i < l.Length || i < r.Length; i++)
            {
                var a = i < l.Length ? l[i] : "0";
                var b = i < r.Length ? r[i] : "0";
                int x, y;
                int c;
                if (int.TryParse(a, out x) && int.TryParse(b, out y))
                {
                    c = x.CompareTo(y);
                }
                else
                {
                    c = string.Compare(a, b);
                }
                if (c != 0)
                {
                    return c;
                }
            }
            return 0;
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            return base.SanitizeDependencies(originalObject);
        }
    }
}
