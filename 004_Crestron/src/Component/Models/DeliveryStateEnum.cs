/*
 * Defines six delivery states; NA is 0, the value an unassigned field holds.
 */
namespace Crestron.Component.Models
{
    public enum DeliveryStateEnum
    {
        NA,
        Pending,
        Delivered,
        OnHold,
        Blocked,
        Requested
    }
}
