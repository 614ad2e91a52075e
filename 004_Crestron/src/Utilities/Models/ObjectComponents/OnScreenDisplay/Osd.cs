/*
 * Holds on-screen display settings as a device property document: an enabled flag, placement by a
 * location name or an X/Y position, and text with font and transparency values.
 */
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.OnScreenDisplay
{
    public class Osd : DevicePropertyDocument
    {
        public bool? IsEnabled { get; set; }

        public string Location { get; set; }

        public int? XPosition { get; set; }

        public int? YPosition { get; set; }

        public int? BackgroundTransparency { get; set; }

        public int? FontFace { get; set; }

        public int? FontDecoration { get; set; }

        public int? FontSize { get; set; }

        public string Text { get; set; }

        public string FontColor { get; set; }
    }
}
