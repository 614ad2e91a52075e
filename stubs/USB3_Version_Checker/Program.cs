// Stand-in for USB3_Version_Checker.exe, the capture device vendor's tool that reports the firmware of
// the attached USB3 capture device. There is no device here: the attached one is described by the
// environment variable USB3_CAPTURE_DEVICE as "<name> <checksum> <version>"; unset means none.
using System;

namespace Usb3VersionCheckerStandIn
{
    class Program
    {
        static int Main(string[] args)
        {
            string device = Environment.GetEnvironmentVariable("USB3_CAPTURE_DEVICE");
            string[] fields = (device ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 3)
            {
                Console.WriteLine("No Crestron capture devices detected");
                return 1;
            }
            Console.WriteLine("Device " + fields[0] + " Firmware Checksum " + fields[1] + " Firmware Version " + fields[2]);
            return 0;
        }
    }
}
