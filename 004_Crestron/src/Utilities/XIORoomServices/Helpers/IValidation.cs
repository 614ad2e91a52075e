/*
 * Asynchronously resolves authorized room services for the requested service names and a found
 * item.
 */
using System.Threading.Tasks;

namespace Crestron.Utilities.XIORoomServices.Helpers
{
    public interface IValidation
    {
        Task<AuthorizedRoomServices> GetRoomsById<TFoundItem>(string[] services, TFoundItem foundItem, string key = "");
    }
}
