/*
 * PIR sensor settings nested in OccupancySensor: one enable flag and two sensitivity strings.
 */
namespace Crestron.Component.Models
{
    public class Pir
    {
        public bool? IsSensor1Enabled { get; set; }
        public string OccupiedSensitivity { get; set; }
        public string VacancySensitivity { get; set; }
    }
}
