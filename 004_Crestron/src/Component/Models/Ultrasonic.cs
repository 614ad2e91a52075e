/*
 * Ultrasonic sensor settings nested in OccupancySensor: two sensitivity strings and enable flags
 * for two sensors.
 */
namespace Crestron.Component.Models
{
    public class Ultrasonic
    {
        public string OccupiedSensitivity { get; set; }
        public string VacancySensitivity { get; set; }
        public bool? IsSensor1Enabled { get; set; }
        public bool? IsSensor2Enabled { get; set; }
    }
}
