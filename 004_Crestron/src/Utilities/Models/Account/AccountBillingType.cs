/*
 * Defines billing by Device (0) or by Room (1).
 */
namespace Crestron.Utilities.Models.Account
{
    public enum AccountBillingType
    {
        Device,
        Room
    }
}
