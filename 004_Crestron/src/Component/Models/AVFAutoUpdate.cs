using Crestron.Component.Models;
using Crestron.Utilities.Models.ObjectComponents.FeatureConfig;
using Crestron.Utilities.Models.ObjectComponents.FeatureConfig.AutoUpdateSchedule;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Every member is nullable or a reference type, so a partial document can leave any of them
    /// null.
    /// </summary>
    public class AvfAutoUpdate
    {
        /// <summary>
        /// Switch between on and off to enable/disable the auto update of device firmware.
        /// </summary>
        public bool? IsAutoUpdateEnabled { get; set; }

        public bool? InstallNow { get; set; }

        /// <summary>
        /// Manifest used to perform the auto update
        /// </summary>
        public string AutoUpdateManifestURL { get; set; }

        public AutoUpdateSchedule AutoUpdateSchedule { get; set; }
        public bool? IsAVFUpdateAvailable { get; set; }

        public string AvfReleaseNotesURL { get; set; }

        /// <summary>
        /// Status is a bare integer, and this model defines no named states for it.
        /// </summary>
        public int? AvfAutoUpdateStatus { get; set; }

       
    }
}
