/*
 * Copies an upgrade package named in an INI file onto a USB device's mass-storage volume and then
 * triggers a reboot over HID. Main finds the device among connected HID devices by a fixed VID/PID
 * pair plus an output report with ID 100, asks it over HID for its volume label, then looks for a
 * Windows drive with that label. If no drive matches, it sends a sequence of HID reports to switch
 * mass storage on, reboots the device, waits for it to leave and rejoin the USB list, and polls
 * for the drive. No static field holds state: values move only through parameters, ref arguments
 * and return values. The process ends through Environment.Exit with 0 on success or one of four
 * nonzero codes that marks the stage that stopped it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using USBInterface;

namespace FlexHubUpgrader
{
    /// <summary>
    /// Holds the whole flow as static methods, so each helper enumerates HID devices and reopens
    /// the device it needs on its own rather than reusing a handle from an earlier call.
    /// </summary>
    class Program
    {

        /// <summary>
        /// Win32 import used only by IniReadValue; the function copies at most size-1 characters
        /// plus a terminating null into retVal, and writes the default string when the file,
        /// section or key is missing.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal,
            int size, string filePath);


        /// <summary>
        /// A missing file, section or key yields the empty default rather than an exception, so
        /// callers must treat "" as not found; values longer than 254 characters come back cut off
        /// because the buffer holds 255 characters including the terminator.
        /// </summary>
        public static string IniReadValue(string Section, string Key)
        {
            // Absolute path, independent of the working directory; Main prefixes the same folder
            // to the package name, so both must change together if the package location moves.
            string filePath = "C:\\Program Files\\Crestron\\CCS400\\Packages\\FlexHub\\update.ini";

            StringBuilder temp = new StringBuilder(255);
            // The returned character count is ignored; the StringBuilder content is the result.
            GetPrivateProfileString(Section, Key, "", temp, 255, filePath);
            return temp.ToString();
        }

        /// <summary>
        /// Runs the stages in a fixed order: HID detection, label query, drive lookup, optional
        /// mass-storage enable plus reboot cycle, package copy, final reboot. Early failures call
        /// Environment.Exit directly from inside the try block, so neither the catch nor the
        /// closing log line runs for codes 1000, 1001 and 1003; every other path, exceptions
        /// included, falls through to the final check that exits with 0 or 1004.
        /// </summary>
        static void Main(string[] args)
        {
            // Set only after the package is copied and the reboot report is accepted; it alone
            // picks exit code 0 over 1004.
            bool success = false;
            // Becomes true when some HID device with the matching VID/PID lists output report 100,
            // and stays true even if a later matching device lacks that report.
            bool foundFlexDevice = false;
            bool foundFlexDriveAttach = false;
            // Guards the final reboot: it is set only after File.Copy returns without throwing.
            bool foundDriveToUploadPackageTo = false;

            string sPackageFileName = string.Empty;
            string sFullPackageFilePath = string.Empty;
            // Starts as a drive root such as "E:\" once the drive is found, and later has the
            // package name appended to become the copy destination.
            string targetLocation = string.Empty;

            // Volume labels are compared ordinally without case, so "HUBDRIVE" matches "hubdrive"
            // regardless of the machine culture.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            Logger.DeleteLogFile();

            Logger.WriteToLog("Starting Flex Hub Upgrader");

            Logger.WriteToLog("First check if Flex Hub USB is attach");

            try
            {
                // Filled by GetMassStorageName through ref; stays empty while the device gives no
                // reply.
                string flexDrivename = string.Empty;

                // Get a list of connected HID devices
                USBHidInterface.USBHIDDeviceDetails[] list = USBHidInterface.getConnectedDevices();

                // See if we can find a match to the Flex Hub interface device
                UInt16.TryParse("14be", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 deviceVID);
                // Both IDs are parsed from hex text with the invariant culture; the same two
                // literals are repeated in every helper that enumerates devices, so changing the
                // target device means editing each copy.
                UInt16.TryParse("0086", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 devicePID);


                int deviceCnt = 0;
                // Every enumerated device is logged, matching or not, which leaves a record of
                // what was attached when detection fails.
                foreach (USBHidInterface.USBHIDDeviceDetails deviceDetails in list)
                {
                    Logger.WriteToLog(string.Format(" Vid={0} - Pid={1} Manufacturer={2} Product={3} DevicePath={4}", deviceDetails.VID.ToString("X"), deviceDetails.PID.ToString("X"),
                                                                         deviceDetails.manufacturer, deviceDetails.product, deviceDetails.devicePath));

                    // A match needs both VID and PID; a device with the right VID but another PID
                    // is only logged.
                    if (deviceDetails.PID == devicePID && deviceDetails.VID == deviceVID)
                    {
                        Logger.WriteToLog("Found Flex Hub interface");
                        Logger.WriteToLog("Now checking available reports");

                        USBHidInterface.HID_DEVICE hidDevice = new USBHidInterface.HID_DEVICE();
                        // Opening the device fills hidDevice with its report lists; only the
                        // output list decides a match, while the input list is written to the log.
                        USBHidInterface.OpenFillHIDDeviceDetails(deviceDetails.devicePath, ref hidDevice);
                        foreach (USBHidInterface.HID_DATA item in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} -OutputData  ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                            // Output report 100 is the same ID every helper requires before it
                            // picks a device index, so a VID/PID match without it is treated as
                            // the wrong interface.
                            if (item.ReportID == 100)
                            {
                                Logger.WriteToLog("Founded the right output report needed...");
                                foundFlexDevice = true;
                            }
                        }

                        foreach (USBHidInterface.HID_DATA item in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} - InputData ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                        }
                        if (foundFlexDevice == false)
                        {
                            Logger.WriteToLog("Found Flex Hub interface but not the right one");
                        }

                    }
                    deviceCnt++;
                }

                // Without a usable interface the else branch exits with 1003 at once.
                if (foundFlexDevice)
                {
                    Logger.WriteToLog("");
                    Logger.WriteToLog("");
                    Logger.WriteToLog("Founded Flex Hub USB attach");
                    Logger.WriteToLog("Now need to find Flex Hub drive is attach");
                    Logger.WriteToLog("");
                    Logger.WriteToLog("");

                    Logger.WriteToLog("Now need to get the Mass Storage device Name");


                    // Queries the device over HID for its volume label; the result lands in
                    // flexDrivename through ref and the bool return is not consulted here.
                    GetMassStorageName(ref flexDrivename);

                    if (flexDrivename.Length < 1)
                    {
                        Logger.WriteToLog("Did not get the drive name. Will try a few times more");
                        // Up to five more attempts, each after a 5 second pause, and each call can
                        // also wait up to 15 seconds for a reply, so this adds roughly 100 seconds
                        // at most.
                        for (int i = 0; i < 5; i++)
                        {
                            Thread.Sleep(5000);

                            GetMassStorageName(ref flexDrivename);

                            if (flexDrivename.Length > 1)
                                break;

                        }
                        if (flexDrivename.Length < 1)
                        {
                            Logger.WriteToLog("Did not get the drive name. Will try the default name");
                            // Fallback label used when no reply carried a name; the drive search
                            // below then looks for a volume with exactly this label, ignoring
                            // case.
                            flexDrivename = "Crestron";
                        }

                    }
                    else
                    {

                        Logger.WriteToLog("");
                        Logger.WriteToLog("");
                        Logger.WriteToLog("Got Mass Storage Name from the FlexHub device Name=" + flexDrivename);
                        Logger.WriteToLog("");
                        Logger.WriteToLog("");



                    }

                    if (flexDrivename.Length < 1)
                    {
                        Logger.WriteToLog("Unable to get drive Name. So cannot continue.");
                        Logger.WriteToLog("Exiting with status = 1000");

                        Environment.Exit(1000);
                        return;

                    }
                    // Scans all drives once; if several ready volumes carry the label, the last
                    // one in enumeration order becomes targetLocation.
                    DriveInfo[] allDrives = DriveInfo.GetDrives();

                    foreach (DriveInfo d in allDrives)
                    {
                        // VolumeLabel throws IOException for a drive that is not ready, such as an
                        // empty card reader, so such drives are skipped.
                        if (!d.IsReady)
                            continue;
                        Logger.WriteToLog("Found Drive=" + d.Name + " Name=" + d.VolumeLabel);

                        if (comparer.Compare(flexDrivename, d.VolumeLabel) == 0)
                        {
                            foundFlexDriveAttach = true;
                            // The drive name is its root directory, for example "E:\", which
                            // already ends in a separator so the package name can be appended
                            // directly later.
                            targetLocation = d.Name;
                        }
                    }


                    // No matching volume means the device's mass storage has to be switched on,
                    // which here takes a HID settings write followed by a reboot cycle.
                    if (foundFlexDriveAttach == false)
                    {
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog("Didn't find the Drive. So need to enable the MassStorage drive and reboot the FlexHub.");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");


                        Logger.WriteToLog("Setting the Mass Storafe Flag to true.");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");

                        // SetMassStorageStatus reports success only when its final two-byte report
                        // is accepted; a false result ends the run with 1001.
                        if (SetMassStorageStatus(true))
                        {
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog("Set MassStorage Status to true. Now reboot and wait!! Should take close to 5 mins !!!!");
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog(" ");

                            // Each pass reboots the device, waits for it to leave and rejoin the
                            // USB list, then reads back the enable flag; there are up to five
                            // passes, and each can block for roughly ten minutes in the worst
                            // case.
                            for (int x = 0; x < 5; x++)
                            {
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog("Check if the MassStorage flag has been set to true");
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog(" ");
                                // True only when the device came back and its reply contained
                                // "true"; a reboot report that fails to send, a device that never
                                // disappears, or one that never returns all count as false.
                                if (RebootFlexHubAndWaitCheckMassStorageEnableStatus() == true)
                                {
                                    Logger.WriteToLog(" ");
                                    Logger.WriteToLog(" ");
                                    Logger.WriteToLog("Check if the MassStorage flag has been set to true");
                                    break;
                                }

                                Logger.WriteToLog(" ");
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog("MassStorage flag has not been set to true . So lets try again");
                                SetMassStorageStatus(true); // no sure why sometimes this can fail. just do it again
                            }

                            // Polls the drive list every 10 seconds for up to 30 checks; on a
                            // match it sets foundFlexDriveAttach and targetLocation through ref,
                            // which the next block relies on. On failure only a message is logged
                            // and foundFlexDriveAttach stays false.
                            if (WaitForDrive(ref foundFlexDriveAttach, ref targetLocation, comparer, flexDrivename) == false)
                            {
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog("Looks like reboot didn't happen. Lets just try it one more time !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog(" ");

                            }
                        }
                        else // error - can't change Mass Storage sttatus
                        {
                            Logger.WriteToLog("Unable to enable the drive. So cannot continue.");
                            Logger.WriteToLog("Exiting with status = 1001");

                            Environment.Exit(1001);
                            return;


                        }

                    }

                    // Reached both when the label matched on the first scan and after the enable
                    // cycle found the drive.
                    if (foundFlexDriveAttach)
                    {
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog("Found the Flex Hub Drive attach");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog("Now check for upgrade package file name");

                        // The INI value holds only the file name; an empty value leaves the full
                        // path as the folder itself, and File.Exists returns false for a
                        // directory, so the run logs the miss and ends with 1004.
                        sPackageFileName = IniReadValue("Details", "Package");

                        sFullPackageFilePath = "C:\\Program Files\\Crestron\\CCS400\\Packages\\FlexHub\\";
                        sFullPackageFilePath += sPackageFileName;
                        Logger.WriteToLog("Upgrade package file name=" + sPackageFileName);

                        // A missing package skips both the copy and the reboot, so success stays
                        // false.
                        if (File.Exists(sFullPackageFilePath) == false)
                        {
                            Logger.WriteToLog("Cannot find Upgrade package file name=" + sFullPackageFilePath);
                        }
                        else
                        {
                            Logger.WriteToLog("Now copy upgrade package to the FlexHub drive");

                            Logger.WriteToLog("Copy ->" + sFullPackageFilePath + " to " + targetLocation);
                            try
                            {
                                // Example: root "E:\" and package "pkg.bin" give "E:\pkg.bin"; the
                                // log line above was written before this, so it still shows the
                                // bare root.
                                targetLocation = targetLocation + sPackageFileName;

                                // Overwrite is true, so a package file already on the drive is
                                // replaced instead of making File.Copy throw.
                                File.Copy(sFullPackageFilePath, targetLocation, true);


                                Logger.WriteToLog("");
                                Logger.WriteToLog("");
                                Logger.WriteToLog("Finish copying file...");
                                Logger.WriteToLog("");
                                Logger.WriteToLog(" ");


                                // Only reached when File.Copy returned, so a copy exception leaves
                                // this false and the reboot is never requested.
                                foundDriveToUploadPackageTo = true;
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteToLog("Something happen when trying to copy file to FlexHub drive");
                                Logger.WriteToLog("Exception copy file ex=" + ex.Message);
                            }

                            if (foundDriveToUploadPackageTo)
                            {

                                Logger.WriteToLog(" ");
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog("Now send request to reboot the FlexHub");
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog(" ");

                                // Sends the reboot report once with no retry; a failed send leaves
                                // success false and the run ends with 1004.
                                if (RebootFlexHub() == true)
                                {
                                    Logger.WriteToLog(" ");
                                    Logger.WriteToLog(" ");
                                    Logger.WriteToLog("Sent to reboot request to FlexHub = OK");
                                    Logger.WriteToLog("  ");
                                    Logger.WriteToLog(" ");
                                    success = true;




                                }



                            }
                        }



                    }
                    else
                    {

                        // Reached when the drive never appeared after the enable cycle; the flow
                        // then exits with 1004 below.
                        Logger.WriteToLog("Didn't find the Flex Hub USB attach");
                    }
                }
                else
                {
                    Logger.WriteToLog("Didn't find the Flex Hub USB attach");
                    Logger.WriteToLog("Exiting with status = 1003");


                    // Environment.Exit ends the process here, so the outer catch and the final log
                    // line do not run on this path.
                    Environment.Exit(1003);

                }

            }
            catch (Exception ex)
            {

                // An exception that a helper did not catch itself, such as one from DriveInfo or
                // IniReadValue, is logged here and the run falls through to the final exit check
                // with success still false.
                Logger.WriteToLog("Exception in Main ex=" + ex.Message);
            }



            // Written only on paths that reach the end of Main; exits taken earlier skip it.
            Logger.WriteToLog("Finish Flex Hub Upgrader");


            // place exit for checking
            if (success == true)
            {

                Logger.WriteToLog("Exiting with status = 0");
                Environment.Exit(0);
                return;
            }
            else
            {
                // Covers every completed path that did not both copy the package and get the
                // reboot report accepted, including a caught exception.
                Logger.WriteToLog("Exiting with status = 1004");

                Environment.Exit(1004);

            }


        }

        /// <summary>
        /// Runs one reboot cycle and checks its result: reboot request, wait for the device to
        /// vanish from the HID list for up to 300 seconds, wait for it to reappear with output
        /// report 100 for up to 300 seconds, then read back the mass-storage enable flag. A failure
        /// at any stage returns false, and the worst case is about ten minutes plus the 15 second
        /// reply timeout.
        /// </summary>
        private static bool RebootFlexHubAndWaitCheckMassStorageEnableStatus()
        {
            bool success = false;
            try
            {
                if (RebootFlexHub() == true)
                {
                    Logger.WriteToLog(" ");
                    Logger.WriteToLog(" ");
                    Logger.WriteToLog("Sent the reboot request now wait for device to come online again");
                    Logger.WriteToLog(" ");
                    Logger.WriteToLog(" ");

                    // Waiting for removal first shows the reboot actually began; without it, the
                    // presence check below could succeed at once against the device that had not
                    // yet gone down.
                    if ( CheckForFlexHubRemovefromUSBList ( 300 ) == true ) // check for 5 mins
                    {

                        if ( CheckForFlexHubInUSBList ( 300 ) == true ) // check for 5 mins
                        {
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog("FlexHub remove from USB attach List.");
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog(" ");

                            Logger.WriteToLog(" ");
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog("Now wait for FlexHub to come back online ( Max wait of 5 mins)");
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog(" ");

                            // The status query enumerates and opens the device afresh, so it reads
                            // the value reported after the restart.
                            if (GetMassStorageIsEnableStatus() == true)
                            {
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog("Checking Mass Storage IsEnable Status = true");
                                Logger.WriteToLog(" ");
                                Logger.WriteToLog(" ");
                                return true;

                            }
                        }
                        else
                        {
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog("Flex hub has not come back!!!!!");
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog(" ");

                        }

                    }




                }



            }
            catch (Exception ex)
            {

                Logger.WriteToLog("[RebootFlexHubAndWaitCheckMassStorageEnableStatus] Exception ex=" + ex.Message);

            }


            return success;

        }

        /// <summary>
        /// Combines RebootFlexHub with the same drive poll WaitForDrive uses; the poll runs only if
        /// the reboot report was accepted. Because CheckForDrive never resets FlexHubDriveAttach, a
        /// caller passing true gets success after the first 10 second pause.
        /// </summary>
        private static bool RebootFlexHubAndWaitForDrive(ref bool FlexHubDriveAttach, ref string targetLocation, StringComparer comparer, string MassStorageName)
        {
            bool success = false;
            try
            {
                if (RebootFlexHub() == true)
                {
                    // 30 checks at 10 seconds each gives the 5 minute limit; the sleep comes
                    // before each check, so the first look happens 10 seconds after the reboot
                    // request.
                    for (int i = 0; i < 30; i++) // 5 minutes wait for reboot
                    {

                        System.Threading.Thread.Sleep(10000);

                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog("Now time check if drive is up");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");

                        CheckForDrive(ref FlexHubDriveAttach, ref targetLocation, comparer, MassStorageName);
                        if (FlexHubDriveAttach == false)
                        {

                            Logger.WriteToLog("Still waiting !!!!");

                        }
                        else
                        {
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog("Drive is now up");
                            Logger.WriteToLog(" ");
                            Logger.WriteToLog(" ");
                            success = true;
                            break;

                        }

                    }



                }



            }
            catch (Exception ex)
            {

                Logger.WriteToLog("[RebootFlexHubAndWaitForDrive] Exception ex=" + ex.Message);

            }


            return success;

        }

        /// <summary>
        /// Polls without sending anything, for callers that already triggered a reboot; at most 30
        /// checks 10 seconds apart, returning true at the first check that finds the label. A drive
        /// that is already present is still only seen after the first 10 second pause.
        /// </summary>
        private static bool WaitForDrive(ref bool FlexHubDriveAttach, ref string targetLocation, StringComparer comparer, string MassStorageName)
        {
            bool success = false;
            try
            {
                for (int i = 0; i < 30; i++) // 5 minutes wait for reboot
                {

                    System.Threading.Thread.Sleep(10000);

                    Logger.WriteToLog(" ");
                    Logger.WriteToLog(" ");
                    Logger.WriteToLog("Now time check if drive is up");
                    Logger.WriteToLog(" ");
                    Logger.WriteToLog(" ");

                    // CheckForDrive writes through the same refs this method received, so the
                    // caller's flag and target root are updated directly rather than copied back
                    // at the end.
                    CheckForDrive(ref FlexHubDriveAttach, ref targetLocation, comparer, MassStorageName);
                    if (FlexHubDriveAttach == false)
                    {

                        Logger.WriteToLog("Still waiting !!!!");

                    }
                    else
                    {
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog("Drive is now up");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");
                        success = true;
                        break;

                    }

                }




            }
            catch (Exception ex)
            {

                Logger.WriteToLog("[WaitForDrive] Exception ex=" + ex.Message);

            }


            return success;

        }

        /// <summary>
        /// Only ever sets FlexHubDriveAttach to true and targetLocation to the last matching root.
        /// With no match, both keep their incoming values. Drives that are not ready are skipped,
        /// since their VolumeLabel throws.
        /// </summary>
        private static void CheckForDrive(ref bool FlexHubDriveAttach, ref string targetLocation, StringComparer comparer, string MassStorageName)
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo d in allDrives)
            {
                if (!d.IsReady)
                    continue;
                Logger.WriteToLog("Found Drive=" + d.Name + " Name=" + d.VolumeLabel);

                // The comparer comes from the caller; Main passes an ordinal, case-insensitive
                // one, and the label must match in full, not as a prefix.
                if (comparer.Compare(MassStorageName, d.VolumeLabel) == 0)
                {
                    FlexHubDriveAttach = true;
                    targetLocation = d.Name;
                }
            }
        }

        /// <summary>
        /// Finds the device the same way as the other helpers and sends it one two-byte report;
        /// returns true only when SendRawHidReport accepts it. Once a device was picked, CleanUp
        /// runs for it whether or not the send worked.
        /// </summary>
        private static bool RebootFlexHub()
        {
            Logger.WriteToLog("[RebootFlexHub] calling Reboot Flex Hub");

            bool success = false;

            try
            {

                // Get a list of connected HID devices
                USBHidInterface.USBHIDDeviceDetails[] list = USBHidInterface.getConnectedDevices();

                // See if we can find a match to the Flex Hub interface device
                UInt16.TryParse("14be", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 deviceVID);
                UInt16.TryParse("0086", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 devicePID);


                // deviceCnt is incremented for every listed device, matching or not, so it stays
                // equal to the position in list and validDeviceIndex can index list directly; with
                // several matches the last one carrying report 100 wins.
                int deviceCnt = 0;
                int validDeviceIndex = -1;
                foreach (USBHidInterface.USBHIDDeviceDetails deviceDetails in list)
                {
                    if (deviceDetails.PID == devicePID && deviceDetails.VID == deviceVID)
                    {
                        string.Format("Vid={0} - Pid={1}", deviceDetails.VID, deviceDetails.PID);

                        // Console output only; the log receives the report lists below.
                        Console.WriteLine(deviceDetails.product);
                        Console.WriteLine(deviceDetails.product + "-" + deviceDetails.devicePath);

                        USBHidInterface.HID_DEVICE hidDevice = new USBHidInterface.HID_DEVICE();
                        USBHidInterface.OpenFillHIDDeviceDetails(deviceDetails.devicePath, ref hidDevice);
                        foreach (USBHidInterface.HID_DATA item in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} -OutputData  ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                            if (item.ReportID == 100)
                            {
                                Logger.WriteToLog("Founded the right output report needed...");
                                validDeviceIndex = deviceCnt;
                            }
                        }

                        foreach (USBHidInterface.HID_DATA item in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} - InputData ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                        }
                    }
                    deviceCnt++;
                }

                if (validDeviceIndex == -1)
                {
                    Logger.WriteToLog("Device not found");

                }
                else
                {

                    // This report is not built by SetReportOutBuffer: it is two bytes long with
                    // 122 in the first byte, not padded to 65 bytes like the segment reports.
                    byte[] outMsg1 = { 122, 0x1 };
                   

                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, outMsg1))
                    {
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog("Send Reboot OK..");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");
                        success = true;
                    }
                    else
                    {
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog("Send reboot command Failed ...");
                        Logger.WriteToLog(" ");
                        Logger.WriteToLog(" ");
                    }



                }

                Logger.WriteToLog("Clean up time of USB Interface!!!!!");
                // CleanUp receives the chosen list entry by ref and runs only when a device was
                // picked.
                if (validDeviceIndex != -1)
                    USBHidInterface.CleanUp(ref list[validDeviceIndex]);



            }
            catch (Exception ex)
            {

                Logger.WriteToLog("Exception in Reboot Flex Hub Ex=" + ex.Message);

            }

            return success;

        }

        /// <summary>
        /// Writes the mass-storage enable flag: six reports with IDs 100 to 105 carry the ASCII
        /// segments UsbPorts, DevicePorts, Device01, Endpoints, MassStorage and IsEnabled, report
        /// 115 carries "true" or "false", and the two-byte report {0x76, 0x56} goes last. A failed
        /// send is logged but never stops the sequence, and the return value reflects only that
        /// last report.
        /// </summary>
        private static bool SetMassStorageStatus(bool s)
        {

            bool success = false;

            try
            {

                Logger.WriteToLog("Set MassStorage to Status =" + s.ToString());

                // Get a list of connected HID devices
                USBHidInterface.USBHIDDeviceDetails[] list = USBHidInterface.getConnectedDevices();

                // See if we can find a match to the Flex Hub interface device
                UInt16.TryParse("14be", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 deviceVID);
                UInt16.TryParse("0086", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 devicePID);


                int deviceCnt = 0;
                int validDeviceIndex = -1;
                foreach (USBHidInterface.USBHIDDeviceDetails deviceDetails in list)
                {
                    if (deviceDetails.PID == devicePID && deviceDetails.VID == deviceVID)
                    {
                        Logger.WriteToLog("Now checking available reports");

                        USBHidInterface.HID_DEVICE hidDevice = new USBHidInterface.HID_DEVICE();
                        USBHidInterface.OpenFillHIDDeviceDetails(deviceDetails.devicePath, ref hidDevice);
                        foreach (USBHidInterface.HID_DATA item in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} -OutputData  ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                            if (item.ReportID == 100)
                            {
                                Logger.WriteToLog("Founded the right output report needed...");
                                validDeviceIndex = deviceCnt;
                            }
                        }

                        foreach (USBHidInterface.HID_DATA item in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} - InputData ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                        }
                    }
                    deviceCnt++;
                }

                if (validDeviceIndex == -1)
                {
                    Logger.WriteToLog("Device not found");

                }
                else
                {

                    // Each segment goes out in its own 65-byte report with IDs climbing from 100;
                    // the two query methods below reuse the same first five segments with the same
                    // IDs, so edits here must stay in step with them.
                    int r = 100;
                    byte[] s1 = SetOutMsgBuffer("UsbPorts", 63);
                    // Example: "UsbPorts" is 8 ASCII bytes, so b1 is 65 bytes with 100 at index 0,
                    // the 8 letters at indexes 1 to 8, and zeros from 9 to 64.
                    byte[] b1 = SetReportOutBuffer((byte)r, s1, 64);
                   
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b1))
                    {
                        Logger.WriteToLog("Send UsbPorts OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed UsbPorts ...");

                    }

                    r = 101;
                    byte[] s2 = SetOutMsgBuffer("DevicePorts", 63);
                    byte[] b2 = SetReportOutBuffer((byte)r, s2, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b2))
                    {
                        Logger.WriteToLog("Send DevicePorts OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed DevicePorts ...");

                    }

                    r = 102;
                    byte[] s3 = SetOutMsgBuffer("Device01", 63);
                    byte[] b3 = SetReportOutBuffer((byte)r, s3, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b3))
                    {
                        Logger.WriteToLog("Send Device01 OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed Device01...");

                    }

                    r = 103;
                    byte[] s4 = SetOutMsgBuffer("Endpoints", 63);
                    byte[] b4 = SetReportOutBuffer((byte)r, s4, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b4))
                    {
                        Logger.WriteToLog("Send Endpoints OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed Endpoints...");

                    }

                    r = 104;
                    byte[] s5 = SetOutMsgBuffer("MassStorage", 63);
                    byte[] b5 = SetReportOutBuffer((byte)r, s5, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b5))
                    {
                        Logger.WriteToLog("Send MassStorage OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed MassStorage...");

                    }

                    r = 105;
                    byte[] s6 = SetOutMsgBuffer("IsEnabled", 63);
                    byte[] b6 = SetReportOutBuffer((byte)r, s6, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b6))
                    {
                        Logger.WriteToLog("Send IsEnabled OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed IsEnabled...");

                    }


                    // The value report uses ID 115, apart from the 100 to 105 range that carries
                    // the segments.
                    r = 115;
                    // stst is reassigned in both branches, so only s decides the text sent.
                    string stst = "true";
                    if (s == true)
                    {
                        stst = "true";
                        Logger.WriteToLog("Setting MassStorageStatus to true");
                    }
                    else
                    {
                        stst = "false";
                        Logger.WriteToLog("Setting MassStorageStatus to false");

                    }

                    byte[] s7 = SetOutMsgBuffer(stst, 63);
                    byte[] b7 = SetReportOutBuffer((byte)r, s7, 64);

                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b7))
                    {
                        Logger.WriteToLog("Send MassStorage Status OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed MassStorage Status...");

                    }


                    // Sent after all segments and the value; its acceptance alone sets success.
                    byte[] outMsg8 = { 0x76, 0x56 };
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, outMsg8))
                    {
                        Logger.WriteToLog("Send HidReport Process Action OK..");
                        success = true;
                    }
                    else
                    {

                        Logger.WriteToLog("Failed HidReport Process Action...");

                    }



                    // CleanUp runs only on this branch, after every report was sent; an exception
                    // before it skips it.
                    USBHidInterface.CleanUp(ref list[validDeviceIndex]);

                }

            }
            catch (Exception ex)
            {

                Logger.WriteToLog("Exception in SetMassStorageStatus ex=" + ex.Message);
            }

            return success;

        }

        /// <summary>
        /// Reads the enable flag back using the same five segments plus IsEnabled, then starts the
        /// read stream, sends {0x76, 0x06} and polls the read queue for up to 15 seconds. Returns
        /// true when the trimmed reply contains the lowercase text "true"; no reply, a timeout or
        /// any exception gives false.
        /// </summary>
        private static bool GetMassStorageIsEnableStatus()
        {

            bool success = false;

            try
            {

                Logger.WriteToLog("Get Mass Storage IsEnable Status");

                // Get a list of connected HID devices
                USBHidInterface.USBHIDDeviceDetails[] list = USBHidInterface.getConnectedDevices();

                // See if we can find a match to the Flex Hub interface device
                UInt16.TryParse("14be", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 deviceVID);
                UInt16.TryParse("0086", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 devicePID);


                int deviceCnt = 0;
                int validDeviceIndex = -1;
                foreach (USBHidInterface.USBHIDDeviceDetails deviceDetails in list)
                {
                    if (deviceDetails.PID == devicePID && deviceDetails.VID == deviceVID)
                    {
                        Logger.WriteToLog("Now checking available reports");

                        USBHidInterface.HID_DEVICE hidDevice = new USBHidInterface.HID_DEVICE();
                        USBHidInterface.OpenFillHIDDeviceDetails(deviceDetails.devicePath, ref hidDevice);
                        foreach (USBHidInterface.HID_DATA item in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} -OutputData  ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                            if (item.ReportID == 100)
                            {
                                Logger.WriteToLog("Founded the right output report needed...");
                                validDeviceIndex = deviceCnt;
                            }
                        }

                        foreach (USBHidInterface.HID_DATA item in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} - InputData ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                        }
                    }
                    deviceCnt++;
                }

                if (validDeviceIndex == -1)
                {
                    Logger.WriteToLog("Device not found");

                }
                else
                {

                    int r = 100;
                    byte[] s1 = SetOutMsgBuffer("UsbPorts", 63);
                    byte[] b1 = SetReportOutBuffer((byte)r, s1, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b1))
                    {
                        Logger.WriteToLog("Send UsbPorts OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed UsbPorts ...");

                    }

                    r = 101;
                    byte[] s2 = SetOutMsgBuffer("DevicePorts", 63);
                    byte[] b2 = SetReportOutBuffer((byte)r, s2, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b2))
                    {
                        Logger.WriteToLog("Send DevicePorts OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed DevicePorts ...");

                    }

                    r = 102;
                    byte[] s3 = SetOutMsgBuffer("Device01", 63);
                    byte[] b3 = SetReportOutBuffer((byte)r, s3, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b3))
                    {
                        Logger.WriteToLog("Send Device01 OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed Device01...");

                    }

                    r = 103;
                    byte[] s4 = SetOutMsgBuffer("Endpoints", 63);
                    byte[] b4 = SetReportOutBuffer((byte)r, s4, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b4))
                    {
                        Logger.WriteToLog("Send Endpoints OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed Endpoints...");

                    }

                    r = 104;
                    byte[] s5 = SetOutMsgBuffer("MassStorage", 63);
                    byte[] b5 = SetReportOutBuffer((byte)r, s5, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b5))
                    {
                        Logger.WriteToLog("Send MassStorage OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed MassStorage...");

                    }

                    r = 105;
                    byte[] s6 = SetOutMsgBuffer("IsEnabled", 63);
                    byte[] b6 = SetReportOutBuffer((byte)r, s6, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b6))
                    {
                        Logger.WriteToLog("Send IsEnabled OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed IsEnabled...");

                    }





                    // The read stream is set up on the same list entry whose ReadQueue is polled
                    // below, and it is started before the request goes out.
                    USBHidInterface.InitReadStream(ref list[validDeviceIndex]);



                    byte[] outMsg8 = { 0x76, 0x06 };
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, outMsg8))
                    {
                        Logger.WriteToLog("Send Main Request OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Send Main RequestFailed ...");

                    }

                    // The loop ends once a message has been popped into responseReport or 15
                    // seconds pass; it polls continuously without sleeping, and only one reply is
                    // taken.
                    object responseReport = null;

                    DateTime startWait = DateTime.UtcNow;
                    do
                    {

                        // PopMsg fills responseReport, and that non-null value is what ends the
                        // do-while.
                        if (list[validDeviceIndex].ReadQueue.Count() > 0)
                        {
                            list[validDeviceIndex].ReadQueue.PopMsg(ref responseReport);

                            char[] tempresponseBuf = new char[256];
                            // On the report response some char[] don't have any data so the print to log function
                            // shows a dot "." for some reason. So just copy and remove the 0 from the array.
                            // only need what is in the [], ignore char before and after
                            Array.Copy((char[])responseReport, 3, tempresponseBuf, 0, ((char[])responseReport).Length - 3);
                            // Example: a 10-character reply loses its first three characters and
                            // lands as 7 characters followed by 249 zeros in the 256-slot buffer;
                            // filtering zero characters leaves just those 7. A reply longer than
                            // 259 characters makes Array.Copy throw, which the outer catch logs,
                            // and the method returns false.
                            tempresponseBuf = tempresponseBuf.Where(x => x != 0).ToArray();

                            string respBuf = new string(tempresponseBuf);

                            Logger.WriteToLog("Rec=" + respBuf);

                            // A case-sensitive substring test, so "[true]" counts but "True" does
                            // not.
                            if (respBuf.Contains("true"))
                            {

                                success = true;
                            }

                        }




                        var curDate = DateTime.UtcNow;
                        // Measured from just before the loop; on timeout responseReport is still
                        // null and success stays false.
                        if (curDate.Subtract(startWait).TotalSeconds > 15)
                        {
                            Logger.WriteToLog("Timeout waiting for response Mass Storage details!!!!!");
                            break;
                        }
                    } while (responseReport == null);

                    Logger.WriteToLog("Clean up time!!!!!");
                    // Runs after either a reply or a timeout; an exception inside the try skips
                    // it.
                    USBHidInterface.CleanUp(ref list[validDeviceIndex]);
                }




            }
            catch (Exception ex)
            {

                Logger.WriteToLog("Exception in SetMassStorageStatus ex=" + ex.Message);
            }

            return success;

        }

        /// <summary>
        /// Asks the device for its volume label through the segments UsbPorts, DevicePorts,
        /// Device01, Endpoints, MassStorage, Volumes, Volume01 and Label with report IDs 100 to
        /// 107, then sends {0x76, 0x08} and waits up to 15 seconds for one reply. The cleaned reply
        /// is written to mName; without a reply mName keeps whatever the caller passed in.
        /// </summary>
        private static bool GetMassStorageName(ref string mName)
        {
            Logger.WriteToLog("Get MassStorage Name ");

            bool success = false;
            try
            {
                // Get a list of connected HID devices
                USBHidInterface.USBHIDDeviceDetails[] list = USBHidInterface.getConnectedDevices();

                // See if we can find a match to the Flex Hub interface device
                UInt16.TryParse("14be", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 deviceVID);
                UInt16.TryParse("0086", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 devicePID);

                int deviceCnt = 0;
                int validDeviceIndex = -1;

                foreach (USBHidInterface.USBHIDDeviceDetails deviceDetails in list)
                {
                    if (deviceDetails.PID == devicePID && deviceDetails.VID == deviceVID)
                    {

                        Logger.WriteToLog("Now checking available reports");

                        USBHidInterface.HID_DEVICE hidDevice = new USBHidInterface.HID_DEVICE();
                        USBHidInterface.OpenFillHIDDeviceDetails(deviceDetails.devicePath, ref hidDevice);
                        foreach (USBHidInterface.HID_DATA item in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} -OutputData  ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                            if (item.ReportID == 100)
                            {
                                Logger.WriteToLog("Founded the right output report needed...");
                                validDeviceIndex = deviceCnt;
                            }
                        }

                        foreach (USBHidInterface.HID_DATA item in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("UsagePage={0} - InputData ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                        }
                    }
                    deviceCnt++;
                }

                if (validDeviceIndex == -1)
                {
                    Logger.WriteToLog("Device not found");

                }
                else
                {

                    int r = 100;
                    byte[] s1 = SetOutMsgBuffer("UsbPorts", 63);
                    byte[] b1 = SetReportOutBuffer((byte)r, s1, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b1))
                    {
                        Logger.WriteToLog("Send UsbPorts OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed UsbPorts ...");

                    }

                    r = 101;
                    byte[] s2 = SetOutMsgBuffer("DevicePorts", 63);
                    byte[] b2 = SetReportOutBuffer((byte)r, s2, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b2))
                    {
                        Logger.WriteToLog("Send DevicePorts OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed DevicePorts ...");

                    }

                    r = 102;
                    byte[] s3 = SetOutMsgBuffer("Device01", 63);
                    byte[] b3 = SetReportOutBuffer((byte)r, s3, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b3))
                    {
                        Logger.WriteToLog("Send Device01 OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed Device01...");

                    }

                    r = 103;
                    byte[] s4 = SetOutMsgBuffer("Endpoints", 63);
                    byte[] b4 = SetReportOutBuffer((byte)r, s4, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b4))
                    {
                        Logger.WriteToLog("Send Endpoints OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed Endpoints...");

                    }

                    r = 104;
                    byte[] s5 = SetOutMsgBuffer("MassStorage", 63);
                    byte[] b5 = SetReportOutBuffer((byte)r, s5, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b5))
                    {
                        Logger.WriteToLog("Send MassStorage OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed MassStorage...");

                    }

                    // From here the path differs from the enable-flag query: ID 105 carries
                    // Volumes instead of IsEnabled, and two more segments follow with IDs 106 and
                    // 107.
                    r = 105;
                    byte[] s6 = SetOutMsgBuffer("Volumes", 63);
                    byte[] b6 = SetReportOutBuffer((byte)r, s6, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b6))
                    {
                        Logger.WriteToLog("Send Volumes OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed Volumes...");

                    }

                    r = 106;
                    byte[] s7 = SetOutMsgBuffer("Volume01", 63);
                    byte[] b7 = SetReportOutBuffer((byte)r, s7, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b7))
                    {
                        Logger.WriteToLog("Send Volume01 OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed Volume01...");

                    }

                    r = 107;
                    byte[] s8 = SetOutMsgBuffer("Label", 63);
                    byte[] b8 = SetReportOutBuffer((byte)r, s8, 64);
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, b8))
                    {
                        Logger.WriteToLog("Send Label OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Failed Label...");

                    }

                    // As in the enable-flag query, reading starts on this list entry before the
                    // request is sent.
                    USBHidInterface.InitReadStream(ref list[validDeviceIndex]);



                    byte[] outMsg8 = { 0x76, 0x08 };
                    if (USBHidInterface.SendRawHidReport(list[validDeviceIndex].devicePath, outMsg8))
                    {
                        Logger.WriteToLog("Send Main Request OK..");

                    }
                    else
                    {

                        Logger.WriteToLog("Send Main RequestFailed ...");

                    }

                    object responseReport = null;

                    DateTime startWait = DateTime.UtcNow;
                    do
                    {

                        if (list[validDeviceIndex].ReadQueue.Count() > 0)
                        {
                            // Same trimming as the enable-flag reply: the first three characters
                            // are dropped and zero characters removed.
                            list[validDeviceIndex].ReadQueue.PopMsg(ref responseReport);

                            char[] tempresponseBuf = new char[256];
                            // On the report response some char[] don't have any data so the print to log function
                            // shows a dot "." for some reason. So just copy and remove the 0 from the array.
                            // only need what is in the [], ignore char before and after
                            Array.Copy((char[])responseReport, 3, tempresponseBuf, 0, ((char[])responseReport).Length - 3);
                            tempresponseBuf = tempresponseBuf.Where(x => x != 0).ToArray();

                            string respBuf = new string(tempresponseBuf);

                            Logger.WriteToLog("Rec=" + respBuf);
                            Logger.WriteToLog("Check for unwanted char");
                            // Double quotes become spaces and then every space is removed, so a
                            // reply "HUB" with quotes ends as HUB; spaces inside the label are
                            // removed as well.
                            mName = respBuf.Replace('\"', ' ');
                            mName = mName.Replace(" ", "");

                            Logger.WriteToLog("respBuf=[" + mName + "]");
                        }




                        // Same 15 second limit; on timeout mName is left untouched, which Main
                        // detects by its length.
                        var curDate = DateTime.UtcNow;
                        if (curDate.Subtract(startWait).TotalSeconds > 15)
                        {
                            Logger.WriteToLog("Timeout waiting for response !!!!!");
                            break;
                        }
                    } while (responseReport == null);

                    Logger.WriteToLog("Clean up time!!!!!");
                    USBHidInterface.CleanUp(ref list[validDeviceIndex]);
                }




            }
            catch (Exception ex)
            {

                Logger.WriteToLog("Exception in GetMassStorageName ex=" + ex.Message);
            }

            return success;


        }

        // setOutput buffer with message string
        private static byte[] SetOutMsgBuffer ( string msg, int bufferSize )
        {
            // Converts the text to ASCII bytes, with characters outside ASCII becoming '?'. The
            // result has exactly the text's length, with no padding or terminator;
            // SetReportOutBuffer supplies the fixed size.
            byte[] b = Encoding.ASCII.GetBytes ( msg );
            return b;
        }

        // perpare the output buffer based on the report id and the msg.
        // always get a fix size based on given data as required by HIDLibrary.
        // so this fixes the size to bufferSize give. 
        private static byte[] SetReportOutBuffer(byte rID, byte[] msg, int bufferSize)
        {
            // One extra byte holds the report ID, so bufferSize 64 gives a 65-byte report; unused
            // bytes stay zero from array creation.
            byte[] buffer = new byte[bufferSize + 1];
            int start = 0;
            buffer[0] = rID;

            try
            {


                // Copies msg into indexes 1 onward. A msg longer than bufferSize makes the write
                // past the end throw, and the empty catch swallows it, leaving the first
                // bufferSize bytes in place: a 70-byte msg with bufferSize 64 keeps bytes 0 to 63
                // of msg. A null msg is also caught, leaving only the ID.
                for (int i = 1; i < (msg.Length + 1); i++)
                {
                    buffer[i] = msg[start++];


                }

            }
            catch (Exception)
            {

            }



            return buffer;

        }

        #region

        /// <summary>
        /// Returns true as soon as no enumerated device has the target VID/PID; only VID/PID counts
        /// here, not report 100. It sleeps before each check with maxloop = timeSpan / 20, so 300
        /// gives 15 checks over 300 seconds, and a timeSpan under 20 gives zero checks and an
        /// immediate false.
        /// </summary>
        private static bool CheckForFlexHubRemovefromUSBList(int timeSpan)
        {
            bool bfound = false;
            bool ok = true;
            Logger.WriteToLog("[CheckForFlexHubRemovefromUSBList] Now check if FlexHub is remove from the USB attach List(checking for a max of " + timeSpan + " seconds)");

            UInt16.TryParse("14be", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 deviceVID);
            UInt16.TryParse("0086", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 devicePID);

            int maxloop = timeSpan / 20; // max wait of timeSpan secs

            for (int i = 0; i < maxloop; i++)
            {
                System.Threading.Thread.Sleep(20000); // wait a bit before checking - give it 20secs
                Logger.WriteToLog("");
                Logger.WriteToLog("");
                Logger.WriteToLog("[CheckForFlexHubRemovefromUSBList] Checking List ....");
                Logger.WriteToLog("");
                Logger.WriteToLog("");
                // Get a list of connected HID devices
                USBHidInterface.USBHIDDeviceDetails[] list = USBHidInterface.getConnectedDevices();
                // Reset on each pass so each scan decides on its own; a single sighting during the
                // scan marks the device as still attached.
                ok = false;
                foreach (USBHidInterface.USBHIDDeviceDetails deviceDetails in list)
                {
                    Logger.WriteToLog(string.Format("[CheckForFlexHubRemovefromUSBList] Vid={0} - Pid={1} Manufacturer={2} Product={3} DevicePath={4}",
                        deviceDetails.VID.ToString("X"), deviceDetails.PID.ToString("X"),
                        deviceDetails.manufacturer, deviceDetails.product, deviceDetails.devicePath));


                    if (deviceDetails.PID == devicePID && deviceDetails.VID == deviceVID)
                    {
                        Logger.WriteToLog("[CheckForFlexHubRemovefromUSBList] FlexHub Still attach.");
                        ok = true;
                    }



                }

                if (ok == false)
                {

                    Logger.WriteToLog("");
                    Logger.WriteToLog("");
                    Logger.WriteToLog("[CheckForFlexHubRemovefromUSBList] FlexHub not on attach list!!");
                    Logger.WriteToLog("");
                    Logger.WriteToLog("");
                    bfound = true;
                    return bfound;
                }

            }

            Logger.WriteToLog("[CheckForFlexHubRemovefromUSBList] Time expire didn't find FlexHub on attach list");
            return bfound;

        }

        /// <summary>
        /// Waits for the device to reappear with output report 100, sleeping 30 seconds before each
        /// check with maxloop = timeSpan / 30, so 300 gives 10 checks; it returns at the first
        /// match. Unlike the removal check, a device with the right VID/PID but no report 100 does
        /// not count.
        /// </summary>
        private static bool CheckForFlexHubInUSBList(int timeSpan)
        {
            bool bfound = false;

            Logger.WriteToLog("");
            Logger.WriteToLog("");
            Logger.WriteToLog("[CheckForFlexHubInUSBList] Now check if FlexHub is in the USB attach List(checking for a max of " + timeSpan + " seconds)");

            UInt16.TryParse("14be", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 deviceVID);
            UInt16.TryParse("0086", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt16 devicePID);

            int maxloop = timeSpan / 30; // max wait of timeSpan secs

            for (int i = 0; i < maxloop; i++)
            {
                System.Threading.Thread.Sleep(30000); // wait a bit before checking - give it 30 secs before checking
                Logger.WriteToLog("");
                Logger.WriteToLog("");
                Logger.WriteToLog("[CheckForFlexHubInUSBList] Checking List ....");
                Logger.WriteToLog("");
                Logger.WriteToLog("");

                // Get a list of connected HID devices
                USBHidInterface.USBHIDDeviceDetails[] list = USBHidInterface.getConnectedDevices();


                foreach (USBHidInterface.USBHIDDeviceDetails deviceDetails in list)
                {
                    Logger.WriteToLog(string.Format("[CheckForFlexHubInUSBList] Vid={0} - Pid={1} Manufacturer={2} Product={3} DevicePath={4}",
                        deviceDetails.VID.ToString("X"), deviceDetails.PID.ToString("X"),
                        deviceDetails.manufacturer, deviceDetails.product, deviceDetails.devicePath));


                    if (deviceDetails.PID == devicePID && deviceDetails.VID == deviceVID)
                    {
                        Logger.WriteToLog("[CheckForFlexHubInUSBList] FlexHub is attach.");
                        USBHidInterface.HID_DEVICE hidDevice = new USBHidInterface.HID_DEVICE();
                        USBHidInterface.OpenFillHIDDeviceDetails(deviceDetails.devicePath, ref hidDevice);
                        foreach (USBHidInterface.HID_DATA item in hidDevice.OutputData)
                        {
                            Logger.WriteToLog(string.Format("[CheckForFlexHubInUSBList] UsagePage={0} -OutputData  ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                            if (item.ReportID == 100)
                            {
                                Logger.WriteToLog("[CheckForFlexHubInUSBList] Founded the right output report needed...");

                                // Returning inside the loop skips the input report logging and the
                                // rest of the scan.
                                bfound = true;
                                return bfound;
                            }
                        }

                        foreach (USBHidInterface.HID_DATA item in hidDevice.InputData)
                        {
                            Logger.WriteToLog(string.Format("[CheckForFlexHubInUSBList]UsagePage={0} - InputData ReportID={1} ", USBHidInterface.numToHexString(item.UsagePage), item.ReportID));

                        }
                    }





                }

                if (bfound == false)
                {

                    Logger.WriteToLog("[CheckForFlexHubInUSBList] FlexHub not on attach list");
                }

            }

            Logger.WriteToLog("[CheckForFlexHubInUSBList] Time expire didn't find FlexHub on attach list");
            return bfound;

        }

        #endregion
    }
}
