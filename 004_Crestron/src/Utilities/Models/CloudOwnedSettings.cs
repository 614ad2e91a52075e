/*
 * Device property document with a single optional maximum capacity value.
 */
using Crestron.Component.Models;

#region Namespace Content: Crestron.Utilities.Models
namespace Crestron.Utilities.Models
{
    public class CloudOwnedSettings : DevicePropertyDocument
    {
        public int? MaximumCapacity { get; set; }
    }
}
#endregion
