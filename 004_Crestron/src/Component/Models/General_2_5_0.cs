/*
 * Adds the flex-mode flag to the General settings at 2.5.0; its SanitizeDependencies adds no rule
 * and only runs the inherited one.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using static Crestron.Utilities.VersionComparison.CompareVersionsExtension;

namespace Crestron.Component.Models
{
    public class General_2_5_0 : General_2_3_0
    {
        private string CurrentVersion { get; set; } = "2.5.0";
        public bool? IsFlexModeEnabled { get; set; }

        public override void SanitizeDependencies()
        {
            base.SanitizeDependencies();
        }
    }
}
