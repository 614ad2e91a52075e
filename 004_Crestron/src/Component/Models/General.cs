/*
 * Extends General_2_5_0 with occupancy and video-sync power settings. Its SanitizeDependencies
 * runs the base cleanup first, then drops OccupancyPowerSettings when PowerControlOptions is null.
 */
namespace Crestron.Component.Models
{
    public class General : General_2_5_0
    {
        private string CurrentVersion = "2.2.0";

        public OccupancyPowerSettings OccupancyPowerSettings { get; set; }

        public VideoSyncPowerSettings VideoSyncPowerSettings { get; set; }

        public override void SanitizeDependencies()
        {
            base.SanitizeDependencies();

            // VideoSyncPowerSettings is kept in every case, and an empty PowerControlOptions
            // string does not count as null.
            if (PowerControlOptions == null)
            {
                this.OccupancyPowerSettings = null;
            }
        }
    }

    public class OccupancyPowerSettings
    {
        public bool? PowerOffEnable { get; set; }

        public bool? PowerOnEnable { get; set; }
    }

    public class VideoSyncPowerSettings
    {
        public bool? PowerOffEnable { get; set; }

        public bool? PowerOnEnable { get; set; }

        public ushort? PowerOffTimeoutMinutes { get; set; }
    }
}
