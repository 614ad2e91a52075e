/*
 * Camera accessory data for version 2.0.0. The private CurrentVersion field is not visible to
 * subclasses, so they declare their own.
 */
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.CameraAccessory
{
	public class CameraAccessory_2_0_0 : DevicePropertyDocument
{
        private string CurrentVersion = "2.0.0";

        public string SerialNumber { get; set; }

        public string CameraVersion { get; set; }

        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Nullable, so an absent count differs from zero occupants.
        /// </summary>
        public int? RoomOccupantCount { get; set; }

        public string UpgradeStatus { get; set; }

        public bool? IsGeniusFramingEnabled { get; set; }
    }
}
