/*
 * Resolves an Account, or its id string, from a found item and an optional key.
 */
namespace Crestron.Utilities.XIORoomServices.Helpers
{
    public interface IAccountType
    {
        CustomAuthorization.Models.Account GetAccountById(object foundItem, string key = "");
        string GetAccountIdByKey(object foundItem, string key = "");
    }
}
