/*
 * Pairs a manufacturer and device model with a regex; the string overload compiles the pattern for
 * case-insensitive matching.
 */
using Obrotec.Device.Model;
using System.Text.RegularExpressions;

namespace Obrotec.Device.Discovery.Usb.Wmi.Models
{
    internal record class UsbDeviceModelInfo(
        Manufacturer Manufacturer,
        DeviceModel Model,
        Regex Pattern)
    {
        internal UsbDeviceModelInfo(Manufacturer manufacturer, DeviceModel model, string pattern)
            : this(manufacturer, model, new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled))
        {
        }
    }
}
