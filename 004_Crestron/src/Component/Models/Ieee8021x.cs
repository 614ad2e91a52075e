/*
 * Database document model holding one nullable flag for IEEE 802.1X enablement.
 */
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class Ieee8021x : DevicePropertyDocument
    {
        #region Ieee8021x
        public bool? IsEnabled { get; set; }
        #endregion
    }
}
