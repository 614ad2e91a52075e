/*
 * Adds an encryption flag and an Upscale step that handles documents at 2.0.1 or newer itself and
 * passes older ones down to IpTable_2_0_0.
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    public class IpTable_2_0_1 : IpTable_2_0_0
    {
        public bool? EncryptConnection { get; set; }

        #region Upscale
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");

            // A missing or empty Version always goes to the base; for example, "2.0.0", if Compare
            // ranks it below "2.0.1", is rebuilt as IpTable_2_0_0.
            if(!string.IsNullOrEmpty(version) && !(version.Compare(CurrentVersion) < 0))
            {
                IpTable_2_0_1 response = JsonConvert.DeserializeObject<IpTable_2_0_1>(originalObject.ToString());
                return JObject.FromObject(response);
            }
            else
            {
                return base.Upscale(originalObject);
            }
        }
        #endregion

        #region Version Control

        /// <summary>
        /// Private, so Upscale here compares against "2.0.1" and not against a subclass's value.
        /// </summary>
        string CurrentVersion = "2.0.1";
        #endregion
    }
}
