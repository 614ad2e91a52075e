/*
 * Defines five remote-control request kinds; Refresh is 0 and so is the default.
 */
namespace Crestron.Utilities.Models.RemoteControl
{
    public enum RequestTypeEnum
    {
        Refresh,
        Request,
        Tap,
        Swipe,
        HardkeyPress
    }
}
