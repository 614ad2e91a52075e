/*
 * Describes the host's network setup as JSON: a host name plus a list of adapter records, each
 * adapter holding its settings as strings. Null values are left out, so an adapter whose
 * DefaultRouter is null has no DefaultRouter key at all.
 */
using System.Collections.Generic;
using System.Management.Automation;
using Newtonsoft.Json;

namespace FlexInfoTool
{
    public class JsonNetworkAdapterInfo
    {
        [JsonProperty("Description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        /// <summary>
        /// A string rather than a bool, so it carries whatever text the caller supplied.
        /// </summary>
        [JsonProperty("DHCPEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public string DHCPEnabled { get; set; }

        [JsonProperty("IPAddress", NullValueHandling = NullValueHandling.Ignore)]
        public string IPAddress { get; set; }

        [JsonProperty("IPMask", NullValueHandling = NullValueHandling.Ignore)]
        public string IPMask { get; set; }

        [JsonProperty("DefaultRouter", NullValueHandling = NullValueHandling.Ignore)]
        public string DefaultRouter { get; set; }

        [JsonProperty("MacAddress", NullValueHandling = NullValueHandling.Ignore)]
        public string MacAddress { get; set; }
    }

    public class JsonNetworkInfo
    {
        [JsonProperty("Hostname", NullValueHandling = NullValueHandling.Ignore)]
        public string Hostname { get; set; }

        [JsonProperty("NetworkAdapters", NullValueHandling = NullValueHandling.Ignore)]
        public List<JsonNetworkAdapterInfo> NetworkAdapterInfo { get; set; }
    }
}
