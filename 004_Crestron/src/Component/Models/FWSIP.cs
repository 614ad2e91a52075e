/*
 * Newest SIP model adds VLAN, LLDP and outbound proxy port fields on top of FWSIP_2_1_3. Upscale
 * and Downscale round-trip a JObject through this type, so the result carries exactly this class's
 * property set. Downscale hands older versions to the base chain. SanitizeDependencies edits the
 * JObject in place and lets each base level clear its own fields first.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the class used to encapsulate the room SIP information.
    /// </summary>
    [DatabaseDocument()]
    public class FWSIP : FWSIP_2_1_3
    {
        /// <summary>
        /// Compared against the document's Version in Downscale; it is separate from the same-named
        /// private field in each base class.
        /// </summary>
        private string CurrentVersion = "2.1.4";

        // VlanMethod
        public string VlanMethod { get; set; }

        // LLDP SIP VLAN information        
        [DeviceReadonly]
        public uint? LLDPSipVlanId { get; set; }
        [DeviceReadonly]
        public uint? LLDPSipVlanPriority { get; set; }
        [DeviceReadonly]
        public uint? LLDPSipQos { get; set; }

        // LLDP Voice VLAN information
        [DeviceReadonly]
        public uint? LLDPVoiceVlanId { get; set; }
        [DeviceReadonly]
        public uint? LLDPVoiceVlanPriority { get; set; }
        [DeviceReadonly]
        public uint? LLDPVoiceQos { get; set; }

        // Static Voice VLAN information
        public uint? StaticVoiceVlanId { get; set; }
        public uint? StaticVoiceVlanPriority { get; set; }
        public uint? StaticVoiceQos { get; set; }

        // Static SIP VLAN information
        public uint? StaticSipVlanId { get; set; }
        public uint? StaticSipVlanPriority { get; set; }
        public uint? StaticSipQos { get; set; }

        // OutBoundProxyPortPort
        public uint? OutBoundProxyPortPort { get; set; }

        [DeviceReadonly]
        public string VlanIpAddress { get; set; }



        public JObject Upscale(JObject originalObject)
        {
            // Round-tripping through FWSIP drops properties this model does not declare and writes
            // the ones that are missing as null.
            var result = JsonConvert.DeserializeObject<FWSIP>(originalObject.ToString());
            return JObject.FromObject(result);
        }

        public override JObject Downscale(JObject originalObject)
        {
            var versionToken = (string)originalObject.SelectToken("Version");
            // A missing or empty Version skips the comparison and goes straight to base.Downscale.
            if (!String.IsNullOrEmpty(versionToken) && versionToken.Compare(CurrentVersion) >= 0)
            {
                var result = JsonConvert.DeserializeObject<FWSIP>(originalObject.ToString());
                return JObject.FromObject(result);
            }
            else
                return base.Downscale(originalObject);
        }

        public override JObject SanitizeDependencies(JObject originalObject)
        {
            var token = originalObject.SelectToken("IsEnabled");

            // True when IsEnabled is absent, is JSON null, or reads "false" after ToLower, so a
            // JSON false (whose ToString is "False") also matches. The null test short-circuits,
            // so ToString is never called on a missing token.
            if (!(token != null && token.Type != JTokenType.Null)
                || token.ToString().ToLower() == "false")
            {
                // Base levels clear their own dependent fields first, and then this level nulls
                // its additions.
                originalObject = base.SanitizeDependencies(originalObject);
                originalObject["OutBoundProxyPortPort"] = null;
                originalObject["VlanMethod"] = null;
                originalObject["StaticVoiceVlanId"] = null;
                originalObject["StaticVoiceVlanPriority"] = null;
            }               
            else
            {
                token = originalObject.SelectToken("VlanMethod");
                // While SIP is enabled, the static voice VLAN values are kept only when a
                // VlanMethod is present.
                if(token == null || token.Type == JTokenType.Null)
                {
                    originalObject["StaticVoiceVlanId"] = null;
                    originalObject["StaticVoiceVlanPriority"] = null;
                }
            }

            return originalObject;
        }
    }
}
