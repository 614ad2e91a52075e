/*
 * Connection settings whose SanitizeDependencies nulls the dependent fields when their enable flag
 * is not true, so disabled groups carry no leftover values.
 */
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    public class FusionSetup
    {
        public bool? FusionEnabled { get; set; }

        [CaseSensitive]
        public string RoomName { get; set; }

        public bool? EnableTLS { get; set; }

        public uint? Port { get; set; }

        public int? IpId { get; set; }

        public bool? CloudUrlEnabled { get; set; }

        public string CloudUrl { get; set; }

        public string IPHostName { get; set; }

        public bool? ReportAirMediaAssetOnly { get; set; }

        public void SanitizeDependencies()
        {
            // Null counts as disabled. FusionEnabled and CloudUrlEnabled are themselves never
            // cleared, and the two groups are checked independently.
            if (FusionEnabled == null || FusionEnabled == false)
            {
                this.RoomName = null;
                this.EnableTLS = null;
                this.Port = null;
                this.IpId = null;
            }

            if (CloudUrlEnabled == null || CloudUrlEnabled == false)
            {
                this.CloudUrl = null;
                this.IPHostName = null;
            }
        }
    }
}
