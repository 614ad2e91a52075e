/*
 * Takes a camera model code as its first argument and maps it to a USB vendor/product ID. It then
 * uses WMI to check that a USB hub entry with that ID is present, runs an external firmware-query
 * program, and stores the program's first output line as a version in a JSON package file. When
 * the device is absent, the program reports an error, or Main throws, the file gets version "0000"
 * instead. A named system mutex keeps concurrent runs from overlapping. Main and the output
 * callback share state through static fields, and the callback's work is guarded by m_readLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using System.Timers;
using Newtonsoft.Json;

namespace VerchkUVCCamera
{
    /// <summary>
    /// Serialized by JsonConvert through its public fields, giving
    /// {"PkgName":"UVCCamera-p20","Version":"0000"} for model "p20" with no version.
    /// </summary>
    public class Vitem
    {
        public string PkgName = string.Empty;
        public string Version = string.Empty;

        public Vitem(string p, string v)
        {
            PkgName = p;
            Version = v;
        }
    }
     
    /// <summary>
    /// Snapshot of one Win32_USBHub entry built by GetUSBDevices. Its properties are set only in
    /// the constructor.
    /// </summary>
    class USBDeviceInfo
    {
        public USBDeviceInfo(string deviceID, string pnpDeviceID, string description, string name, string caption)
        {
            this.DeviceID = deviceID;
            this.PnpDeviceID = pnpDeviceID;
            this.Description = description;
            this.Name = name;
            this.Caption = caption;

        }
        public string DeviceID { get; private set; } = string.Empty;
        public string PnpDeviceID { get; private set; } = string.Empty;
        public string Description { get; private set; } = string.Empty;
        public string Name { get; private set; } = string.Empty;
        public string Caption { get; private set; } = string.Empty;

    }

    class Program
    {
        /// <summary>
        /// Holds one camera's WMI properties. Of these, GetAllConnectedCameras fills only caption.
        /// </summary>
        public class Device
        {
            public string caption { get; set; }
            public string name { get; set; }
            public string status { get; set; }
        }

        /// <summary>
        /// Stopped and cleared in the Exited handler when it is non-null.
        /// </summary>
        static System.Timers.Timer _RunProcesstimer = null;
        static Process VersionChecker = null;
        /// <summary>
        /// Looked up under the UVCCamera subfolder of the firmware folder named by an environment
        /// variable.
        /// </summary>
        static String UVCCameraVersionChecker = "UVCCamera.exe";

        /// <summary>
        /// Holds the lower-cased first argument. "notDefine" remains when no argument is given, and
        /// it falls into the invalid-type branch of Main.
        /// </summary>
        static string DeviceTypeRequest = "notDefine";
        static string DeviceTypeFound = "notDefine";
        /// <summary>
        /// Set by the output callback after it handles the first usable line. Later lines are then
        /// ignored.
        /// </summary>
        static bool bHaveVerionDetails = false;
        static object m_readLock = new object();
        static List<USBDeviceInfo> m_USBList = null;
        
        /// <summary>
        /// Upper case on purpose: FindCameraInUSBList compares these by substring against
        /// upper-cased hub DeviceIDs.
        /// </summary>
        static string UVCCamera1USBID = "VID_14BE&PID_0056";
        static string UVCCamera2USBID = "VID_14BE&PID_0057";
        static string UVCCamera3USBID = "VID_14BE&PID_0058";
        static string UVCCamera4USBID = "VID_14BE&PID_0059";

        static string VersionUVCCameraID = string.Empty;

        static bool foundCamaraConnected = false;

        /// <summary>
        /// Runs the full WMI USB query each time a Program instance is constructed.
        /// </summary>
        IList<ManagementBaseObject> usbDevices = GetUsbDevices();

        /// <summary>
        /// Each Dependent value is a WMI object path that ends in DeviceID= followed by a quoted,
        /// escaped ID. Splitting at the first "DeviceID=" keeps that quoted value, so GetUsbDevices
        /// can paste it straight into a WQL WHERE clause. A path without that text throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static IList<string> LookUpUsbDeviceAddresses()
        {
            var collection = QueryMi("Select * from Win32_USBControllerDevice");

            var addresses = new List<string>();
            foreach (var usbDevice in collection)
            {
                string address = (string)usbDevice.GetPropertyValue("Dependent");
                address = address.Split(new string[] { "DeviceID=" }, 2, StringSplitOptions.None)[1];
                addresses.Add(address);
            }
            return addresses;
        }

        /// <summary>
        /// The searcher is disposed before the caller enumerates the returned collection. The
        /// collection itself is not disposed here.
        /// </summary>
        public static ManagementObjectCollection QueryMi(string query)
        {
            var mos = new ManagementObjectSearcher(query);
            var result = mos.Get();
            mos.Dispose();

            return result;
        }

        /// <summary>
        /// Runs one Win32_PnPEntity query per controller-device address. This resolves each
        /// association into the full device object.
        /// </summary>
        public static IList<ManagementBaseObject> GetUsbDevices()
        {
            var addresses = LookUpUsbDeviceAddresses();

            var list = new List<ManagementBaseObject>();
            foreach (var address in addresses)
            {
                foreach (var item in QueryMi("Select * from Win32_PnPEntity where PNPDeviceID = " + address))
                {
                    list.Add(item);
                }
            }
            return list;
        }

        public static void PrintUsbDevices()
        {
            foreach (var usbDevice in GetUsbDevices())
            {
                Console.WriteLine("----- DEVICE -----");
                foreach (var prop in usbDevice.Properties)
                {
                    Console.WriteLine(string.Format("{0}: {1}", prop.Name, prop.Value));
                }
                Console.WriteLine("------------------");
            }
        }

        /// <summary>
        /// Logs only PNPDeviceID and Name for each device, unlike PrintUsbDevices, which prints
        /// every property to the console.
        /// </summary>
        public static void DisplayUsbDevices()
        {
            foreach (var usbDevice in GetUsbDevices())
            {
                Logger.WriteToLog("-------------------------------");

                foreach (var prop in usbDevice.Properties)
                {
                    if (prop.Name == "PNPDeviceID" ||
                        prop.Name == "Name")
                    {
                        Logger.WriteToLog(string.Format("{0}: {1}", prop.Name, prop.Value));
                    }
                }
                Logger.WriteToLog(" ===============================");
            }
        }

        /// <summary>
        /// Lists PnP entities of class Camera and logs each caption and ID. As a side effect, it
        /// sets DeviceTypeFound when an ID carries the shared vendor/product prefix.
        /// </summary>
        public static List<Device> GetAllConnectedCameras()
        {
            List<Device> _Devicelist = new List<Device>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE ( PNPClass = 'Camera')"))
                {
                    using (var collection = searcher.Get())
                    {
                        foreach (var device in collection)
                        {
                            Device _device = new Device();
                            // A null Caption or PNPDeviceID throws here. The catch below then ends
                            // the whole scan, not just this device.
                            _device.caption = (device["Caption"]).ToString();

                            string pnpDeviceID = (device["PNPDeviceID"]).ToString();
                            string pnpDeviceIDUpper = pnpDeviceID.ToUpper();

                            if (pnpDeviceIDUpper.Contains("VID_14BE&PID_005"))
                            {
                                Logger.WriteToLog("Found Beyond camera. So call verchecker");

                                // Example: "USB\VID_14BE&PID_0057&MI_00\..." passes the prefix
                                // check and then selects "i12".
                                if (pnpDeviceIDUpper.Contains("VID_14BE&PID_0056"))
                                { DeviceTypeFound = "i20"; }
                                else if (pnpDeviceIDUpper.Contains("VID_14BE&PID_0057"))
                                { DeviceTypeFound = "i12"; }
                                else if (pnpDeviceIDUpper.Contains("VID_14BE&PID_0058"))
                                { DeviceTypeFound = "p20"; }
                                else if (pnpDeviceIDUpper.Contains("VID_14BE&PID_0059"))
                                { DeviceTypeFound = "p12"; }
                            }

                            Logger.WriteToLog(" Caption:" + _device.caption);
                            Logger.WriteToLog(" PNPDeviceID:" + pnpDeviceID);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[GetAllConnectedCameras] Exception ex= " + ex.StackTrace.ToString());
            }

            Logger.WriteToLog("GetAllConnectedCameras done");

            return _Devicelist;
        }
   
        
        /// <summary>
        /// Exits through Environment.Exit. The exit code is therefore 10 when the lock times out
        /// and 0 on every other path, including failures. The return statements after Exit are
        /// never reached.
        /// </summary>
        static int Main(string[] args)
        {
            Mutex mutex = null;

            try
            {
                 
                string ParaStr = string.Empty;

                // Only the first argument is read. Any further arguments are ignored.
                if (args.Length > 0)
                {
                    ParaStr = args[0];
                }

                if (ParaStr != string.Empty)
                {
                    DeviceTypeRequest = ParaStr.ToLower();

                }
                
                // Matching is exact after lower-casing, so "P20" is accepted but "p20 " is not.
                if (DeviceTypeRequest == "i20")
                {
                    VersionUVCCameraID = UVCCamera1USBID;
                }
                else if (DeviceTypeRequest == "i12")
                {
                    VersionUVCCameraID = UVCCamera2USBID;
                }
                else if (DeviceTypeRequest == "p20")
                {
                    VersionUVCCameraID = UVCCamera3USBID;
                }
                else if (DeviceTypeRequest == "p12")
                {
                    VersionUVCCameraID = UVCCamera4USBID;
                }
                else
                {
                    
                    // blank request
                    Logger.DeleteLogFile();
                    // SetFileName has not run yet, so this path deletes and writes the default log
                    // file. It exits without writing a package file.
                    Logger.WriteToLog("Invalid UVC Camera define type=[" + DeviceTypeRequest + "]");
                    Logger.WriteToLog("Exiting Version Checker");
                    Environment.Exit(0);

                    return 0;
                }
             
                // Deleting first gives each run a fresh per-model log, such as
                // "UVCCameraVersionChecker_p20.log".
                Logger.DeleteLogFile("UVCCameraVersionChecker_" + DeviceTypeRequest + ".log");
                Logger.SetFileName("UVCCameraVersionChecker_" + DeviceTypeRequest + ".log");

                // Runs before the mutex is taken. Its result only affects logging and
                // DeviceTypeFound.
                GetAllConnectedCameras();
                Logger.WriteToLog("Version Checker for device type=[" + DeviceTypeRequest + "] ID=[" + VersionUVCCameraID + "]");

                // The name makes the mutex shared across processes. It is created unowned and
                // claimed by the WaitOne below.
                mutex = new Mutex(false, "UVCCamera_APP_Locker");

                // Wait until it is safe to enter.
                bool mutexWasAquared = false;
                try
                {
                    // If WaitOne throws AbandonedMutexException, the lock is still owned by this
                    // run, so the flag is set and the check goes on.
                    mutexWasAquared = mutex.WaitOne(15000);
                }
                catch (AbandonedMutexException ab)
                {
                    Logger.WriteToLog("AbandonedMutexException, timed out acquiring the lock");
                    mutexWasAquared = true;
                }
                // The timeout is 15 seconds. On timeout this run does not own the mutex, so it
                // exits without releasing it.
                if (!mutexWasAquared)
                {
                    Logger.WriteToLog("Timed out trying to acquiring the lock so Exiting!!!!");
                    Environment.Exit(10);
                    return 10;
                }
                else
                {
                    Logger.WriteToLog("I have acquired the lock");
                }
                
                Logger.WriteToLog("Staring Version Checker for [" + DeviceTypeRequest + "]");

                Logger.WriteToLog("Display all active USB device founded in system");
                DisplayAllUSBDevice();
                              

                // Checks hub DeviceIDs, not the camera-class entities scanned earlier, to decide
                // whether to run the external program.
                foundCamaraConnected = FindCameraInUSBList(VersionUVCCameraID);

                if (foundCamaraConnected == false)
                {
                    Logger.WriteToLog("Didn't find  camera type=" + DeviceTypeRequest + " in list");                                     
                    
                    // write the package file
                    string jsonStr = JsonConvert.SerializeObject(new Vitem("UVCCamera-" + DeviceTypeRequest, "0000"));
                    // The folder name uses the model's first letter in upper case, so "p20" writes
                    // to ...\UVCCamera-P\Verchk.json. WriteAllText does not create folders, so a
                    // missing folder throws into the outer catch.
                    File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\UVCCamera-" + char.ToUpper(DeviceTypeRequest[0]) + "\\Verchk.json", jsonStr);

                    Logger.WriteToLog(@"C:\Program Files\Crestron\CCS400\Packages\UVCCamera-" + char.ToUpper(DeviceTypeRequest[0]) + "\\Verchk.json");
                    Logger.WriteToLog(jsonStr);

                    Logger.WriteToLog("Didn't find device type =[" + DeviceTypeRequest + "] ID =[" + VersionUVCCameraID + "]");
                    Logger.WriteToLog("Exiting Version Checker");
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        Logger.WriteToLog("Release lock");
                    }
                    // Holds the same lock as the output callback while the process ends.
                    lock (m_readLock)
                    {
                        Environment.Exit(0);
                        return 0;
                    }                    
                }
                                                

                // get passed env path variable
                string Env_CRESTRON_FIRMWARE = Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
                // If the firmware variable is unset, the null concatenates as empty. The path then
                // becomes "\UVCCamera\UVCCamera.exe" on the current drive.
                VersionChecker = new Process();
                VersionChecker.StartInfo.CreateNoWindow = true;
                VersionChecker.StartInfo.UseShellExecute = false;
                // Output must be redirected for BeginOutputReadLine. Each line then arrives in
                // OnVersionCheckerProc_OutputDataReceived on a background thread.
                VersionChecker.StartInfo.RedirectStandardOutput = true;
                VersionChecker.OutputDataReceived += new DataReceivedEventHandler(OnVersionCheckerProc_OutputDataReceived);

                VersionChecker.StartInfo.FileName = Env_CRESTRON_FIRMWARE + @"\UVCCamera\" + UVCCameraVersionChecker;
                VersionChecker.StartInfo.WorkingDirectory = Env_CRESTRON_FIRMWARE; 
                VersionChecker.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                VersionChecker.StartInfo.Arguments = "--get-fw-ver 0"; // fix camera ID to 0
                // Without this, the Exited handler is never raised.
                VersionChecker.EnableRaisingEvents = true;
                VersionChecker.Exited += new EventHandler(OnVersionCheckerProc_Exited);

                bool start = VersionChecker.Start();
                // Must follow Start. Calling it earlier throws because the process has no output
                // stream yet.
                VersionChecker.BeginOutputReadLine();

                Thread.Sleep(1000);                //have a sleep to allow process to be loaded if so this app can kill it

                // The loop logs "Running" about every 250 ms until the child exits.
                if (start)
                {
                    do
                    {
                        if (!VersionChecker.HasExited)
                        {
                            Logger.WriteToLog("Version Checker Status = Running ");
                        }
                    }
                    while (!VersionChecker.WaitForExit(250));
                    // The untimed wait also waits for the redirected output to be fully read.
                    VersionChecker.WaitForExit();
                }

                // The JSON file has already been written by the output callback, if any line
                // arrived.
                Logger.WriteToLog("Version Checker Done ....");

            }
            catch (Exception ex)
            {
                // write the package file
                string jsonStr = JsonConvert.SerializeObject(new Vitem("UVCCamera-" + DeviceTypeRequest, "0000"));
                // Any exception after argument parsing ends here and records version "0000".
                // DeviceTypeRequest is always one of the four codes at this point, so indexing [0]
                // is in range.
                Logger.WriteToLog(jsonStr);
                try
                {
                    File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\UVCCamera-" + char.ToUpper(DeviceTypeRequest[0]) + "\\Verchk.json", jsonStr);
                }
                catch (Exception writeEx)
                {
                    Logger.WriteToLog("Exception writing package file ex=" + writeEx.Message);
                }

                Logger.WriteToLog("Exception in Main ex=" + ex.Message);               
            }


            // Reached after a normal run or after the catch above, releasing the lock taken by
            // WaitOne.
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                Logger.WriteToLog("Release lock");
            }

            Logger.WriteToLog("Exiting Version Checker");
            Environment.Exit(0);
            return 0;
        }
        
        /// <summary>
        /// Refreshes the shared m_USBList and logs each hub DeviceID. Errors are logged, not
        /// thrown.
        /// </summary>
        public static void DisplayAllUSBDevice()
        {
            try
            {
                m_USBList = GetUSBDevices();
                foreach (USBDeviceInfo usbDeviceInfo in m_USBList)
                {
                    Logger.WriteToLog("-------------------------------");
                    Logger.WriteToLog("Device ID: " + usbDeviceInfo.DeviceID);
                    Logger.WriteToLog(" ===============================");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception calling DisplayAllUSBDevice " + ex.Message);
            }
        }


        /// <summary>
        /// Returns true on the first hub whose upper-cased DeviceID contains item. For example,
        /// "USB\VID_14BE&amp;PID_0058\5&amp;1A2B" matches "VID_14BE&amp;PID_0058". It returns false
        /// when nothing matches or the query throws.
        /// </summary>
        public static bool FindCameraInUSBList(string item)
        {
            Logger.WriteToLog("Looking for camera type=" + item + " in USB attach List");

            bool found = false;

            try
            {
                m_USBList = GetUSBDevices();
                foreach (USBDeviceInfo usbDeviceInfo in m_USBList)
                {
                    if (usbDeviceInfo.DeviceID != string.Empty && usbDeviceInfo.DeviceID.ToUpper().Contains(item))
                    {
                        Logger.WriteToLog("Found camera");
                        found = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception calling FindCameraInUSBList " + ex.Message);
            }
            return found;
        }

        /// <summary>
        /// The first non-null line decides the stored result. Text containing "error" in any case
        /// gives "0000"; otherwise the whole line becomes the version. A null e.Data marks end of
        /// output and leaves the flag unset.
        /// </summary>
        private static void OnVersionCheckerProc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (m_readLock)                                               //prevent being called by multiple thread going through the system
            {
                if (bHaveVerionDetails == true)
                {
                    return;
                }

                try
                {
                    if (e.Data != null)
                    {
                        Logger.WriteToLog("[OutputDataReceived] Data = " + e.Data);

                        // check if version string contains an error
                        if (e.Data.IndexOf("error", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        {
                            // no UVCCamera devices detected
                            Logger.WriteToLog("No UVCCamera devices detected");

                            // create UVCCamera Version string      
                            string jsonStr = JsonConvert.SerializeObject(new Vitem("UVCCamera-" + DeviceTypeRequest, "0000"));

                            // save it to file for later reading
                            File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\UVCCamera-" + char.ToUpper(DeviceTypeRequest[0]) + "\\Verchk.json", jsonStr);
                        }
                        else
                        {
                            string VersionDetails = e.Data;

                            // create UVCCamera Version string      
                            string jsonStr = JsonConvert.SerializeObject(new Vitem("UVCCamera-" + DeviceTypeRequest, VersionDetails));
                            Logger.WriteToLog(jsonStr);

                            // save it to file for later reading
                            File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\UVCCamera-" + char.ToUpper(DeviceTypeRequest[0]) + "\\Verchk.json", jsonStr);
                            Logger.WriteToLog(@"C:\Program Files\Crestron\CCS400\Packages\UVCCamera-" + char.ToUpper(DeviceTypeRequest[0]) + "\\Verchk.json");
                        }
                        // Set only after the file write succeeds. If the write throws, the flag
                        // stays false and the next line gets another try.
                        bHaveVerionDetails = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog(" OnVersionCheckerProc_OutputDataReceived - Exception - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Raised on a separate thread once the child exits. It logs the exit code after a
        /// 10-second pause.
        /// </summary>
        static void OnVersionCheckerProc_Exited(object sender, EventArgs e)
        {
            try
            {
                if (_RunProcesstimer != null)
                {
                    _RunProcesstimer.Stop();
                    _RunProcesstimer = null;
                }

                Thread.Sleep(10000);           //wait 10 seconds  to allow file to be written to file system

                Logger.WriteToLog("Exit code = " + VersionChecker.ExitCode.ToString());
            }
            catch (Exception ex)
            {
                Logger.WriteToLog(" OnVersionCheckerProc_Exited - Exception - " + ex.Message);
            }
        }

        /// <summary>
        /// pName is a process name without its extension. An exception from one Kill stops the loop
        /// for any remaining matches.
        /// </summary>
        public static void KillProcess(string pName)
        {
            Logger.WriteToLog("Looking to Kill Process " + pName);
            try
            {
                foreach (Process process in Process.GetProcessesByName(pName))
                {
                    Logger.WriteToLog("Found Process and calling kill on it");
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception calling KillProcess " + ex.Message);
            }
        }
        /// <summary>
        /// Reads hub entries through Win32_USBHub. Each WMI property is cast to string, so a
        /// missing value becomes null in USBDeviceInfo.
        /// </summary>
        private static List<USBDeviceInfo> GetUSBDevices()
        {
            List<USBDeviceInfo> devices = new List<USBDeviceInfo>();

            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                collection = searcher.Get();

            foreach (var device in collection)
            {
                devices.Add(new USBDeviceInfo(
                (string)device.GetPropertyValue("DeviceID"),
                (string)device.GetPropertyValue("PNPDeviceID"),
                (string)device.GetPropertyValue("Description"),
                (string)device.GetPropertyValue("Name"),
                (string)device.GetPropertyValue("Caption")
                ));
            }

            return devices;
        }
    }
}
