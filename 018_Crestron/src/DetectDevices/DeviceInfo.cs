/*
 * Declares DeviceInfo, a public class with nothing but an empty constructor.
 */
namespace DetectDevices
{
    public class DeviceInfo
    {
        public DeviceInfo()
        {
        }
    }
}
