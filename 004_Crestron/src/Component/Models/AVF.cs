using Crestron.Component.Models;
using Crestron.Utilities.Models.ObjectComponents.FeatureConfig;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Groups the installed service version with its auto-update settings. AvfAutoUpdate may be
    /// null.
    /// </summary>
    public class Avf
    {
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Version of AVF service installed on the device.
        /// </summary>
        public string AvfVersion { get; set; }

        public AvfAutoUpdate AvfAutoUpdate { get; set; }
    }
}
