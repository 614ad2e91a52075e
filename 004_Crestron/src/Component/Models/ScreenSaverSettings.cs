/*
 * Defines four plain setting groups for a screen saver: text colors, temperature display, header
 * text, and general media such as logo, background and video URLs. They hold data only, with
 * colors, scales, fonts and justification kept as strings. ScreenSaver_2_0_0 uses them as its
 * nested sections.
 */
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class ColorSettings
    {   
        public string TextColor { get; set; }

        public string TextOutlineColor { get; set; }
    }
    
    public class TemperatureSettings
    {
        public string TemperatureScale { get; set; }

        /// <summary>
        /// Indoor and outdoor readings have separate nullable switches, so either one can be shown
        /// alone.
        /// </summary>
        public bool? IsIndoorTemperatureEnabled { get; set; }

        public bool? IsOutdoorTemperatureEnabled { get; set; }
    }
    
    public class TextSettings
    {
        public string TextFontface { get; set; }

        public string HeaderTextLine1 { get; set; }

        public string HeaderTextLine2 { get; set; }

        public string HeaderTextJustification { get; set; }

        public string HeaderTextBidirectional { get; set; }
    }
    
    public class GeneralSettings
    {
        public string LogoUrl { get; set; }

        public string BackgroundImageUrl { get; set; }

        public string VideoUrl { get; set; }

        public string LogoSettings { get; set; }
    }
}
