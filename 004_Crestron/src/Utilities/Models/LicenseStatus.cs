/*
 * Defines six license states; Added is 0 and so is the default.
 */
namespace Crestron.Utilities.Models
{
    public enum LicenseStatus
    {
        Added,
        PendingAdd,
        Deleted,
        PendingDelete,
        Available,
        Unclaimed
    }
}
