/*
 * Returns a role string for a user and a found item, with an optional key.
 */
using Crestron.Utilities.CustomAuthorization.Models;

namespace Crestron.Utilities.CustomAuthorization.Interfaces
{
    public interface IUserRole
    {
        string GetUserRole(object user, object foundItem, string key = "");
    }
}
