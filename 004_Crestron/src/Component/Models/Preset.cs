using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Component.Models
{
    /// <summary>
    /// One speed dial entry. SFB_2_0_0.SanitizeDependencies clears Name, Number and Type when
    /// Enable is null or false, so these values survive only on enabled presets.
    /// </summary>
    public class Preset
    {
        /// <summary>
        /// Speed dial preset Enable
        /// 
        /// Note: This property is not part of the SFB SDK API
        /// </summary>
        public bool? Enable { get; set; }

        /// <summary>
        /// Name of the speed dial preset
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Phone number to dial
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Presence category 
        /// Valid values - Custom, Auto, Available, Away, Busy, DoNotDisturb, Offline, BeRightBack, InAMeeting, OnThePhone, OutOfOffice, 
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PresetType? Type { get; set; }
    }
}
