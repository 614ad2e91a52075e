/*
 * Stored device operation document. Reboot, restore, reset, standby and setup commands are
 * nullable flags; firmware upgrade, logs, project upload and EDID saving are string requests;
 * upgrade status and progress are also kept here.
 */
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.DeviceOperations
{
    [DatabaseDocument]
    public class DeviceOperations : DevicePropertyDocument
    {
        public string FirmwareUpgrade { get; set; }
        public string FirmwareUpgradeType { get; set; }
        public string FirmwareUpgradePath { get; set; }
        public string GetXpanel { get; set; }

        public bool? Reboot { get; set; }

        public bool? Restore { get; set; }

        public bool? Reset { get; set; }

        public bool? RestartWebserver { get; set; }

        public bool? EnterSetup { get; set; }

        public bool? EnterStandby { get; set; }

        public bool? ExitStandby { get; set; }
        public string GenerateLogs { get; set; }

        public string ProjectType { get; set; }
        public string UploadProject { get; set; }

        public string UpgradeStatus { get; set; }
        /// <summary>
        /// Unsigned and nullable; nothing here limits it to the range 0 through 100.
        /// </summary>
        public uint? ProgressPercentage { get; set; }
        public SystemUpgradeObject SystemUpgrade { get; set; }

        public string SaveEdidFile { get; set; }
    }

    /// <summary>
    /// Wraps one optional waiting time for a system upgrade; its unit is not stated.
    /// </summary>
    public class SystemUpgradeObject
    {
        public uint? TotalWaitingTime { get; set; }
    }
}
