/*
 * Tells whether a USB device with the given IDs is attached. Each call runs a fresh WMI query on
 * Win32_USBControllerDevice and looks for the ID texts in each object's string form. Both
 * overloads return at the first object that matches.
 */
using System.Collections.Generic;
using System.Management;

namespace FlexInfoTool
{
    public static class CheckForUsb
    {
        public static bool IsUsbDeviceConnected(string pid, string vid)
        {
            using (var searcher = new ManagementObjectSearcher("Select * From Win32_USBControllerDevice"))
            {
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementObject usb in collection)
                    {
                        // The test is a case-sensitive substring check on the whole string form,
                        // so an ID counts wherever it appears in that text.
                        string usbString = System.Convert.ToString(usb);
                        if (usbString.Contains(pid) && usbString.Contains(vid))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The vendor ID must appear, together with any one product ID from the list; an empty list
        /// gives false.
        /// </summary>
        public static bool IsUsbDeviceConnected(List<string> pid, string vid)
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_USBControllerDevice"))
            {
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementObject usb in collection)
                    {
                        string usbString = System.Convert.ToString(usb);
                        if (usbString.Contains(vid))
                        {
                            foreach (string ids in pid)
                            {
                                if (usbString.Contains(ids))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
