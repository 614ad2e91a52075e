/*
 * Pairs a customer account id with a role string. Its only constructor takes both, so C# provides
 * no parameterless constructor.
 */
namespace Crestron.Utilities.CustomAuthorization.Models
{
    public class CustomerAccountAccess
    {
        public System.Guid CustomerAccountId { get; set; }
        public string AccessRole { get; set; }
        public CustomerAccountAccess(System.Guid AccountId, string Role)
        {
            CustomerAccountId = AccountId;
            AccessRole = Role;
        }
    }
}
