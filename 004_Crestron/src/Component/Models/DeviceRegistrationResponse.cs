namespace Crestron.Component.Models
{
    /// <summary>
    /// Values returned by CynolorRegister for both Media and Ancillary Device Registration
    /// </summary>
    public class DeviceRegistrationResponse
    {

        /// <summary>
        /// Registration Status
        /// </summary>
        public enum DeviceRegistrationStatus
        {
            /// <summary>
            /// successful registration
            /// </summary>
            RegistrationSuccessful,

            /// <summary>
            /// throttle indication
            /// </summary>
            ThrottlingTimout,

            /// <summary>
            /// The device is blocked from connecting to the IoT Hub
            /// </summary>
            BlockedInIoTHub,

            /// <summary>
            /// bad mac
            /// </summary>
            BadMacID,

            /// <summary>
            /// general registration failure
            /// </summary>
            RegistrationFailed,

            /// <summary>
            /// bad firmware
            /// </summary>
            UnsupportedFW,

            /// <summary>
            /// bad device
            /// </summary>
            UnsupportedDevice,

            /// <summary>
            /// Members use default numbering from 0, so a response whose Status is never set reads
            /// as RegistrationSuccessful. Newtonsoft writes enums as numbers unless a converter is
            /// applied, so inserting or reordering members changes what clients receive. For
            /// example, FWListNotAvailable is 7 because seven members precede it. Add new values
            /// only after RegistrationPending to keep every existing number stable.
            /// </summary>
            FWListNotAvailable,    // FW List from FWMS  not available

            /// <summary>
            /// BadCid is 8, and Device_Invalid, Duplicate_Mac and RegistrationPending follow as 9,
            /// 10 and 11.
            /// </summary>
            BadCid,                // if CID is invalid 

            /// <summary>
            /// Reserved for internal use.
            /// </summary>
            Device_Invalid,        //Returned if region specific partition is not present           

            /// <summary>
            /// Reserved for internal use.
            /// </summary>
            Duplicate_Mac,         //Not Used Yet

            /// <summary>
            /// Device is registered and wait for CloudOwner to update status.
            /// Keep calling Api with subset of Macs/Serials Numbers.
            /// </summary>
            RegistrationPending
        }

        /// <summary>
        /// Gets or sets the long string used as an ID to identify the individual
        /// device throughout the system
        /// </summary>
        public string Cid { get; set; }

        /// <summary>
        /// Gets or sets the Azure Blob Storage key display name (not the actual
        /// base64 string for connecting)
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets contains the database reference to usage reporting device
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [owned] if the device is only owned by the current api key and
        /// requires a roll-up claim process  // DEPRECATED
        /// </summary>
        public bool Owned { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is enabled for communication.
        /// </summary>
        public bool? Enabled { get; set; }

        /// <summary>
        /// Gets or sets a value with the reason the device might be disabled.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Gets or sets region specific values for device registration
        /// </summary>
        public int? HttpsRegistrationRetryInterval { get; set; }
        /// <summary>
        /// Gets or sets region specific values for device registration
        /// </summary>
        public int? IoTHeartbeatInterval { get; set; }

        /// <summary>
        /// Gets or sets the status -   //MWCLOUD-1559  Device Registration Response should have a flag to call it again
        /// </summary>
        public DeviceRegistrationStatus Status { get; set; }


        /// <summary>
        /// Gets or sets locationId -   //MWCLOUD-1597
        /// </summary>
        public string LocationApiKey { get; set; }

        /// <summary>
        /// Gets or sets packet count before bursts are aggregated - MWCLOUD-1660
        /// </summary>
        public int? NumberOfPacketsPerMinuteBeforeAggregation { get; set; }

        /// <summary>
        /// Gets or sets packet aggregation - MWCLOUD-1660
        /// </summary>
        public int? PacketTransmissionIntervalSecondsInAggregationMode { get; set; }

        /// <summary>
        /// Gets or sets IoT Heartbeat Extended Interval sent to a media device in aggregation mode - MWCLOUD-1661
        /// </summary>
        public int? ExtendedIoTHeartbeatInterval { get; set; }

    }
}
