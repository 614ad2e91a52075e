/*
 * Defines two account location values; PublicCloud is 0, so an unset value reads as PublicCloud.
 */
namespace Crestron.Component.Models
{
    public enum AccountLocation
    {
        PublicCloud,
        PrivateInstance
    }
}
