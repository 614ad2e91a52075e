/*
 * Extends the 2.0.2 camera accessory with optional auto-zoom mode and speed values.
 */
namespace Crestron.Utilities.Models
{
    public class CameraAccessory : CameraAccessory_2_0_2
    {
        public ushort? AutoZoomMode { get; set; }
        public ushort? AutoZoomSpeed { get; set; }
        private string CurrentVersion = "2.0.3";
    }
}
