using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class Ethernet_2_0_3 : Ethernet_2_0_2
    {
        private string CurrentVersion = "2.0.3";

        public override JObject Upscale(JObject originalObject)
        {
            string originalVersion = (string)originalObject.SelectToken("Version");

            if ((originalVersion != null) && originalVersion.Equals(this.CurrentVersion))
                return originalObject;

            Ethernet_2_0_3 module = JsonConvert.DeserializeObject<Ethernet_2_0_3>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(module));

        }

        public override JObject Downscale(JObject originalObject)
        {
            string originalVersion = (string)originalObject.SelectToken("Version");

            Ethernet_2_0_3 sourceModule = null;

            // With no Version token, sourceModule stays null and the input is returned unchanged,
            // skipping the DNS rewrite.
            if (originalVersion != null)
            {
                // Any other version string first passes through Ethernet_2_0_2.Downscale, which
                // returns it as is, and is then read into this class.
                if (!originalVersion.Equals(this.CurrentVersion))
                    sourceModule = JsonConvert.DeserializeObject<Ethernet_2_0_3>(base.Downscale(originalObject).ToString());
                else
                    sourceModule = JsonConvert.DeserializeObject<Ethernet_2_0_3>(originalObject.ToString());
            }

            if (sourceModule != null)
            {
                if (sourceModule != null && sourceModule.Adapters != null && sourceModule.Adapters.Count > 0 && sourceModule.Adapters[0].IPv4 != null && sourceModule.Adapters[0].IPv4.StaticDns != null)
                {
                    if (sourceModule.Adapters[0].IPv4.StaticDns.Count > 0 && sourceModule.Adapters[0].IPv4.StaticDns[0] == "")
                        sourceModule.Adapters[0].IPv4.StaticDns[0] = "0.0.0.0";

                    if (sourceModule.Adapters[0].IPv4.StaticDns.Count > 1 && sourceModule.Adapters[0].IPv4.StaticDns[1] == "")
                        sourceModule.Adapters[0].IPv4.StaticDns[1] = "0.0.0.0";
                }

                if (sourceModule != null && sourceModule.Adapters != null && sourceModule.Adapters.Count > 1 && sourceModule.Adapters[1].IPv4 != null && sourceModule.Adapters[1].IPv4.StaticDns != null)
                {
                    if (sourceModule.Adapters[1].IPv4.StaticDns.Count > 0 && sourceModule.Adapters[1].IPv4.StaticDns[0] == "")
                        sourceModule.Adapters[1].IPv4.StaticDns[0] = "0.0.0.0";

                    if (sourceModule.Adapters[1].IPv4.StaticDns.Count > 1 && sourceModule.Adapters[1].IPv4.StaticDns[1] == "")
                        sourceModule.Adapters[1].IPv4.StaticDns[1] = "0.0.0.0";
                }

                // JObject.FromObject uses the default serializer, so null properties of
                // sourceModule are written out as JSON null.
                return JObject.FromObject(sourceModule);
            }

            return originalObject;
        }
    }
}
