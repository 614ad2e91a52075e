using System.Linq;
using Crestron.Utilities;
using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class PhotoSensor : DevicePropertyDocument
    {
        /// <summary>
        /// Null when the document has no reading. MinLightChange is nullable, so an unset threshold
        /// stays distinct from zero.
        /// </summary>
        public LevelReading LevelReading { get; set; }
    }

    public class LevelReading
    {
        /// <summary>
        /// This defines the percentage change in light level from the previous reverted light Level. If the light level reading difference is more than MinLightChange, then Room's UI will be reloaded with the new light level after Stabilize Timer.
        /// </summary>
        public int? MinLightChange { get; set; }
    }
}
