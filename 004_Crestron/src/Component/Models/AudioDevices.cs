using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Azure.Documents;

namespace Crestron.Component.Models
{
    /// <summary>
    /// A enables the control points of devices, including TSW, TS and QM.
    /// </summary>
    public class AudioDevices : AudioDevices_2_0_0
    {
        public SFB SFB { get; set; }

        /// <summary>
        /// Has to be overriden to all deps classes will also be called.
        /// </summary>
        public override void SanitizeDependencies()
        {
            // Inherited rules run first, then the SFB section's own; a null SFB is skipped.
            base.SanitizeDependencies();
            if (SFB != null) SFB.SanitizeDependencies();
        }
    }
}
