/*
 * Maps a device model to named string components. The constructor creates Components empty, so
 * entries can be added straight away.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.Models
{
    public class DeviceModelComponents
    {
        public string id { get; set; }
        public string modelType { get; set; }
        public Dictionary<string, string> Components { get; set; }

        public DeviceModelComponents()
        {
            this.Components = new Dictionary<string, string>();
        }
    }
}
