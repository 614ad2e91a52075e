/*
 * Marked DatabaseDocument, it holds the settings and status of a director connection, all as
 * strings, IsEnabled included. SanitizeDependencies clears every connection detail in the JSON
 * unless IsEnabled says otherwise, then returns the same object.
 */
using System;
using System.Net.Http;

using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Client;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Crestron.Utilities;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class XioDirector : DevicePropertyDocument
    {
        public string IsEnabled { get; set; }
        public string Url { get; set; }
        public string ConnectionStatus { get; set; }
        public string HostName { get; set; }
        public string IpAddress { get; set; }
        public string DomainName { get; set; }
        public string DomainNumber { get; set; }
        public string DomainSlotNumber { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken disableToken = originalObject.SelectToken("IsEnabled");
            // Only a missing IsEnabled, a JSON null or the text false in any case clears; a JSON
            // boolean false prints as "False", so ToLower matches it too, while other text such as
            // "0" keeps the details.
            if (disableToken == null || disableToken.Type == JTokenType.Null || disableToken.ToString().ToLower() == "false")
            {
                // Each null is written as a value rather than a removal, so the keys stay in the
                // returned object.
                originalObject["Url"] = null;
                originalObject["ConnectionStatus"] = null;
                originalObject["HostName"] = null;
                originalObject["IpAddress"] = null;
                originalObject["DomainName"] = null;
                originalObject["DomainNumber"] = null;
                originalObject["DomainSlotNumber"] = null;
            }

            return originalObject;
        }
    }
}
