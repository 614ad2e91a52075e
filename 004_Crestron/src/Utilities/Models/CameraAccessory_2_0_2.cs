/*
 * Adds three optional occupant-count flags to the 2.0.1 camera accessory.
 */
using Crestron.Component.Models;
using Crestron.Utilities.Models.ObjectComponents.CameraAccessory;

namespace Crestron.Utilities.Models
{
    public class CameraAccessory_2_0_2 : CameraAccessory_2_0_1
    {
        public bool? OccupantCountEnabled { get; set; }
        public bool? OccupantCountConstant { get; set; }
        public bool? OccupantCountActive { get; set; }
        /// <summary>
        /// This field is private, so the CurrentVersion in CameraAccessory is a separate field and
        /// does not replace this one.
        /// </summary>
        private string CurrentVersion = "2.0.2";
    }
}
