/*
 * Checks one USB HID video bar for its firmware version and IP address and saves them as a JSON
 * file. Main clears the log, sets the session id and runs FetchUSBDetails. That method first takes
 * a system-wide named mutex so only one checker runs at a time. It finds the device by vendor and
 * product id and by input reports 1 and 2, starts a background reader on one client, sends a
 * request report through a second short-lived client, then polls the reader's FWVersion for up to
 * about three seconds. The result, or version "0000" with an empty IP, is written as a Vitem, and
 * the exit code is left in RunStatus.
 */
using System;
using HidSharp.Reports.Encodings;
using HidSharp.Reports;
using HidSharp.Reports.Input;
using System.Threading;
using System.IO;
using System.Net;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VerchkUCSB2CAM
{
    class Program
    {
        /// <summary>
        /// Receiver client. CheckForUCSB2CAMDevice creates it, ReadDeviceReports and the polling
        /// loop use it, and FetchUSBDetails disposes it at the end.
        /// </summary>
        static VideoBarUSBClient _VideoBarRecieiverUSBClient = null;
        /// <summary>
        /// Sender client. SendDetailRequest disposes and nulls it after writing, so the final
        /// cleanup only sees it if an exception interrupted the send.
        /// </summary>
        static VideoBarUSBClient _VideoBarSenderUSBClient = null;
        /// <summary>
        /// Exit code. It stays -1 if FetchUSBDetails never completes, becomes 10 on a lock timeout,
        /// and becomes 0 after a pass that held the lock.
        /// </summary>
        static int RunStatus = -1;
        static List<string> _DeviceIPAddressList = new List<string>();

        /// <summary>
        /// Environment.Exit ends the process with RunStatus, so the return 0 below is only reached
        /// when an exception lands in the catch block.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                // Deleting the log first leaves each run's log holding only that run. InitID must
                // come before the first WriteToLog so that lines carry the process id.
                Logger.DeleteLogFile();
                Logger.InitID();
                Logger.WriteToLog("[Main] Start ....");
                // FetchUSBDetails contains no await, so it runs to completion on this thread
                // before Wait returns.
                FetchUSBDetails(args).Wait();
                Logger.WriteToLog("[Main] Return code =" + RunStatus.ToString());
                Environment.Exit(RunStatus);
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[Main] ex=" + ex.Message);
            }
            return 0;
        }

        static async System.Threading.Tasks.Task<int> FetchUSBDetails(string[] args)
        {
            Logger.WriteToLog("[FetchUSBDetails] Will try to get lock to run this Checker");
            System.Threading.Mutex locker = null;
            // A named mutex is system-wide, so a second checker process started meanwhile waits
            // here. With initiallyOwned false, ownership comes only from WaitOne.
            locker = new System.Threading.Mutex(false, "VideoUCSB2CAMChecker_MUTEX_Locker");
            try
            {
                Vitem tmp = null;
                bool lockAcquired = false;
                try
                {
                    // Waits up to 15000 ms. A timeout returns false rather than throwing.
                    lockAcquired = locker.WaitOne(15000);
                }
                catch (System.Threading.AbandonedMutexException)
                {
                    // The wait still grants ownership when the previous owner ended without releasing.
                    lockAcquired = true;
                    Logger.WriteToLog("[FetchUSBDetails] Acquired a lock abandoned by a previous checker");
                }

                if (!lockAcquired)
                {
                    Logger.WriteToLog("[FetchUSBDetails] I have timed out acquiring the lock. Exiting!!!!");
                    // Returning from inside the try skips ReleaseMutex and the final RunStatus =
                    // 0, so the exit code stays 10 and a mutex this process never owned is not
                    // released.
                    RunStatus = 10;
                    return 0;
                }

                Logger.WriteToLog("[FetchUSBDetails] Have Checker Lock will start ....");

                Logger.WriteToLog("[FetchUSBDetails] Starting Version Checker for UCSB2CAM device");
                string foundDevice = string.Empty;
                HidSharp.HidDevice hidDevice = null;
                // On a match this call also creates _VideoBarRecieiverUSBClient as a side effect.
                // An empty string means no matching device, or a failure during enumeration.
                foundDevice = CheckForUCSB2CAMDevice(ref hidDevice);
                if (foundDevice == string.Empty)
                {
                    // Version "0000" with an empty IP address marks "no device" in the saved JSON.
                    tmp = new Vitem("UC-SB2-CAM", "0000", "");
                    // JsonConvert writes Vitem's three public fields, e.g.
                    // {"PkgName":...,"Version":"0000","IPAddress":""}.
                    var jsonString = JsonConvert.SerializeObject(tmp);
                    Logger.WriteToLog("[FetchUSBDetails] No UCSB2CAM connected");
                    Logger.WriteToLog("[FetchUSBDetails] VerchkUCSB2CAM.json=" + jsonString);
                    Logger.WriteToLog("[FetchUSBDetails] Save json status = OK");
                    // The path is the root environment variable plus a fixed relative path, or a
                    // fixed absolute path when the variable is unset. File.WriteAllText replaces
                    // any earlier result.
                    string fullPath = Environment.GetEnvironmentVariable("CRESTRON_ROOT");
                    if (fullPath == null)
                    {
                        fullPath = "C:\\Program Files\\Crestron\\CCS400\\Packages\\UC-SB2-CAM\\VerchkUCSB2CAM.json";
                    }
                    else
                    {
                        fullPath += "\\Packages\\UC-SB2-CAM\\VerchkUCSB2CAM.json";
                    }
                    Logger.WriteToLog("[FetchUSBDetails] will try to save the VerchkUCSB2CAM.json file to " + fullPath);
                    File.WriteAllText(fullPath, jsonString);
                    System.Threading.Thread.Sleep(1000); // Add Delay to flush file write to disk
                    Logger.WriteToLog("[FetchUSBDetails] Add Delay to flush file write to disk");
                }
                else
                {
                    Logger.WriteToLog("[FetchUSBDetails] Starting Version Checker for UCSB2CAM device");
                    Logger.WriteToLog("[FetchUSBDetails] Device Path=[" + foundDevice + "]");
                    Logger.WriteToLog("[FetchUSBDetails] Set into reading Mode");
                    // ReadDeviceReports is async void and returns here at its first await. The
                    // stream open and the ReceiveHandler loop then continue on a thread-pool
                    // thread while this method goes on.
                    ReadDeviceReports();
                    // Sent through a separate client after the reader has started, so any reply is
                    // caught by the running receive loop.
                    SendDetailRequest();
                    string loopString = ".";
                    // Polls the value the receiver thread sets: six checks 500 ms apart, so at
                    // most about 3 seconds, ending early once FWVersion is non-empty.
                    for (int i = 0; i < 6; i++)
                    {
                        if (_VideoBarRecieiverUSBClient.FWVersion.Length > 0)
                        {
                            Logger.WriteToLog("[FetchUSBDetails] " + loopString + " Have version details");
                            break;
                        }
                        Logger.WriteToLog("[FetchUSBDetails] " + loopString);
                        loopString = loopString + ".";
                        Thread.Sleep(500);
                    }
                    // Only the version decides the outcome. IPAddress is whatever the receiver has
                    // set by now and may still be empty if report 2 has not arrived.
                    if (_VideoBarRecieiverUSBClient.FWVersion.Length > 0)
                    {
                        tmp = new Vitem("UC-SB2-CAM", _VideoBarRecieiverUSBClient.FWVersion, _VideoBarRecieiverUSBClient.IPAddress);
                    }
                    else
                    {
                        tmp = new Vitem("UC-SB2-CAM", "0000", "");
                    }
                    var jsonString = JsonConvert.SerializeObject(tmp);
                    Logger.WriteToLog("[FetchUSBDetails] VerchkUCSB2CAM.json=" + jsonString);

                    Logger.WriteToLog("[FetchUSBDetails] Save json status = OK");
                    string fullPath = Environment.GetEnvironmentVariable("CRESTRON_ROOT");
                    if (fullPath == null)
                    {
                        fullPath = "C:\\Program Files\\Crestron\\CCS400\\Packages\\UC-SB2-CAM\\VerchkUCSB2CAM.json";
                    }
                    else
                    {
                        fullPath += "\\Packages\\UC-SB2-CAM\\VerchkUCSB2CAM.json";
                    }
                    Logger.WriteToLog("[FetchUSBDetails] will try to save the VerchkUCSB2CAM.json file to " + fullPath);
                    File.WriteAllText(fullPath, jsonString);
                    System.Threading.Thread.Sleep(1000); // Add Delay to flush file write to disk
                    Logger.WriteToLog("[FetchUSBDetails] Add Delay to flush file write to disk");
                    Logger.WriteToLog("[FetchUSBDetails]Finish Version Checker");
                }
                Logger.WriteToLog("[FetchUSBDetails] Version Checker Done ....");
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[FetchUSBDetails] " + ex.Message);
            }

            // Reached after success or after a caught exception. Mutex ownership is tied to the
            // acquiring thread, which still runs here because the method never yields.
            locker.ReleaseMutex();
            if (_VideoBarRecieiverUSBClient != null)
            {
                Logger.WriteToLog("[FetchUSBDetails] Calling cleanup for VideoBarRecieiverUSBClient");
                // Disposing closes the receiver's stream. The background ReceiveHandler loop may
                // still be running if it has not yet seen both reports.
                _VideoBarRecieiverUSBClient.Dispose();
            }
            if (_VideoBarSenderUSBClient != null)
            {
                Logger.WriteToLog("[FetchUSBDetails] Calling cleanup for VideoBarSenderUSBClient");
                _VideoBarSenderUSBClient.Dispose();
            }
            Logger.WriteToLog("[FetchUSBDetails]Released Checker lock");
            Logger.WriteToLog("[FetchUSBDetails] Exiting Version Checker");
            // Set to 0 after every pass that held the lock, even when an exception was caught
            // above.
            RunStatus = 0;
            return 0;
        }
        /// <summary>
        /// Enumerates local HID devices and returns the path of the first one whose vendor and
        /// product ids match and whose report descriptor declares input reports 1 and 2. The match
        /// is also stored through the ref parameter and wrapped in a new receiver client. Otherwise
        /// it returns an empty string, including after a logged exception.
        /// </summary>
        static string CheckForUCSB2CAMDevice(ref HidSharp.HidDevice hidDevice)
        {
            string deviceID = string.Empty;
            string VENDOR_ID = "14BE";
            string PRODUCT_ID = "0096";
            bool ReportID1Exist = false;
            bool ReportID2Exist = false;
            try
            {
                var deviceList = HidSharp.DeviceList.Local;
                var devices = deviceList.GetHidDevices();
                Logger.WriteToLog("[CheckForUCSB2CAMDevice] List Devices founded");
                foreach (var device in devices)
                {
                    
                    String vid = device.VendorID.ToString("X");
                    String pid = device.ProductID.ToString("X");
                    Logger.WriteToLog("[CheckForUCSB2CAMDevice] Device=" + device.ToString() + " VID: " + vid + " PID: " + pid);
                    // ToString("X4") pads to four uppercase hex digits, e.g. a vendor id of 0x1A
                    // gives "001A", so this is an exact string match against the constants.
                    if (device.VendorID.ToString("X4").ToUpper() == VENDOR_ID)
                    {
                        if (device.ProductID.ToString("X4").ToUpper() == PRODUCT_ID)
                        {
                            // The flags reset for each matching device but not for each device
                            // item, so ids 1 and 2 found in different items of one descriptor
                            // still count.
                            ReportID1Exist = false;
                            ReportID2Exist = false;
                            var reportDescriptor = device.GetReportDescriptor();
                            foreach (DeviceItem deviceItem in reportDescriptor.DeviceItems)
                            {
                                foreach (HidSharp.Reports.Report reportItem in deviceItem.InputReports)
                                {
                                    if (reportItem.ReportID == 1)
                                    {
                                        ReportID1Exist = true;
                                    }
                                    if (reportItem.ReportID == 2)
                                    {
                                        ReportID2Exist = true;
                                    }
                                }
                                // Checked after every device item, so the method returns as soon
                                // as both ids have been seen.
                                if (ReportID2Exist == true)
                                {
                                    if (ReportID1Exist == true)
                                    {
                                        hidDevice = device;
                                        _VideoBarRecieiverUSBClient = new VideoBarUSBClient(device);
                                        Logger.WriteToLog("[CheckForUCSB2CAMDevice] Found UCSB2CAM and interface");
                                        return device.DevicePath;
                                    }
                                }
                            }
                        }
                    }
                }
                Logger.WriteToLog("[CheckForUCSB2CAMDevice] End of list Devices founded");
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[CheckForUCSB2CAMDevice] Exception=" + ex.StackTrace.ToString());
            }
            return deviceID;
        }
        private static string GetMainfestURL()
        {
            string mURL = string.Empty;
            try
            {
                mURL = "https://updates.example/aiop/manifest.json";
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[GetMainfestURL] Execpetion=" + ex.Message);
            }
            return mURL;
        }
        /// <summary>
        /// Opens the receiver client's stream asynchronously, then runs its blocking ReceiveHandler
        /// loop. Being async void, it cannot be awaited and its end cannot be observed by the
        /// caller. Only OperationCanceledException is caught here, since OpenAsync and
        /// ReceiveHandler log their own exceptions.
        /// </summary>
        private static async void ReadDeviceReports()
        {
            Logger.WriteToLog("[ReadDeviceReports] ");
            if (_VideoBarRecieiverUSBClient == null)
            {
                Logger.WriteToLog("[ReadDeviceReports] _interfaceHandler == null");
                return;
            }

            try
            {
                // OpenAsync runs TryOpen on the thread pool. Without a synchronization context,
                // the rest of this method continues on a thread-pool thread.
                var openSuccessful = await _VideoBarRecieiverUSBClient.OpenAsync();
                if (openSuccessful)
                {
                    _VideoBarRecieiverUSBClient.ReceiveHandler();
                }
                else
                {
                    Logger.WriteToLog("[ReadDeviceReports] Open Failed");
                }


            }
            catch(OperationCanceledException ex)
            {
                Logger.WriteToLog("[ReadDeviceReports] OperationCanceledException" + ex.Message);
            }
            Logger.WriteToLog("[ReadDeviceReports]  Done!");
        }
        /// <summary>
        /// Repeats the device search, opens a second, independent client on the first match and
        /// writes report id 0x0D with data byte 1. The client is disposed and cleared before
        /// returning, so only the receiver client keeps a stream open.
        /// </summary>
        static void SendDetailRequest()
        {
            string deviceID = string.Empty;
            string VENDOR_ID = "14BE";
            string PRODUCT_ID = "0096";
            bool ReportID1Exist = false;
            bool ReportID2Exist = false;
            try
            {
                var deviceList = HidSharp.DeviceList.Local;
                var devices = deviceList.GetHidDevices();
                Logger.WriteToLog("[SendDetailRequest] List Devices founded");
                foreach (var device in devices)
                {
                    Logger.WriteToLog("[SendDetailRequest] Device=" + device.ToString() + " VID: " + device.VendorID.ToString("X4") + " PID: " + device.ProductID.ToString("X4"));

                    if (device.VendorID.ToString("X4").ToUpper() == VENDOR_ID)
                    {
                        if (device.ProductID.ToString("X4").ToUpper() == PRODUCT_ID)
                        {
                            ReportID1Exist = false;
                            ReportID2Exist = false;
                            var reportDescriptor = device.GetReportDescriptor();
                            foreach (DeviceItem deviceItem in reportDescriptor.DeviceItems)
                            {
                                foreach (HidSharp.Reports.Report reportItem in deviceItem.InputReports)
                                {
                                    if (reportItem.ReportID == 1)
                                    {
                                        ReportID1Exist = true;
                                    }
                                    if (reportItem.ReportID == 2)
                                    {
                                        ReportID2Exist = true;
                                    }
                                }
                                if (ReportID2Exist == true)
                                {
                                    if (ReportID1Exist == true)
                                    {
                                        _VideoBarSenderUSBClient = new VideoBarUSBClient(device);
                                        Logger.WriteToLog("[SendDetailRequest] Found Video Bar and interface");
                                        byte rID = 0x0D; // to 13 decimal
                                        byte data = 0x01;
                                        Logger.WriteToLog("[SendDetailRequest] interfaceHandler DevicePath =" + _VideoBarSenderUSBClient.DevicePath);
                                        // The write is attempted even when Open fails. In that
                                        // case Write finds a null stream and returns false, which
                                        // is logged as "Write failed".
                                        if (_VideoBarSenderUSBClient.Open())
                                        {
                                            Logger.WriteToLog("[SendDetailRequest] Open ok");
                                        }
                                        // Sends three bytes: 0D-01-00.
                                        var status = _VideoBarSenderUSBClient.Write(rID, data);
                                        var statusString = string.Empty;
                                        if (status)
                                            statusString = "Write successful ";
                                        else
                                            statusString = "Write failed ";
                                        Logger.WriteToLog("[SendDetailRequest] Send Report Status =" + statusString);
                                        _VideoBarSenderUSBClient.Dispose();
                                        _VideoBarSenderUSBClient = null;
                                        Logger.WriteToLog("[SendDetailRequest] End of SendDetailRequest");
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[SendDetailRequest] Exception ex=" + ex.Message);
            }
            Logger.WriteToLog("[SendDetailRequest] End of SendDetailRequest");
        }
    }
}
