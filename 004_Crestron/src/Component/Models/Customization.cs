/*
 * Holds display customization settings as nullable or string values, so a setting missing from the
 * JSON stays null instead of taking a default.
 */
namespace Crestron.Component.Models
{    
    public class Customization
    {        
        public string BidirectionalLanguageFlow { get; set; }

        public int? IdleTimeoutMinutes { get; set; }

        public string ProjectTheme { get; set; }

        public string ScreenLayout { get; set; }

        public string ProjectIconUrl { get; set; }

        public string StyleOverrideUrl { get; set; }

        public bool? LEDReservedColorForCheckIn { get; set; }

        public bool? DisableIdleScreen { get; set; }
    }
}
