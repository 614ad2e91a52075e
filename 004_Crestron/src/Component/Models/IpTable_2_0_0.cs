/*
 * Oldest IP table model and the end of the Upscale chain that the later IpTable versions fall back
 * to.
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class IpTable_2_0_0 : DevicePropertyDocument
    {
        #region Upscale
        /// <summary>
        /// Round-trips the JSON through this type, with no version check.
        /// </summary>
        public virtual JObject Upscale(JObject originalObject)
        {
            IpTable_2_0_0 response = JsonConvert.DeserializeObject<IpTable_2_0_0>(originalObject.ToString());
            return JObject.FromObject(response);
        }
        #endregion

        #region Version Control

        string CurrentVersion = "2.0.0";
        #endregion
    }
}
