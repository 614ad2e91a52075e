/*
 * Defines direction values; NA is 0 and is the default in ILog writes.
 */
namespace Crestron.Utilities
{
    public enum MessageDirection
    {
        NA,
        DeviceToCloud,
        CloudToDevice
    }
}
