/*
 * Database document for an occupancy sensor: occupancy state, timeout and LED options, plus PIR
 * and ultrasonic settings from Pir and Ultrasonic.
 */
using System;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    ///  <summary>
    ///  Model for device property OccupancySensor
    ///  </summary>
    [DatabaseDocument]
    public class OccupancySensor : DevicePropertyDocument
    {
        #region OccupancySensor

        public bool? IsRoomOccupied { get; set; }
        /// <summary>
        /// Only this timestamp is marked DeviceReadonly; IsRoomOccupied above is not.
        /// </summary>
        [DeviceReadonly]
        public DateTime? OccupiedSince { get; set; }
        public int? TimeoutSeconds { get; set; }
        public bool? IsLedFlashEnabled { get; set; }
        public bool? IsShortTimeoutEnabled { get; set; }
        public bool? IsSingleSensorDeterminingOccupancy { get; set; }
        public Pir Pir { get; set; }
        public Ultrasonic Ultrasonic { get; set; }

        #endregion
    }
}
