/*
 * Describes the output side of an endpoint: its Id, an optional Scaler and a dictionary of
 * AvioV2OutputPort entries. AvioV2Output.SanitizeDependencies passes in the OutputInfo JSON. Here
 * each port goes through its own SanitizeDependencies, which cleans the port's Digital block, and
 * the rebuilt Ports object is written back into the same JObject.
 */
using System;
using System.Collections.Generic;

using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    public class OutputInfo
    {
        /// <summary>
        /// The unique ID of the input endpoint
        /// </summary>
        [DeviceReadonly]
        public string Id { get; set; }

        /// <summary>
        /// A sub object within endpoints that support scalers.
        /// </summary>
        public Scaler Scaler { get; set; }

        public GenericDictionary<string, AvioV2OutputPort> Ports { get; set; }

        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            JToken portsToken = originalObject.SelectToken("Ports");
            // If Ports is missing or explicitly null, the object is returned untouched.
            if (portsToken != null && portsToken.Type != JTokenType.Null)
            {
                GenericDictionary<string, AvioV2OutputPort> portsObject = JsonConvert.DeserializeObject<GenericDictionary<string, AvioV2OutputPort>>(portsToken.ToString());
                GenericDictionary<string, AvioV2OutputPort> cleanPorts = new GenericDictionary<string, AvioV2OutputPort>();

                foreach (KeyValuePair<string, AvioV2OutputPort> port in portsObject)
                {
                    string value = JsonConvert.SerializeObject(port.Value);
                    // Cleaning runs on JSON re-serialized from the typed port, not on the original
                    // token. For example, a port whose Digital.IsOutputDisabled is true comes back
                    // with IsBlankingEnabled and HdcpTransmitterMode set to null.
                    JObject cleanPort = port.Value.SanitizeDependencies(JObject.Parse(value.ToString()));
                    cleanPorts[port.Key] = cleanPort.ToObject<AvioV2OutputPort>();
                }

                // The whole Ports value is replaced, so its keys and order now follow cleanPorts.
                var collection = JObject.FromObject(cleanPorts);
                originalObject["Ports"] = collection;
            }

            return originalObject;
        }
    }
}
