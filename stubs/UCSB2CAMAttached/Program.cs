// Stands in for VerchkUCSB2CAM.exe when a UC-SB2-CAM camera is attached: no camera can be attached
// here, so the version and IPv4 address the camera would report over HID come from the variables
// UCSB2CAM_VERSION and UCSB2CAM_IP. Writes them to %CRESTRON_ROOT%\Packages\UC-SB2-CAM\VerchkUCSB2CAM.json
// in the checker's format and exits 0.
using System;
using System.IO;

namespace UCSB2CAMAttached
{
    class Program
    {
        static int Main(string[] args)
        {
            string version = Environment.GetEnvironmentVariable("UCSB2CAM_VERSION") ?? "0000";
            string ip = Environment.GetEnvironmentVariable("UCSB2CAM_IP") ?? "";
            string root = Environment.GetEnvironmentVariable("CRESTRON_ROOT") ?? "C:\\Program Files\\Crestron\\CCS400";
            string path = Path.Combine(root, "Packages", "UC-SB2-CAM", "VerchkUCSB2CAM.json");
            File.WriteAllText(path, "{\"PkgName\":\"UC-SB2-CAM\",\"Version\":\"" + version + "\",\"IPAddress\":\"" + ip + "\"}");
            return 0;
        }
    }
}
