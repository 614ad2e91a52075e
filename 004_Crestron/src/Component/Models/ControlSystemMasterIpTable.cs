namespace Crestron.Component.Models
{
    /// <summary>
    /// Describes Master Control System IP Table IP Table ID. Applicable to Slave Control Systems only.
    /// </summary>
    public class ControlSystemMasterIpTable
    {
        /// <summary>
        /// Gets the IP ID of the device.
        /// </summary>
        public string IpId { get; set; }

        /// <summary>
        /// Gets the IP address of the device.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets the slave mode status of the device.
        /// </summary>
        public string SlaveModeStatus { get; set; }

        /// <summary>
        /// Gets the flag indicating whether the slave mode is active or not.
        /// </summary>
        public bool? IsSlaveModeActive { get; set; }

        /// <summary>
        /// Gets the flag indicating whether the device is in slave mode or not.
        /// </summary>
        public bool? IsInSlaveMode { get; set; }

        /// <summary>
        /// Gets the device in slave mode.
        /// </summary>
        public bool? InSLaveMode { get; set; }

        /// <summary>
        /// Santinitze IP Table JObject data to meet expected response.
        /// </summary>
        public virtual void SanitizeDependencies()
        {
            // IpId and Address are kept only while IsSlaveModeActive is true. Null or false clears
            // both. IsInSlaveMode and InSLaveMode play no part in this rule.
            if (IsSlaveModeActive == null || IsSlaveModeActive == false)
            {
                IpId = null;
                Address = null;
            }
        }
    }
}
