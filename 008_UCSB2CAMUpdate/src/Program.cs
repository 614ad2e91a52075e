/*
 * Console updater that takes a host address as its first argument and finds a HID device with a
 * fixed vendor and product id that exposes input reports 1 and 2. It sends that device a manifest
 * URL on report 0x0A, waits a second, then sends an update-now request on report 0x0B.
 * CheckForUCSB2CAMDevice must run first, because it creates the shared static
 * _VideoBarSenderUSBClient that the send helpers write through; SendUpdateDetails disposes that
 * client at the end. The outcome becomes the exit code: 0 on success, 1001 or 1002 for a failed
 * send step, 1000 for exceptions and 1111 when no argument is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using HidSharp;
using HidSharp.Reports;

namespace UCSB2CAMUpdate
{
    class Program
    {

        /// <summary>
        /// Set from args[0] and used as the host of the manifest URL; nothing beyond its presence
        /// is checked.
        /// </summary>
        static string IPAddress = string.Empty;
        static VideoBarUSBClient _VideoBarSenderUSBClient = null;


        static int Main(string[] args)
        {

            try
            {
               // The old log is deleted before InitID and the first write, so this run's log
               // begins empty.
               Logger.DeleteLogFile();
               Logger.InitID();
               Logger.WriteToLog("[Main] Start ....");
                
                if (args.Length > 0)
                {
                    IPAddress = args[0];

                }
                else
                {
                  Logger.WriteToLog("IPAddress = ["+ IPAddress + "] not valid. Returning error  state");
                  // Environment.Exit ends the process here with code 1111, so the return below is
                  // not reached.
                  Environment.Exit(1111);
                  return 1111;
                }

                Logger.WriteToLog("IPAddress = ["+ IPAddress + "]");
                 

                // Blocks until the update flow finishes; the status is 0 or one of 1000, 1001 and
                // 1002.
                int status = SendUpdateDetails(args).GetAwaiter().GetResult();

              
                if (status == 0)
                {
                    Logger.WriteToLog("Update status = " + status);
                    return 0;
                }
                else
                {
                   Logger.WriteToLog("Update status = failed");
                   Environment.Exit(status);
                   return status;
                }

              

            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[Main] ex=" + ex.Message);
                Environment.Exit(1000);
                return 1000;
                
            }
            

        }
        /// <summary>
        /// Runs device detection and then the two send steps in order, mapping the first failure to
        /// a code. A manifest failure gives 1001 and skips update-now, an update-now failure gives
        /// 1002, and an exception keeps the initial 1000. The client is disposed whether or not the
        /// steps succeeded.
        /// </summary>
        static private async Task<int> SendUpdateDetails(string[] args)
        {
            int status = 1000;
            try
            {
                
                Logger.WriteToLog("[SendUpdateDetails] Starting Updater for UCSB2CAM device");
                string _forDevicePath = string.Empty;

                HidDevice hidDevice = null;

                // Also sets _VideoBarSenderUSBClient on a match; with no match the path is empty,
                // SendMainfestURLAsync then finds a null client, and the result is 1001.
                _forDevicePath = CheckForUCSB2CAMDevice(ref hidDevice);
                Logger.WriteToLog("[SendUpdateDetails] Path = " + _forDevicePath);


                if (SendMainfestURLAsync().GetAwaiter().GetResult())
                {
                    Logger.WriteToLog("[SendUpdateDetails] Send Mainfest URL status = OK");
                    Logger.WriteToLog("[SendUpdateDetails] Now delay for a bit. before sending Update Now command");
                    // One-second pause between the manifest report and the update-now report, as
                    // the log line above announces.
                    Thread.Sleep(1000);
                    Logger.WriteToLog("[SendUpdateDetails] Now send command");
                    if (SendFirmwareUpdateNowRequestAsync().GetAwaiter().GetResult())
                    {
                        Logger.WriteToLog("[SendUpdateDetails] Send Update Now command status =  OK");
                        status = 0;
                    }
                    else
                    {
                         Logger.WriteToLog("[SendUpdateDetails] Send Update Now command status =  Failed");
                        
                         status = 1002;
                    }
                        
                    
                }
                else
                {
                     Logger.WriteToLog("[SendUpdateDetails] Send Mainfest URL status =  Failed");
                     status = 1001;
                }
                Logger.WriteToLog("[SendUpdateDetails] Updater Done ....");




            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[SendUpdateDetails] " + ex.Message);
            }

            if (_VideoBarSenderUSBClient != null)
            {
                Logger.WriteToLog("[FetchUSBDetails] Calling cleanup for VideoBarSenderUSBClient");
                _VideoBarSenderUSBClient.Dispose();
            }

            return status;
        }

        /// <summary>
        /// Scans local HID devices and returns the path of the first device whose ids match and
        /// whose descriptor has input reports 1 and 2. Returns an empty string when none match or
        /// enumeration throws.
        /// </summary>
        static private string CheckForUCSB2CAMDevice(ref HidDevice hidDevice)
        {
            String _DevicePath = String.Empty;

            string _VID = "14BE";
            string _PID = "0096";
           
            bool bReportID_0x1_Found = false;
            bool bReportID_0x2_Found = false;

           
            try
            {
                var devices = DeviceList.Local.GetHidDevices();
                Logger.WriteToLog("[CheckForUCSB2CAMDevice] List Devices founded");
                foreach (var device in devices)
                {
                     string VID = device.VendorID.ToString("X");
                     string PID = device.ProductID.ToString("X");
                     Logger.WriteToLog("[CheckForUCSB2CAMDevice] Device=" + device.ToString() + " VID: " + VID + " PID: " + PID);

                     // Ids are compared as four-digit uppercase hex, so a product id of 0x96
                     // becomes "0096"; the log line above uses unpadded "X" and would show "96".
                     if (device.VendorID.ToString("X4").ToUpper() == _VID)
                     {
                       if (device.ProductID.ToString("X4").ToUpper() == _PID)
                        {
                            // The flags reset for each device but not for each device item, so IDs
                            // 1 and 2 may sit in different items of one device; the check after
                            // each item succeeds once both have been seen.
                            bReportID_0x1_Found = false;
                            bReportID_0x2_Found = false;
                            var descriptor = device.GetReportDescriptor();
                            foreach (var deviceItem in descriptor.DeviceItems)
                            {
                                foreach (var report in deviceItem.InputReports)
                                {
                                    if (report.ReportID == 0x1)
                                    {
                                        bReportID_0x1_Found = true;
                                    }
                                    if (report.ReportID == 0x2)
                                    {
                                        bReportID_0x2_Found = true;
                                    }
                                }
                                if (bReportID_0x2_Found)
                                {
                                    if (bReportID_0x1_Found)
                                    {
                                        hidDevice = device;

                                        // The shared client is created only here, and both send
                                        // helpers depend on it.
                                        _VideoBarSenderUSBClient = new VideoBarUSBClient(device);
                                                   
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

            
            return _DevicePath;


        }

        static private async Task<bool> SendMainfestURLAsync()
        {
            bool status = false;

            try
            {
                Logger.WriteToLog("[SendMainfestURLAsync] ");
                if (_VideoBarSenderUSBClient != null)
                {
                    // The stream opened here is the one SendFirmwareUpdateNowRequestAsync later
                    // writes through; if opening fails, status stays false.
                    if (await _VideoBarSenderUSBClient.OpenAsync())
                    {
                        Logger.WriteToLog("[SendMainfestURLAsync] open interfaceHandler = OK. Path=" + _VideoBarSenderUSBClient.DevicePath);


                        string _URL = "";

                        _URL = string.Format("https://{0}/ccsupdate.txt", IPAddress);
                        Logger.WriteToLog("[SendMainfestURLAsync] Will try to submit URL=[" + _URL + "]");
                        status = await SendStringValueReport("0A", _URL);

                    }
                    else
                    {
                        Logger.WriteToLog("[SendMainfestURLAsync] Open Failed");
                    }
                }
                else
                {
                    Logger.WriteToLog("[SendMainfestURLAsync] _interfaceHandler == null");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[SendMainfestURLAsync] Execpetion=" + ex.Message);
            }


            return status;
        }

        /// <summary>
        /// Parses the report ID as hex. For report 0x0A the text is sent as UTF-8; any other ID
        /// treats it as space-separated hex bytes, e.g. "01 FF" becomes {0x01, 0xFF}. A bad hex
        /// token throws, is logged and yields false.
        /// </summary>
        private static async Task<bool> SendStringValueReport(String ReportID, String reportData)
        {
            bool status = false;

            if (IPAddress == null)
                return false;

            try
            {
                byte _reportId = byte.Parse(ReportID, System.Globalization.NumberStyles.HexNumber);




                if (_reportId == 0x0A)
                {
                    byte[] _ReportDataBuffer = Encoding.UTF8.GetBytes(reportData);
                    status = await _VideoBarSenderUSBClient.WriteAsync(_reportId, _ReportDataBuffer);
                }
                else
                {
                    byte[] _ReportDataBuffer = reportData.Split(' ').Select(b => Convert.ToByte(b, 16)
                   ).ToArray();
                    status = await _VideoBarSenderUSBClient.WriteAsync(_reportId, _ReportDataBuffer);
                }

                string _result = string.Empty;
                _result = (status ? "Write successful " : "Write failed ");
                Logger.WriteToLog("[SendStringValueReport] Send Report Status =" + _result);



            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[SendStringValueReport] Execpetion=" + ex.Message);
            }

            return status;
        }

        /// <summary>
        /// Sends report 0x0B with the single payload byte 0x01 through the stream opened by
        /// SendMainfestURLAsync.
        /// </summary>
        static private async Task<bool> SendFirmwareUpdateNowRequestAsync()
        {
            bool status = false;

            try
            {
                status = await SendNumberValueReport("0B", "01");

            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[SendFirmwareUpdateNowRequestAsync] Execpetion=" + ex.Message);
            }


            return status;
        }

        /// <summary>
        /// Uses the same hex parsing as the non-0x0A branch of SendStringValueReport, so "01"
        /// yields a one-byte payload; it returns false at once when no client exists.
        /// </summary>
        private static async Task<bool> SendNumberValueReport(String ReportID, String reportData)
        {
            bool status = false;

            if (_VideoBarSenderUSBClient == null)
                return false;

            try
            {
                byte _reportId = byte.Parse(ReportID, System.Globalization.NumberStyles.HexNumber);

                byte[] _ReportDataBuffer = reportData.Split(' ').Select(b => Convert.ToByte(b, 16)
                   ).ToArray();

                Logger.WriteToLog("[SendNumberValueReport] interfaceHandler DevicePath =" + _VideoBarSenderUSBClient.DevicePath);

                Logger.WriteToLog("[SendNumberValueReport] reportId =" + _reportId.ToString());

                Logger.WriteToLog("[SendNumberValueReport] payload size =" + _ReportDataBuffer.Length.ToString());

                status = await _VideoBarSenderUSBClient.WriteAsync(_reportId, _ReportDataBuffer);


                string _result = string.Empty;
                _result = (status ? "Write successful " : "Write failed ");
                Logger.WriteToLog("[SendNumberValueReport] Send Report Status =" + _result);

            }
            catch (Exception ex)
            {
                Logger.WriteToLog("[SendNumberValueReport] Execpetion=" + ex.Message);
            }

            return status;
        }


    }
}
