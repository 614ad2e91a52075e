using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    public class Ethernet : Ethernet_2_0_3
    {
        /// <summary>
        /// Private, so each class in the chain compares against its own CurrentVersion, never this
        /// one.
        /// </summary>
        private string CurrentVersion = "2.0.4";

        /// <summary>
        /// Versions at or above 2.0.4 pass through untouched. The check compares the versions
        /// part by part as numbers.
        /// </summary>
        public override JObject Upscale(JObject originalObject)
        {
            string originalVersion = (string)originalObject.SelectToken("Version");

            if (!string.IsNullOrEmpty(originalVersion) && originalVersion.Compare(this.CurrentVersion) >= 0)
                return originalObject;

            // Both objects come from the same base.Upscale output: old is read as Ethernet_2_0_3
            // for the checks below, and new_2_0_4 is the one edited and returned.
            Ethernet_2_0_3 old = JsonConvert.DeserializeObject<Ethernet_2_0_3>(base.Upscale(originalObject).ToString());
            Ethernet new_2_0_4 = JsonConvert.DeserializeObject<Ethernet>(base.Upscale(originalObject).ToString());

            if (old != null && old.Adapters != null && old.Adapters.Count > 0 && old.Adapters[0].IPv4 != null && old.Adapters[0].IPv4.StaticDns != null)
            {
                if (new_2_0_4.Adapters[0].IPv4.StaticDns.Count > 0 && new_2_0_4.Adapters[0].IPv4.StaticDns[0] == "0.0.0.0")
                        new_2_0_4.Adapters[0].IPv4.StaticDns[0] = "";

                if (new_2_0_4.Adapters[0].IPv4.StaticDns.Count > 1 && new_2_0_4.Adapters[0].IPv4.StaticDns[1] == "0.0.0.0")
                        new_2_0_4.Adapters[0].IPv4.StaticDns[1] = "";
            }


            if (old != null && old.Adapters != null && old.Adapters.Count > 1 && old.Adapters[1].IPv4 != null && old.Adapters[1].IPv4.StaticDns != null)
            {
                if (new_2_0_4.Adapters[1].IPv4.StaticDns.Count > 0 && new_2_0_4.Adapters[1].IPv4.StaticDns[0] == "0.0.0.0")
                        new_2_0_4.Adapters[1].IPv4.StaticDns[0] = "";

                if (new_2_0_4.Adapters[1].IPv4.StaticDns.Count > 1 && new_2_0_4.Adapters[1].IPv4.StaticDns[1] == "0.0.0.0")
                        new_2_0_4.Adapters[1].IPv4.StaticDns[1] = "";
            }

            // Nothing in the chain rewrites Version, so the returned JSON still carries the
            // incoming version string.
            return  JObject.Parse(JsonConvert.SerializeObject(new_2_0_4));
        }

        public override JObject Downscale(JObject originalObject)
        {
            string originalVersion = (string)originalObject.SelectToken("Version");

            if (!string.IsNullOrEmpty(originalVersion) && originalVersion.Compare(this.CurrentVersion) >= 0)
            {
                // Reading into Ethernet keeps only the properties the model declares, with
                // Newtonsoft's default handling of unknown members.
                var module = JsonConvert.DeserializeObject<Ethernet>(originalObject.ToString());
                if (module != null && module.Adapters != null && module.Adapters.Count > 0 && module.Adapters[0].IPv4 != null && module.Adapters[0].IPv4.StaticDns != null)
                {
                    if (module.Adapters[0].IPv4.StaticDns.Count > 0 && module.Adapters[0].IPv4.StaticDns[0] == "0.0.0.0")
                        module.Adapters[0].IPv4.StaticDns[0] = "";

                    if (module.Adapters[0].IPv4.StaticDns.Count > 1 && module.Adapters[0].IPv4.StaticDns[1] == "0.0.0.0")
                        module.Adapters[0].IPv4.StaticDns[1] = "";
                }

                if (module != null && module.Adapters != null && module.Adapters.Count > 1 && module.Adapters[1].IPv4 != null && module.Adapters[1].IPv4.StaticDns != null)
                {
                    if (module.Adapters[1].IPv4.StaticDns.Count > 0 && module.Adapters[1].IPv4.StaticDns[0] == "0.0.0.0")
                        module.Adapters[1].IPv4.StaticDns[0] = "";

                    if (module.Adapters[1].IPv4.StaticDns.Count > 1 && module.Adapters[1].IPv4.StaticDns[1] == "0.0.0.0")
                        module.Adapters[1].IPv4.StaticDns[1] = "";
                }



                return JObject.Parse(JsonConvert.SerializeObject(module));
            }

            return base.Downscale(originalObject);
        }
    }
}
