/*
 * Holds the occupancy sensor connection as one string, used by Config_2_9_0.
 */
using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    public class Occupancy
    {
        public string SensorConnection { get; set; }
    }
}
