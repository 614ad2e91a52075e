using System.ComponentModel;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents ZoomRoom settings
    /// </summary>
    public class ZoomRoom : ObjectVersion
    {
        /// <summary>
        /// Gets or sets IsEnabled
        /// </summary>
        public bool? IsEnabled { get; set; }
        /// <summary>
        /// Gets or sets UltrasonicVolumePercent
        /// </summary>
        public int? UltrasonicVolumePercent { get; set; }
    }
}
