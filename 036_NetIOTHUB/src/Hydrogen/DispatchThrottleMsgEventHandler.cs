/*
 * Internal delegate that takes a sender and an untyped message and returns a bool.
 */
namespace Net.IOTHUB.Hydrogen
{
    internal delegate bool DispatchThrottleMsgEventHandler(object sender, object msg);
}
