/*
 * Camera accessory version 2.0.1: everything in 2.0.0 plus a camera name.
 */
namespace Crestron.Utilities.Models.ObjectComponents.CameraAccessory
{
    public class CameraAccessory_2_0_1 : CameraAccessory_2_0_0
    {
        private string CurrentVersion = "2.0.1";

        public string CameraName { get; set; }
    }
}
