// Stand-in for UVCCamera.exe, the camera vendor's tool that reads and updates the firmware of a UVC
// camera. There is no camera here: the firmware version of camera 0 comes from the environment
// variable UVC_CAMERA_FW_VERSION; unset means no camera.
//   --get-fw-ver <index>            prints the version
//   --update-fw-ver=<file> <index>  checks the firmware file and reports the update
using System;
using System.IO;

namespace UVCCameraStandIn
{
    class Program
    {
        static int Main(string[] args)
        {
            string version = Environment.GetEnvironmentVariable("UVC_CAMERA_FW_VERSION");
            string index = args.Length > 1 ? args[1] : "0";
            if (args.Length == 0)
            {
                Console.WriteLine("Error: usage UVCCamera --get-fw-ver <index> | --update-fw-ver=<file> <index>");
                return 2;
            }
            if (string.IsNullOrEmpty(version) || index != "0")
            {
                Console.WriteLine("Error: no UVC camera at index " + index);
                return 1;
            }
            if (args[0] == "--get-fw-ver")
            {
                Console.WriteLine(version);
                return 0;
            }
            const string update = "--update-fw-ver=";
            if (args[0].StartsWith(update))
            {
                // The file comes in Windows form; backslashes are path separators.
                string file = args[0].Substring(update.Length).Replace('\\', '/');
                if (!File.Exists(file))
                {
                    Console.WriteLine("Error: cannot open firmware file " + file);
                    return 3;
                }
                Console.WriteLine("Camera " + index + " firmware " + version);
                Console.WriteLine("Writing " + new FileInfo(file).Length + " bytes from " + file);
                Console.WriteLine("Firmware update done");
                return 0;
            }
            Console.WriteLine("Error: unknown option " + args[0]);
            return 2;
        }
    }
}
