using System;

using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// One output entry. Only OutputInfo takes part in dependency sanitizing.
    /// </summary>
    public class AvioV2Output : GenericDictionaryEntry
    {
        [DeviceReadonly]
        public string Id { get; set; }

        public string UserSpecifiedName { get; set; }

        [DeviceReadonly]
        public string FriendlyName { get; set; }

        /// <summary>
        /// A sub object used to determine the capabilities supported by an endpoint.
        /// </summary>
        [DeviceReadonly]
        public Capabilities Capabilities { get; set; }

        /// <summary>
        /// A sub object used to define the input settings of an endpoint. Each endpoint can have zero or one scaler and
        /// zero or many input ports.
        /// </summary>
        public OutputInfo OutputInfo { get; set; }

        /// <summary>
        /// A missing or JSON-null OutputInfo is left untouched. The same JObject is changed in
        /// place and returned.
        /// </summary>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            JToken outputInfoToken = originalObject.SelectToken("OutputInfo");
            if (outputInfoToken != null && outputInfoToken.Type != JTokenType.Null)
            {
                // The typed instance is only used to reach the virtual sanitizer. The JSON that
                // gets cleaned is built from the token itself.
                OutputInfo outputInfoObj = JsonConvert.DeserializeObject<OutputInfo>(outputInfoToken.ToString());
                JObject cleanOutputInfoObj = outputInfoObj.SanitizeDependencies(JObject.FromObject(outputInfoToken));
                originalObject["OutputInfo"] = cleanOutputInfoObj;
            }

            return originalObject;
        }
    }
}
