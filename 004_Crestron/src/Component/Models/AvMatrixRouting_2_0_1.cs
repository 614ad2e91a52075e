using System.Collections.Generic;

using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Oldest routing shape, which ends the Downscale chain.
    /// </summary>
    public class AvMatrixRouting_2_0_1 : DevicePropertyDocument
    {
        // Current version
        private readonly string CurrentVersion = "2.0.1";

        /// <summary>
        /// Routes at schema 2.0.1, keyed by string.
        /// </summary>
        public Dictionary<string, AvMatrixRoute_2_0_1> Routes { get; set; }

        /// <summary>
        /// Downscale the object to the current version
        /// While downscale, previous version attributes should add to the object
        /// </summary>
        /// <param name="originalObject"></param>
        public virtual JObject Downscale(JObject originalObject)
        {
            // No version check here. Any document reaching this point, even one with no Version,
            // is read as the 2.0.1 shape. The result holds only what this type and its base
            // serialize.
            AvMatrixRouting_2_0_1 obj = JsonConvert.DeserializeObject<AvMatrixRouting_2_0_1>(originalObject.ToString());
            return JObject.FromObject(obj);
        }
    }
}
