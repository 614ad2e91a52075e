using System;
using Crestron.Component.Models;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    ///     Room service applications.
    /// </summary>
    public class ThirdPartyApplications_2_0_0 : DevicePropertyDocument
    {
        private string CurrentVersion = "2.0.0";

        #region Methods

        /// <summary>
        /// Floor of the downscale chain. It keeps only the properties this type declares or
        /// inherits, whatever the Version holds.
        /// </summary>
        public virtual JObject Downscale(JObject originalObject)
        {
            var result = JsonConvert.DeserializeObject<ThirdPartyApplications_2_0_0>(originalObject.ToString());
            return JObject.FromObject(result);
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Properties used for zoom settings.
        /// </summary>
        public ZoomRoom ZoomRoom { get; set; }

        #endregion
    }
}
