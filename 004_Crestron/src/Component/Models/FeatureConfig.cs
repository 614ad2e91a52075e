/*
 * Database document wrapping the AVF settings: enable flag, installed version and auto-update
 * options.
 */
using Crestron.Component.Models;
using Crestron.Utilities;
using Crestron.Utilities.Models.ObjectComponents.FeatureConfig;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class FeatureConfig : DevicePropertyDocument
    {
        public Avf Avf { get; set; }
    }
}
