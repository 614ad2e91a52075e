/*
 * Reads two text values from a USB HID device that matches a fixed vendor and product ID, writes
 * them as JSON to a fixed file, then sends two settings writes to the same device and reads both
 * settings back into the log. Each device exchange runs the same way: enumerate connected HID
 * devices, pick the match whose output reports include ID 100, and send a chain of 65-byte reports
 * whose first byte is a report ID (100 upward for path strings, 115 for a value). A two-byte
 * request follows; the read methods then poll the device's read queue for up to 15 seconds before
 * calling CleanUp. Main runs the first two reads under a one-shot 10-second timer whose handler
 * writes placeholder JSON and ends the process. Errors are logged and come back as empty strings
 * or false instead of being rethrown.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using System.Timers;

namespace VerchkFlexHub
{
    /// <summary>
    /// All members are static, and ResponseTimer is the only state kept outside method locals;
    /// every device method enumerates, opens and cleans up the device on its own, so the methods
    /// can run in any order.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Main creates a fresh timer before each guarded read and sets this back to null
        /// afterwards, so between reads it holds no timer; the Elapsed handler does not read it.
        /// </summary>
        public static System.Timers.Timer ResponseTimer;

        /// <summary>
        /// Win32 ShowWindow; wFlags is the show command, and Main passes 0, which hides the window.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, uint wFlags);

        /// <summary>
        /// Win32 call that returns the handle of the console attached to this process, or
        /// IntPtr.Zero when there is none.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Runs the steps in a fixed order: read the version, read the address, write the JSON
        /// file, send the two settings writes, then read both settings back for the log. An
        /// exception at any step lands in the catch below and skips every later step.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {

                //Here hide the screen this way.
                var handle = GetConsoleWindow();
                // With no console attached, the handle is zero and the hide call is skipped.
                if (handle != IntPtr.Zero)
                {
                    ShowWindow(handle, 0);
                }


                Logger.DeleteLogFile();
                Logger.WriteToLog("Starting Version Checker");
                Vitem vitem = null;
                string version = String.Empty;
                string itemname = @"Flex-Hub";
                string ipa = string.Empty;

                // 10 * 1000 milliseconds gives a 10-second limit for the whole GetVersion call,
                // including device enumeration and the report sends.
                ResponseTimer = new System.Timers.Timer(10 * 1000);
                // With AutoReset false, Elapsed is raised at most once per timer.
                ResponseTimer.AutoReset = false;
                ResponseTimer.Elapsed += OnResponseTimer_Elapsed;
                ResponseTimer.Start();
                // GetVersion blocks this thread. Its own response wait allows 15 seconds, so a
                // device that never answers hits this 10-second timer first, and the handler then
                // ends the process before GetVersion returns.
                version = GetVersion();
                // Stopping the timer and detaching the handler right after the read stops a late
                // tick from overwriting the real result with the placeholder or ending the process
                // during later steps.
                ResponseTimer.Stop();
                ResponseTimer.Elapsed -= OnResponseTimer_Elapsed;
                ResponseTimer = null;

                //Relax
                System.Threading.Thread.Sleep(500);

                //Lest see if we have version
                ResponseTimer = new System.Timers.Timer(10 * 1000);
                // The second timer is independent of the first, so GetIPA gets its own full 10
                // seconds.
                ResponseTimer.AutoReset = false;
                ResponseTimer.Elapsed += OnResponseTimer_Elapsed;
                ResponseTimer.Start();
                ipa = GetIPA();
                ResponseTimer.Stop();
                ResponseTimer.Elapsed -= OnResponseTimer_Elapsed;
                ResponseTimer = null;

                // Only an empty version picks the placeholder. In that case any address GetIPA
                // returned is dropped, and "0000" with an empty address is written, the same
                // values the timeout handler writes.
                if (version.Length > 0)
                {
                    vitem = new Vitem(itemname, version, ipa);
                }
                else
                {
                    vitem = new Vitem(itemname, "0000", "");
                }

                //Serialize
                string json = JsonConvert.SerializeObject(vitem);
                // WriteAllText replaces the whole file. The timeout handler writes to the same
                // path, so readers of the file see either the real values or the placeholder. If
                // the write throws, for example because the folder is missing, Main's catch runs
                // and the settings steps are skipped.
                System.IO.File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\FlexHub\VerchkFlexHub.json", json);

                Logger.WriteToLog("Finish Version Checker");

                //Disable the auto update
                Logger.WriteToLog("Now set AutoUpdateMasterIsEnabled to false");
              
                // The bool results of both setters are ignored here; whether each send worked
                // shows up only in the log lines those methods write.
                SetDisableAutoUpdate();

                Logger.WriteToLog("Finish set AutoUpdateMasterIsEnabled to false");

                Logger.WriteToLog("Now set IsCloudUpdateEnabled to false");
                SetIsCloudUpdateEnabled(false);
                Logger.WriteToLog("Finish set IsCloudUpdateEnabled to false");


                //Now Check the values

                Logger.WriteToLog("Now Check changes values");

                // Both read-backs log the device's answer inside the method. temp is overwritten,
                // so nothing here acts on the values, and these calls run without the 10-second
                // timer, so only their own 15-second wait limits them.
                string temp = AutoUpdateMasterIsEnabled();
                temp = IsCloudUpdateEnabled();

            }
            catch (Exception ex)
            {
                // Only the message is logged, with no stack trace, and the process then returns
                // from Main normally.
                Logger.WriteToLog("Exception in Main ex=" + ex.Message);
            }
        }



        /// <summary>
        /// Raised on a thread-pool thread while Main's thread is still inside GetVersion or GetIPA.
        /// The handler does not wait for that call; it writes the placeholder and ends the process
        /// itself.
        /// </summary>
        static void OnResponseTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            Logger.WriteToLog("[OnResponseTimer] On Response Timer Elapsed");
            string version = String.Empty;
            string itemname = @"Flex-Hub";
            string ipa = string.Empty;

            //Create a json file still with name so we can display it
            string json = JsonConvert.SerializeObject(new Vitem(itemname, "0000", ""));
            // The same path and placeholder values as Main's empty-version branch, so a timed-out
            // run still leaves a file with the item name.
            System.IO.File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\FlexHub\VerchkFlexHub.json", json);
            Logger.WriteToLog("[OnResponseTimer] Finish Version checker with No details because of a timeout while wait for Response");
            // Environment.Exit ends the whole process, including Main's blocked thread, with exit
            // code 0, the same code as a normal run.
            Environment.Exit(0);
        }


        /// <summary>
        /// Returns the device's answer to a version query with quotes and spaces removed. The
        /// result is empty if no device matches, no reply arrives within 15 seconds, or an
        /// exception is thrown.
        /// </summary>
        static string GetVersion()
        {
            string varv = String.Empty;

            try
            {

                Logger.WriteToLog("Check for Flex-Hub in avaiable USB");
                ushort usagePage, usage;
                //VID=14BE
                //PID=0086
                USBInterface.USBHidInterface.USBHIDDeviceDetails[] detailList = USBInterface.USBHidInterface.getConnectedDevices();

                // Both hex strings parse into ushort. usagePage is the value compared with each
                // device's VID and usage the value compared with its PID.
                ushort.TryParse("14be", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usagePage);
                ushort.TryParse("0086", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usage);

                int cnt = 0;
                // -1 means no device has been picked. Later it holds an index into detailList, not
                // into any report list.
                int indext = -1;
                foreach (USBInterface.USBHidInterface.USBHIDDeviceDetails dev in detailList)
                {
                    // Only a device matching both VID and PID is opened and inspected; every other
                    // entry just advances cnt.
                    if (dev.PID == usage && dev.VID == usagePage)
                    {
                        string test = String.Format("Vid={0} - Pid={1}", dev.VID, dev.PID);
                        Logger.WriteToLog("" + dev.product + "-" + dev.devicePath);
                        Logger.WriteToLog("Now checking available reports");
                        USBInterface.USBHidInterface.HID_DEVICE hidDevice = new USBInterface.USBHidInterface.HID_DEVICE();
                        // Fills hidDevice's OutputData and InputData from the device at that path.
                        // Those lists are used only to choose the device and to log.
                        USBInterface.USBHidInterface.OpenFillHIDDeviceDetails(dev.devicePath, ref hidDevice);

                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} -OutputData  ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                            // Any output report with ID 100 marks this device as the target. cnt
                            // counts every entry in detailList, so indext = cnt indexes that
                            // array, and if several devices match, the last one found wins.
                            if ((valueachtung.ReportID == 100))
                            {
                                Logger.WriteToLog("Founded the right output report needed...");
                                indext = cnt;
                            }
                        }   

                        // Input reports are only logged; they do not affect which device is
                        // chosen.
                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} - InputData ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                        }

                    }
                    cnt++;
                }


                if (indext == -1)
                {
                    Logger.WriteToLog("Device not found");
                }
                else
                {
                    // The query is sent as a path of strings on rising report IDs, "DeviceInfo" on
                    // 100 and "DeviceVersion" on 101. For example, "DeviceInfo" becomes a 65-byte
                    // buffer: 100, then the 10 ASCII bytes, then 54 zeros.
                    int reportIDX = 100;
                    byte[] s1 = SetOutMsgBuffer("DeviceInfo", 63);
                    byte[] w1 = SetReportOutBuffer((byte)reportIDX, s1, 64);
                    // A failed send is only logged, and the remaining sends and the wait still
                    // run.
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w1) == true)
                        Logger.WriteToLog("Send DeviceInfo OK..");
                    else
                        Logger.WriteToLog("Failed Sending DeviceInfo ...");


                    int reportIDX1 = 101;
                    byte[] s2 = SetOutMsgBuffer("DeviceVersion", 63);
                    byte[] w2 = SetReportOutBuffer((byte)reportIDX1, s2, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w2) == true)
                        Logger.WriteToLog("Send DeviceVersion OK..");
                    else
                        Logger.WriteToLog("Failed Sending DeviceVersion ...");

                    // The read stream is started before the two-byte request is sent, so it is
                    // already set up when the device replies to that request.
                    USBInterface.USBHidInterface.InitReadStream(ref detailList[indext]);

                    // This request is sent as a raw two-byte array, not padded through
                    // SetReportOutBuffer. Its second byte is the same one
                    // AutoUpdateMasterIsEnabled sends.
                    byte[] s3 = new byte[] { (byte)'v', 0x02 };
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, s3) == true)
                        Logger.WriteToLog("Send Process Request  OK..");
                    else
                        Logger.WriteToLog("Failed ...");


                    Logger.WriteToLog("Now waiting on response.");
                    Object Object1 = null;
                    DateTime myTime1 = DateTime.UtcNow;
                    // The loop ends after the first message is popped, because PopMsg sets
                    // Object1, or when the 15-second break fires. Only the first queued message is
                    // ever used.
                    do
                    {
                        // The queue is polled with no sleep between checks, so this thread stays
                        // busy for up to 15 seconds.
                        if (detailList[indext].ReadQueue.Count() > 0)
                        {
                            detailList[indext].ReadQueue.PopMsg(ref Object1);

                            // The message is treated as a char array. Its first 3 chars are
                            // skipped, the rest is copied into a 256-char buffer, and every '\0'
                            // is removed, including the unused tail of the buffer. A message
                            // longer than 259 chars makes Array.Copy throw, and the catch then
                            // returns an empty string.
                            char[] ttt = new char[((char[])Object1).Length - 3];
                            char[] ttt2 = new char[256];
                            Array.Copy(((char[])Object1), 3, ttt2, 0, ((char[])Object1).Length - 3);
                            ttt2 = ttt2.Where(x => x != '\0').ToArray();
                            string strrrr = new string(ttt2);

                            Logger.WriteToLog("Rec=" + strrrr);
                            Logger.WriteToLog("Check for unwanted char");


                            // Double quotes become spaces and then all spaces are removed, so a
                            // payload of "1.2" in quotes comes back as 1.2 with no quotes or
                            // spaces.
                            varv = strrrr.Replace('\"', ' ');
                            varv = varv.Replace(" ", "");
                            Logger.WriteToLog("Version=" + varv);

                        }

                        //Escape this after 15 seconds
                        DateTime newDateTime = DateTime.UtcNow;

                        // The limit is measured from myTime1, taken just before the loop, so the
                        // 15 seconds cover only the wait and not the earlier sends.
                        if ((newDateTime.Subtract(myTime1).TotalSeconds) > 15)
                        {
                            Logger.WriteToLog("Timeout waiting for response for version details!!!!!");
                            break;

                        }

                    } while (Object1 == null);

                    Logger.WriteToLog("Clean up time of USB Interface!!!!!");
                    // CleanUp runs after a reply and after a timeout alike, but not when an
                    // exception skips to the catch.
                    USBInterface.USBHidInterface.CleanUp(ref detailList[indext]);
                }


            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception in GetVersion ex=" + ex.Message);
            }
            // varv stays empty unless a reply was parsed.
            return varv;

        }


        /// <summary>
        /// Works like GetVersion but sends a seven-string path on report IDs 100 to 106 and a
        /// different second request byte. After the wait it also turns brackets and line breaks
        /// into spaces.
        /// </summary>
        static string GetIPA()
        {
            string varv = String.Empty;

            try
            {

                Logger.WriteToLog("Check for Flex-Hub in avaiable USB");
                ushort usagePage, usage;
                //VID=14BE
                //PID=0086
                USBInterface.USBHidInterface.USBHIDDeviceDetails[] detailList = USBInterface.USBHidInterface.getConnectedDevices();

                ushort.TryParse("14be", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usagePage);
                ushort.TryParse("0086", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usage);

                int cnt = 0;
                int indext = -1;
                foreach (USBInterface.USBHidInterface.USBHIDDeviceDetails dev in detailList)
                {
                    if (dev.PID == usage && dev.VID == usagePage)
                    {
                        string test = String.Format("Vid={0} - Pid={1}", dev.VID, dev.PID);
                        Logger.WriteToLog("" + dev.product + "-" + dev.devicePath);
                        Logger.WriteToLog("Now checking available reports");
                        USBInterface.USBHidInterface.HID_DEVICE hidDevice = new USBInterface.USBHidInterface.HID_DEVICE();
                        USBInterface.USBHidInterface.OpenFillHIDDeviceDetails(dev.devicePath, ref hidDevice);

                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} -OutputData  ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                            if ((valueachtung.ReportID == 100))
                            {
                                Logger.WriteToLog("Founded the right output report needed...");
                                indext = cnt;
                            }
                        }
                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} - InputData ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                        }

                    }
                    cnt++;
                }


                if (indext == -1)
                {
                    Logger.WriteToLog("Device not found");
                }
                else
                {
                    // The path strings go in this order: "NetworkAdapters", "Adapters",
                    // "EthernetLan", "IPv4", "Addresses", "0", "Address", and the report ID rises
                    // by one for each. The string "0" is sent as one ASCII character, not as a
                    // number.
                    int reportIDX = 100;
                    byte[] s1 = SetOutMsgBuffer("NetworkAdapters", 63);
                    byte[] w1 = SetReportOutBuffer((byte)reportIDX, s1, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w1) == true)
                        Logger.WriteToLog("Send NetworkAdapters OK..");
                    else
                        Logger.WriteToLog("Failed Sending NetworkAdapters ...");

                    reportIDX = 101;
                    byte[] s2 = SetOutMsgBuffer("Adapters", 63);
                    byte[] w2 = SetReportOutBuffer((byte)reportIDX, s2, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w2) == true)
                        Logger.WriteToLog("Send Adapters OK..");
                    else
                        Logger.WriteToLog("Failed Sending Adapters ...");

                    reportIDX = 102;
                    byte[] s3 = SetOutMsgBuffer("EthernetLan", 63);
                    byte[] w3 = SetReportOutBuffer((byte)reportIDX, s3, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w3) == true)
                        Logger.WriteToLog("Send EthernetLan OK..");
                    else
                        Logger.WriteToLog("Failed Sending EthernetLan ...");

                    reportIDX = 103;
                    byte[] s4 = SetOutMsgBuffer("IPv4", 63);
                    byte[] w4 = SetReportOutBuffer((byte)reportIDX, s4, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w4) == true)
                        Logger.WriteToLog("Send IPv4 OK..");
                    else
                        Logger.WriteToLog("Failed Sending IPv4 ...");

                    reportIDX = 104;
                    byte[] s5 = SetOutMsgBuffer("Addresses", 63);
                    byte[] w5 = SetReportOutBuffer((byte)reportIDX, s5, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w5) == true)
                        Logger.WriteToLog("Send Addresses OK..");
                    else
                        Logger.WriteToLog("Failed Sending Addresses ...");

                    reportIDX = 105;
                    byte[] s6 = SetOutMsgBuffer("0", 63);
                    byte[] w6 = SetReportOutBuffer((byte)reportIDX, s6, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w6) == true)
                        Logger.WriteToLog("Send 0 OK..");
                    else
                        Logger.WriteToLog("Failed Sending 0 ...");

                    reportIDX = 106;
                    byte[] s7 = SetOutMsgBuffer("Address", 63);
                    byte[] w7 = SetReportOutBuffer((byte)reportIDX, s7, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w7) == true)
                        Logger.WriteToLog("Send Address OK..");
                    else
                        Logger.WriteToLog("Failed Sending Address ...");


                    // As in GetVersion, the read stream is started before the request that makes
                    // the device reply.
                    USBInterface.USBHidInterface.InitReadStream(ref detailList[indext]);

                    byte[] s8 = new byte[] { (byte)'v', 0x07 };
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, s8) == true)
                        Logger.WriteToLog("Send Process Request  OK..");
                    else
                        Logger.WriteToLog("Failed ...");


                    Logger.WriteToLog("Now waiting on response.");
                    Object Object1 = null;
                    DateTime myTime1 = DateTime.UtcNow;
                    do
                    {
                        if (detailList[indext].ReadQueue.Count() > 0)
                        {
                            detailList[indext].ReadQueue.PopMsg(ref Object1);

                            // Same parsing as in GetVersion: the first 3 chars are skipped, NULs
                            // are removed, and the payload is limited to 256 chars.
                            char[] ttt = new char[((char[])Object1).Length - 3];
                            char[] ttt2 = new char[256];
                            Array.Copy(((char[])Object1), 3, ttt2, 0, ((char[])Object1).Length - 3);
                            ttt2 = ttt2.Where(x => x != '\0').ToArray();
                            string strrrr = new string(ttt2);

                            Logger.WriteToLog("Rec=" + strrrr);
                            Logger.WriteToLog("Check for unwanted char");


                            // Quotes and spaces are removed here, so spaces added by the bracket
                            // step after the loop stay in the result.
                            varv = strrrr.Replace('\"', ' ');
                            varv = varv.Replace(" ", "");
                            Logger.WriteToLog("Version=" + varv);

                        }

                        //Escape this after 15 seconds
                        DateTime newDateTime = DateTime.UtcNow;

                        if ((newDateTime.Subtract(myTime1).TotalSeconds) > 15)
                        {
                            Logger.WriteToLog("Timeout waiting for response IP details!!!!!");
                            break;

                        }

                    } while (Object1 == null);

                    // After the loop, brackets, newlines and carriage returns become spaces. For
                    // example, a reply of a quoted x inside square brackets becomes [x] after the
                    // quote step, and then " x " with a leading and trailing space.
                    Logger.WriteToLog("Clean up time of USB Interface!!!!!");

                    //Cleanup
                    varv = varv.Replace('[', ' ');
                    varv = varv.Replace(']', ' ');
                    varv = varv.Replace('\n', ' ');
                    varv = varv.Replace('\r', ' ');

                    // CleanUp comes after the string cleanup, so the device is released only on
                    // the not-found path's absence of a device or when an exception skips it.
                    USBInterface.USBHidInterface.CleanUp(ref detailList[indext]);

                    Logger.WriteToLog("ipa=" + varv);
                }


            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception in GetIPA ex=" + ex.Message);
            }
            return varv;

        }



        /// <summary>
        /// Returns the ASCII bytes of msg with no padding or terminator; characters outside ASCII
        /// become '?'. Padding to the report size is done by SetReportOutBuffer.
        /// </summary>
        static byte[] SetOutMsgBuffer(string msg, int bufferSize)
        {
            return Encoding.ASCII.GetBytes(msg);
        }

        /// <summary>
        /// Builds a buffer of bufferSize + 1 bytes, with the report ID in byte 0 and msg copied
        /// from byte 1, leaving the rest zero. With bufferSize 64 and "IPv4" under ID 103, the
        /// buffer is 103, 'I', 'P', 'v', '4', followed by 60 zeros.
        /// </summary>
        static byte[] SetReportOutBuffer(byte rID, byte[] msg, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize + 1];
            int hmm = 0;
            buffer[0] = rID;

            try
            {

                // If msg is longer than bufferSize, the write past the end throws. The catch logs
                // it, and the buffer goes out holding the first bufferSize message bytes, for
                // example 64 of a 70-byte message.
                for (int j = 1; j < (msg.Length + 1); j++)
                {
                    buffer[j] = msg[hmm++];
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception in SetReportOutBuffer ex=" + ex.Message);
            }

            return buffer;
        }


        /// <summary>
        /// Sends a three-string path on report IDs 100 to 102, then "true" or "false" on report ID
        /// 115, then a two-byte request. It does not start the read stream and does not wait for
        /// any reply.
        /// </summary>
        static bool SetIsCloudUpdateEnabled(bool s)
        {
            bool retval = false;
            try
            {
                Logger.WriteToLog("Set CloudUpdateEnabled to Status =" + s.ToString());
                USBInterface.USBHidInterface.USBHIDDeviceDetails[] detailList = USBInterface.USBHidInterface.getConnectedDevices();

                ushort usagePage, usage;
                ushort.TryParse("14be", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usagePage);
                ushort.TryParse("0086", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usage);

                int cnt = 0;
                int indext = -1;
                foreach (USBInterface.USBHidInterface.USBHIDDeviceDetails dev in detailList)
                {
                    if (dev.PID == usage && dev.VID == usagePage)
                    {
                        Logger.WriteToLog("Now checking available reports");
                        USBInterface.USBHidInterface.HID_DEVICE hidDevice = new USBInterface.USBHidInterface.HID_DEVICE();
                        USBInterface.USBHidInterface.OpenFillHIDDeviceDetails(dev.devicePath, ref hidDevice);

                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} -OutputData  ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                            if ((valueachtung.ReportID == 100))
                            {
                                Logger.WriteToLog("Founded the right output report needed...");
                                indext = cnt;
                            }
                        }
                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} - InputData ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                        }

                    }
                    cnt++;
                }


                // Without a matching device, nothing is sent and the method returns false.
                if (indext == -1)
                {
                    Logger.WriteToLog("Device not found");
                }
                else
                {

                      int reportIDX = 100;
                    byte[] s0 = SetOutMsgBuffer("CloudSettings", 63);
                    byte[] w = SetReportOutBuffer((byte)reportIDX, s0, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w) == true)
                        Logger.WriteToLog("Send CloudSettings OK..");
                    else
                        Logger.WriteToLog("Failed CloudSettings ...");



                    reportIDX = 101;
                    byte[] ss = SetOutMsgBuffer("XioCloud", 63);
                    byte[] ww = SetReportOutBuffer((byte)reportIDX, ss, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, ww) == true)
                        Logger.WriteToLog("Send XioCloud OK..");
                    else
                        Logger.WriteToLog("Failed XioCloud ...");



                    reportIDX = 102;
                    byte[] s1 = SetOutMsgBuffer("IsCloudUpdateEnabled", 63);
                    byte[] w1 = SetReportOutBuffer((byte)reportIDX, s1, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w1) == true)
                        Logger.WriteToLog("Send IsCloudUpdateEnabled  OK..");
                    else
                        Logger.WriteToLog("Failed IsCloudUpdateEnabled ...");



                    reportIDX = 115;
                    // Both branches below set valbool, so this initial value only matters if the
                    // branches change.
                    String valbool = "true";
                    if (s == true)
                    {
                        valbool = "true";
                        Logger.WriteToLog("Setting IsCloudUpdateEnabled to true");
                    }
                    else
                    {
                        valbool = "false";
                        Logger.WriteToLog("Setting IsCloudUpdateEnabled to false");
                    }
                    // The bool is sent as the lowercase text "true" or "false", not as a byte.
                    byte[] s2 = SetOutMsgBuffer(valbool, 63);
                    byte[] w2 = SetReportOutBuffer((byte)reportIDX, s2, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w2) == true)
                        Logger.WriteToLog("Send IsCloudUpdateEnabled Status OK..");
                    else
                        Logger.WriteToLog("Failed IsCloudUpdateEnabled Status...");

                    //Process config changes transaction
                    byte[] s3 = new byte[] { (byte)'v', 0x53 };
                    // The second byte here differs from the one SetDisableAutoUpdate sends, so
                    // each setter ends with its own request.
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, s3) == true)
                    {
                        Logger.WriteToLog("Send HidReport Process Action OK..");
                        // retval depends only on this last send; earlier failed sends are logged
                        // but still allow a true result.
                        retval = true;
                    }
                    else
                        Logger.WriteToLog("Failed HidReport Process Action...");



                    // CleanUp is called even though this method never calls InitReadStream.
                    USBInterface.USBHidInterface.CleanUp(ref detailList[indext]);



                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception in SetIsCloudUpdateEnabled ex=" + ex.Message);
            }

            return retval;
        }


        /// <summary>
        /// Sends the two-string path "AutoUpdateMaster", "IsEnabled" on report IDs 100 and 101,
        /// then the fixed text "false" on report ID 115, then a two-byte request. The method takes
        /// no parameter, so the value is always "false".
        /// </summary>
        static bool SetDisableAutoUpdate()
        {
            bool retval = false;
            try
            {
                Logger.WriteToLog("Call set DisableAutoUpdate to false");
                USBInterface.USBHidInterface.USBHIDDeviceDetails[] detailList = USBInterface.USBHidInterface.getConnectedDevices();

                ushort usagePage, usage;
                ushort.TryParse("14be", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usagePage);
                ushort.TryParse("0086", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usage);

                int cnt = 0;
                int indext = -1;
                foreach (USBInterface.USBHidInterface.USBHIDDeviceDetails dev in detailList)
                {
                    if (dev.PID == usage && dev.VID == usagePage)
                    {
                        Logger.WriteToLog("Now checking available reports");
                        USBInterface.USBHidInterface.HID_DEVICE hidDevice = new USBInterface.USBHidInterface.HID_DEVICE();
                        USBInterface.USBHidInterface.OpenFillHIDDeviceDetails(dev.devicePath, ref hidDevice);

                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} -OutputData  ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                            if ((valueachtung.ReportID == 100))
                            {
                                Logger.WriteToLog("Founded the right output report needed...");
                                indext = cnt;
                            }
                        }
                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} - InputData ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                        }

                    }
                    cnt++;
                }


                if (indext == -1)
                {
                    Logger.WriteToLog("Device not found");
                }
                else
                {

                    int reportIDX = 100;
                    byte[] s = SetOutMsgBuffer("AutoUpdateMaster", 63);
                    byte[] w = SetReportOutBuffer((byte)reportIDX, s, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w) == true)
                        Logger.WriteToLog("Send AutoUpdateMaster OK..");
                    else
                        Logger.WriteToLog("Failed AutoUpdateMaster ...");



                    reportIDX = 101;
                    byte[] s1 = SetOutMsgBuffer("IsEnabled", 63);
                    byte[] w1 = SetReportOutBuffer((byte)reportIDX, s1, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w1) == true)
                        Logger.WriteToLog("Send IsEnabled OK..");
                    else
                        Logger.WriteToLog("Failed IsEnabled ...");


                    //IsEnabled
                    reportIDX = 115;
                    // Unlike SetIsCloudUpdateEnabled, the value is fixed here and not chosen by a
                    // parameter.
                    String valbool = "false";
                    Logger.WriteToLog("Setting IsEnabled to false");

                    byte[] s2 = SetOutMsgBuffer(valbool, 63);
                    byte[] w2 = SetReportOutBuffer((byte)reportIDX, s2, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w2) == true)
                        Logger.WriteToLog("Send IsEnabled Status OK..");
                    else
                        Logger.WriteToLog("Failed IsEnabled Status...");

                    
                    // retval below becomes true only if this final two-byte send succeeds,
                    // whatever happened to the earlier sends.
                    byte[] s3 = new byte[] { (byte)'v', 0x52 };
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, s3) == true)
                    {
                        Logger.WriteToLog("Send HidReport Process Action OK..");
                        retval = true;
                    }
                    else
                        Logger.WriteToLog("Failed HidReport Process Action...");
                  



                    // The device is released here only on the found-device path; the not-found
                    // path opens nothing that needs cleanup in this method.
                    USBInterface.USBHidInterface.CleanUp(ref detailList[indext]);



                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception in SetDisableAutoUpdate ex=" + ex.Message);
            }

            return retval;

        }



        /// <summary>
        /// Reads back the setting written by SetDisableAutoUpdate. It sends the same two path
        /// strings on IDs 100 and 101 and then the same request bytes as GetVersion, and it returns
        /// the first reply with quotes and spaces removed, or an empty string.
        /// </summary>
        static string AutoUpdateMasterIsEnabled()
        {
            string varv = String.Empty;

            try
            {

                Logger.WriteToLog("Check for Flex-Hub in avaiable USB");
                ushort usagePage, usage;
                //VID=14BE
                //PID=0086
                USBInterface.USBHidInterface.USBHIDDeviceDetails[] detailList = USBInterface.USBHidInterface.getConnectedDevices();

                ushort.TryParse("14be", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usagePage);
                ushort.TryParse("0086", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usage);

                int cnt = 0;
                int indext = -1;
                foreach (USBInterface.USBHidInterface.USBHIDDeviceDetails dev in detailList)
                {
                    if (dev.PID == usage && dev.VID == usagePage)
                    {
                        string test = String.Format("Vid={0} - Pid={1}", dev.VID, dev.PID);
                        Logger.WriteToLog("" + dev.product + "-" + dev.devicePath);
                        Logger.WriteToLog("Now checking available reports");
                        USBInterface.USBHidInterface.HID_DEVICE hidDevice = new USBInterface.USBHidInterface.HID_DEVICE();
                        USBInterface.USBHidInterface.OpenFillHIDDeviceDetails(dev.devicePath, ref hidDevice);

                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} -OutputData  ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                            if ((valueachtung.ReportID == 100))
                            {
                                Logger.WriteToLog("Founded the right output report needed...");
                                indext = cnt;
                            }
                        }
                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} - InputData ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                        }

                    }
                    cnt++;
                }


                if (indext == -1)
                {
                    Logger.WriteToLog("Device not found");
                }
                else
                {

                    // The path here matches the one SetDisableAutoUpdate sends, but no report ID
                    // 115 value follows, so the device only gets the path and the read request.
                    int reportIDX = 100;
                    byte[] s1 = SetOutMsgBuffer("AutoUpdateMaster", 63);
                    byte[] w1 = SetReportOutBuffer((byte)reportIDX, s1, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w1) == true)
                        Logger.WriteToLog("Send AutoUpdateMaster OK..");
                    else
                        Logger.WriteToLog("Failed Sending AutoUpdateMaster ...");

                    reportIDX = 101;
                    byte[] s2 = SetOutMsgBuffer("IsEnabled", 63);
                    byte[] w2 = SetReportOutBuffer((byte)reportIDX, s2, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w2) == true)
                        Logger.WriteToLog("Send IsEnabled OK..");
                    else
                        Logger.WriteToLog("Failed Sending IsEnabled ...");




                    // The read stream starts before the request, as in the other read methods.
                    USBInterface.USBHidInterface.InitReadStream(ref detailList[indext]);

                    byte[] s3 = new byte[] { (byte)'v', 0x02 };
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, s3) == true)
                        Logger.WriteToLog("Send Process Request  OK..");
                    else
                        Logger.WriteToLog("Failed ...");


                    Logger.WriteToLog("Now waiting on response.");
                    Object Object1 = null;
                    DateTime myTime1 = DateTime.UtcNow;
                    do
                    {
                        // The same busy poll and single-message rule as in GetVersion; the
                        // 15-second limit below is measured from myTime1.
                        if (detailList[indext].ReadQueue.Count() > 0)
                        {
                            detailList[indext].ReadQueue.PopMsg(ref Object1);

                            // The first 3 chars are dropped and NULs are removed. A
                            // longer-than-259-char message throws, and the catch then returns an
                            // empty string.
                            char[] ttt = new char[((char[])Object1).Length - 3];
                            char[] ttt2 = new char[256];
                            Array.Copy(((char[])Object1), 3, ttt2, 0, ((char[])Object1).Length - 3);
                            ttt2 = ttt2.Where(x => x != '\0').ToArray();
                            string strrrr = new string(ttt2);

                            Logger.WriteToLog("Rec=" + strrrr);
                            Logger.WriteToLog("Check for unwanted char");


                            varv = strrrr.Replace('\"', ' ');
                            varv = varv.Replace(" ", "");
                            Logger.WriteToLog("AutoUpdateMaster - IsEnabled =" + varv);

                        }

                        //Escape this after 15 seconds
                        DateTime newDateTime = DateTime.UtcNow;

                        if ((newDateTime.Subtract(myTime1).TotalSeconds) > 15)
                        {
                            Logger.WriteToLog("Timeout waiting for response for version details!!!!!");
                            break;

                        }

                    } while (Object1 == null);

                    Logger.WriteToLog("Clean up time of USB Interface!!!!!");
                    // CleanUp runs after both a reply and a timeout.
                    USBInterface.USBHidInterface.CleanUp(ref detailList[indext]);
                }


            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception in GetVersion ex=" + ex.Message);
            }
            return varv;

        }



        /// <summary>
        /// Reads back the setting written by SetIsCloudUpdateEnabled. It uses the same three path
        /// strings on IDs 100 to 102 and a request byte of its own, then parses the first reply
        /// like the other read methods.
        /// </summary>
        static string IsCloudUpdateEnabled()
        {
            string varv = String.Empty;

            try
            {

                Logger.WriteToLog("Check for Flex-Hub in avaiable USB");
                ushort usagePage, usage;
                //VID=14BE
                //PID=0086
                USBInterface.USBHidInterface.USBHIDDeviceDetails[] detailList = USBInterface.USBHidInterface.getConnectedDevices();

                ushort.TryParse("14be", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usagePage);
                ushort.TryParse("0086", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out usage);

                int cnt = 0;
                int indext = -1;
                foreach (USBInterface.USBHidInterface.USBHIDDeviceDetails dev in detailList)
                {
                    if (dev.PID == usage && dev.VID == usagePage)
                    {
                        string test = String.Format("Vid={0} - Pid={1}", dev.VID, dev.PID);
                        Logger.WriteToLog("" + dev.product + "-" + dev.devicePath);
                        Logger.WriteToLog("Now checking available reports");
                        USBInterface.USBHidInterface.HID_DEVICE hidDevice = new USBInterface.USBHidInterface.HID_DEVICE();
                        USBInterface.USBHidInterface.OpenFillHIDDeviceDetails(dev.devicePath, ref hidDevice);

                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} -OutputData  ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                            if ((valueachtung.ReportID == 100))
                            {
                                Logger.WriteToLog("Founded the right output report needed...");
                                indext = cnt;
                            }
                        }
                        foreach (USBInterface.USBHidInterface.HID_DATA valueachtung in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} - InputData ReportID={1} ", USBInterface.USBHidInterface.numToHexString(valueachtung.UsagePage), (valueachtung.ReportID)));
                        }

                    }
                    cnt++;
                }


                if (indext == -1)
                {
                    Logger.WriteToLog("Device not found");
                }
                else
                {
                    // This path matches the one SetIsCloudUpdateEnabled sends before its value
                    // report.
                    int reportIDX = 100;
                    byte[] s1 = SetOutMsgBuffer("CloudSettings", 63);
                    byte[] w1 = SetReportOutBuffer((byte)reportIDX, s1, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w1) == true)
                        Logger.WriteToLog("Send CloudSettings OK..");
                    else
                        Logger.WriteToLog("Failed Sending CloudSettings ...");



                    reportIDX = 101;
                    byte[] s2 = SetOutMsgBuffer("XioCloud", 63);
                    byte[] w2 = SetReportOutBuffer((byte)reportIDX, s2, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w2) == true)
                        Logger.WriteToLog("Send XioCloud OK..");
                    else
                        Logger.WriteToLog("Failed Sending XioCloud ...");



                    reportIDX = 102;
                    byte[] s3 = SetOutMsgBuffer("IsCloudUpdateEnabled", 63);
                    byte[] w3 = SetReportOutBuffer((byte)reportIDX, s3, 64);
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, w3) == true)
                        Logger.WriteToLog("Send IsCloudUpdateEnabled OK..");
                    else
                        Logger.WriteToLog("Failed Sending IsCloudUpdateEnabled ...");




                    // The read stream starts before the request that makes the device reply.
                    USBInterface.USBHidInterface.InitReadStream(ref detailList[indext]);

                    // This second byte differs from the one the other read methods send, so the
                    // request tells this query apart from the others.
                    byte[] s4 = new byte[] { (byte)'v', 0x03 };
                    if (USBInterface.USBHidInterface.SendRawHidReport(detailList[indext].devicePath, s4) == true)
                        Logger.WriteToLog("Send Process Request  OK..");
                    else
                        Logger.WriteToLog("Failed ...");


                    Logger.WriteToLog("Now waiting on response.");
                    Object Object1 = null;
                    DateTime myTime1 = DateTime.UtcNow;
                    do
                    {
                        // Polled with no sleep. The loop ends after the first message or once more
                        // than 15 seconds have passed since myTime1.
                        if (detailList[indext].ReadQueue.Count() > 0)
                        {
                            detailList[indext].ReadQueue.PopMsg(ref Object1);

                            // The same fixed 3-char skip, 256-char limit and NUL removal as the
                            // other read methods; an overlong message makes Array.Copy throw.
                            char[] ttt = new char[((char[])Object1).Length - 3];
                            char[] ttt2 = new char[256];
                            Array.Copy(((char[])Object1), 3, ttt2, 0, ((char[])Object1).Length - 3);
                            ttt2 = ttt2.Where(x => x != '\0').ToArray();
                            string strrrr = new string(ttt2);

                            Logger.WriteToLog("Rec=" + strrrr);
                            Logger.WriteToLog("Check for unwanted char");


                            // Quotes and spaces are removed, so a quoted true or false comes back
                            // as plain true or false.
                            varv = strrrr.Replace('\"', ' ');
                            varv = varv.Replace(" ", "");
                            Logger.WriteToLog("CloudSettings - XioCloud - IsCloudUpdateEnabled =" + varv);

                        }

                        //Escape this after 15 seconds
                        DateTime newDateTime = DateTime.UtcNow;

                        if ((newDateTime.Subtract(myTime1).TotalSeconds) > 15)
                        {
                            Logger.WriteToLog("Timeout waiting for response for version details!!!!!");
                            break;

                        }

                    } while (Object1 == null);

                    Logger.WriteToLog("Clean up time of USB Interface!!!!!");
                    // The device is released whether a reply arrived or the wait timed out.
                    USBInterface.USBHidInterface.CleanUp(ref detailList[indext]);
                }


            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception in GetVersion ex=" + ex.Message);
            }
            // Empty when no device matched, no reply arrived, or an exception was caught.
            return varv;

        }


    }
}
