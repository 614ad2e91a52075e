/*
 * Skype for Business settings at version 2.3.0 add DisplayExtension to SFB_2_0_0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    public class SFB : SFB_2_0_0
    {
        private string CurrentVersion = "2.3.0";

        /// <summary>
        /// Sip address of the device display
        /// </summary>
        [CaseSensitive]
        public string DisplayExtension { get; set; }


        public override void SanitizeDependencies()
        {
            // The base runs first and clears credentials and disabled presets; DisplayExtension is
            // then cleared under the same Enable test.
            base.SanitizeDependencies();

            if(Enable == null || !Enable.Value)
            {
                DisplayExtension = null;
            }
        }
    }
}
