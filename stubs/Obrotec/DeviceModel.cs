// Stand-in for the camera vendor's device SDK (Obrotec.Device.Model): manufacturers, models and
// their USB vendor/product ids.
namespace Obrotec.Device.Model
{
    public enum Manufacturer
    {
        Unknown = 0,
        Obrotec = 1,
    }

    public enum DeviceModel
    {
        Unknown = 0,
        UsbCamera = 1,
        UsbAdapterHub = 2,
        ObrotecUsbToPoe = 3,
        IpCamera = 4,
        IpMultiCamera = 5,
    }

    public static class DeviceModelExtensions
    {
        public const ushort ObrotecVendorId = 0x2BD9;

        /// <summary>USB vendor and product id of a model; (0, 0) when the model has none.</summary>
        public static (ushort Vid, ushort Pid) GetVidPid(this DeviceModel model) => model switch
        {
            DeviceModel.UsbCamera => (ObrotecVendorId, 0x0011),
            DeviceModel.UsbAdapterHub => (ObrotecVendorId, 0x0012),
            DeviceModel.ObrotecUsbToPoe => (ObrotecVendorId, 0x0021),
            DeviceModel.IpCamera => (ObrotecVendorId, 0x0031),
            DeviceModel.IpMultiCamera => (ObrotecVendorId, 0x0032),
            _ => (0, 0),
        };
    }
}
