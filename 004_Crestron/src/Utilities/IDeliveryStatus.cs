using Crestron.Device.Models;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    /// <summary>
    /// An abstraction layer for delivery status operation.
    /// </summary>
    public interface IDeliveryStatus
    {
        /// <summary>
        /// Takes the whole device model, not only its delivery state.
        /// </summary>
        Task Update(Crestron.Device.Models.Device value);
    }
}
