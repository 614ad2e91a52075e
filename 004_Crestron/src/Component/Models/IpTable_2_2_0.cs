/*
 * Newest IP table model: credentials plus a string-keyed dictionary of client entries, with a
 * version-gated Upscale and an unconditional Downscale. Each Upscale in the IpTable chain tests
 * the stored Version against its own level, then either rebuilds the JSON as its own type or
 * defers to the base.
 */
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    ///  <summary xml:lang="de">
    ///  Model for device property IpTable
    ///  </summary>
    public class IpTable_2_2_0 : IpTable_2_1_4
    {
        // Variables
        ///  <summary>
        ///  Gets or sets Username  
        ///  </summary>
        public string Username {get;set;}
        /// <summary>
        /// Marked Encrypt and Password; nothing in this class reads those attributes.
        /// </summary>
        [Encrypt]
        [Password]
        ///  <summary>
        ///  Gets or sets Password  
        ///  </summary>
        public string Password {get;set;}

        ///  <summary>
        ///  Gets or sets Entries  
        ///  </summary>
        public GenericDictionary<string, ClientIpTableEntry> Entries {get;set;}

        #region Upscale
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");

            // Documents below "2.2.0" go to IpTable_2_1_4, which declares no Username, Password or
            // Entries.
            if(!string.IsNullOrEmpty(version) && !(version.Compare(CurrentVersion) < 0))
            {
                // do Nothing
                IpTable_2_2_0 response = JsonConvert.DeserializeObject<IpTable_2_2_0>(originalObject.ToString());
                return JObject.FromObject(response);
            }
            else
            {
                return base.Upscale(originalObject);
            }
        }
        #endregion
        
        #region Downscale
        /// <summary>
        /// Ignores Version and always reshapes the JSON to this type's properties.
        /// </summary>
        public virtual JObject Downscale(JObject originalObject)
        {
            IpTable_2_2_0 response = JsonConvert.DeserializeObject<IpTable_2_2_0>(originalObject.ToString());
            return JObject.FromObject(response);
        }
        #endregion

        #region Version Control

        string CurrentVersion = "2.2.0";
        #endregion
    }
}
