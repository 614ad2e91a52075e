/*
 * Checks a user against a found item; key defaults to the empty string.
 */
using System.Runtime.CompilerServices;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public interface IValidation
    {      
        bool Validate(object user, object foundItem, string key = "");
    }
}
