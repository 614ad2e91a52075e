/*
 * Runs a camera firmware update tool for one device type and logs its progress to a file and the
 * console. Main takes the device type from the first argument and starts a fresh per-type log. It
 * then takes a machine-wide named mutex so only one upgrader runs at a time, and reads the package
 * file name from that type's update.ini. It launches UVCCamera.exe with that package and polls
 * until it exits. Child output lines arrive on another thread and are logged under m_readLock,
 * which Main also takes before exiting.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text;

namespace UVCCameraUpgrader
{
    public class Logger
    {
        /// <summary>
        /// Serializes WriteToLog across threads so the three appends of one message stay together.
        /// </summary>
        private static object WriteLogger = new object();
        /// <summary>
        /// Empty until SetFileName runs; while empty, WriteToLog falls back to
        /// UVCCameraUpgrader.log.
        /// </summary>
        private static string FileName = string.Empty;
		/// <summary>
		/// Removes the default log file from the CRESTRON_LOGS folder, or from the fixed path when
		/// that variable is unset; any failure, such as a missing folder, is swallowed.
		/// </summary>
		public static void DeleteLogFile()
		{
			string destLogPath = string.Empty;
			try
			{
				destLogPath = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
				if (destLogPath == null)
				{
					destLogPath = @"C:\Program Files\Crestron\CCS400\User\Logs\UVCCameraUpgrader.log";
				}
				else 
				{
					destLogPath += @"\UVCCameraUpgrader.log";
				}
				System.IO.File.Delete(destLogPath);
			}
			catch (Exception)
			{

			}
		}
        /// <summary>
        /// For example, fName "UVCCameraUpgrader_hd.log" with CRESTRON_LOGS unset deletes
        /// C:\Program Files\Crestron\CCS400\User\Logs\UVCCameraUpgrader_hd.log.
        /// </summary>
        public static void DeleteLogFile(string fName)
        {
            string destLogPath = string.Empty;
            try
            {
                destLogPath = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                if (destLogPath == null)
                {
                    destLogPath = @"C:\Program Files\Crestron\CCS400\User\Logs\";
                    destLogPath += fName;
                }
                else
                {
                    destLogPath += @"\";
                    destLogPath += fName;
                }
                System.IO.File.Delete(destLogPath);
            }
            catch (Exception)
            {

            }
        }
        // function to set the file Name
        public static void SetFileName(string fName)
        {
            // Builds the path the same way as DeleteLogFile(fName), so the file deleted there is
            // the one later appended to.
            try
            {
                FileName = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                if (FileName == null)
                {
                    FileName = @"C:\Program Files\Crestron\CCS400\User\Logs\";
                    FileName += fName;
                }
                else
                {
                    FileName += @"\";
                    FileName += fName;
                }
            }
            catch (Exception)
            {

            }
        }
		/// <summary>
		/// Each message is written as a timestamp, a " [Crestron]" tag, then the text with CRLF,
		/// and each part is mirrored to the console; any IO error drops the rest of the message
		/// silently.
		/// </summary>
		public static void WriteToLog(string text)
		{
			try
			{
				lock(WriteLogger)
				{
					string destLogPath = string.Empty;
					// This reads CRESTRON_LOG and is used only when no file name has been set.
					destLogPath = Environment.GetEnvironmentVariable("CRESTRON_LOG");
					if (FileName == string.Empty)
					{
						if (destLogPath == null) 
						{
							destLogPath = @"C:\Program Files\Crestron\CCS400\User\Logs\UVCCameraUpgrader.log";
						} 
						else 
						{
							destLogPath += @"\UVCCameraUpgrader.log";
						}
					}
					else 
					{
						destLogPath = FileName;
					}
					// The "HH:mm:ss.ffff" format gives time of day only, e.g. 14:05:09.1234.
					System.IO.File.AppendAllText(destLogPath, System.DateTime.Now.ToString("HH:mm:ss.ffff"));
					Console.Write(System.DateTime.Now.ToString("HH:mm:ss.ffff"));
					System.IO.File.AppendAllText(destLogPath, " [Crestron]");
					Console.Write(" [Crestron]");
					System.IO.File.AppendAllText(destLogPath, text + "\r\n");
					Console.Write(text +"\r\n");
				}
			}
			catch (Exception)
			{

			}
		}

	}

	class Program
	{
		/// <summary>
		/// Executable name, launched from the CRESTRON_FIRMWARE\UVCCamera folder.
		/// </summary>
		static string UVCCameraVersionChecker = "UVCCamera.exe";
		/// <summary>
		/// Kept when no argument is given; its first letter then selects the UVCCamera-N package
		/// folder.
		/// </summary>
		static string DeviceType = "notDefine";
		static Process UVCUpgraderApp = null;
        static object m_readLock = new object();

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        extern static int GetPrivateProfileString(
           string section,
           string key,
           string def,
           StringBuilder retVal,
           int size,
           string filePath);

        public static string IniReadValue(string DeviceType,string Section, string Key)
        {
            var file = "C:\\Program Files\\Crestron\\CCS400\\Packages\\UVCCamera-"+ Char.ToUpper(DeviceType[0]) +"\\update.ini";
            var retVal = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", retVal, 255, file);
            return retVal.ToString();
        }
        static int Main(string[] args)
		{
			string fileName = string.Empty;
			Mutex mtxLock = null;
			try
			{
                // The default log is removed first, then the per-type log is deleted and selected,
                // so each run starts a new file.
                Logger.DeleteLogFile();
                if(args.Length > 0) { 
                    DeviceType = args[0];
                }
                Logger.DeleteLogFile("UVCCameraUpgrader_" + DeviceType + ".log");
                Logger.SetFileName("UVCCameraUpgrader_" + DeviceType + ".log");
                Logger.WriteToLog("Starting UVC upgrader");
				// The name makes the mutex shared across processes; WaitOne gives up after 15
				// seconds.
				mtxLock = new Mutex(false, "UVCCamera_APP_Locker");
				bool isLocked = false;
				try
				{
					isLocked = mtxLock.WaitOne(15000);
				}
				catch (System.Threading.AbandonedMutexException)
				{
					// An abandoned mutex means its last owner exited without releasing it;
					// ownership passes here, so it counts as acquired.
					isLocked = true;
					Logger.WriteToLog("AbandonedMutexException, acquired the abandoned lock");
				}
				if (!isLocked)
				{
					Logger.WriteToLog("Timed out trying to acquiring the lock so Exiting!!!!");
					// Exit code 10 tells the caller the lock timed out.
					Environment.Exit(10);
					return 10;
				}
				Logger.WriteToLog("Have acquired the lock");
                fileName = IniReadValue(DeviceType, "Details", "Package");
                string fwFolder = Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");

				Logger.WriteToLog("Device upgrade type=" + DeviceType);
                // Uses the same folder as IniReadValue; an empty Package value leaves just the
                // folder path.
                string sourceFile = "C:\\Program Files\\Crestron\\CCS400\\Packages\\UVCCamera-"+ Char.ToUpper(DeviceType[0]) +"\\" + fileName;

                Logger.WriteToLog("Upgrade file=" + sourceFile);

                UVCUpgraderApp = new Process();
                UVCUpgraderApp.StartInfo.CreateNoWindow = true;
                UVCUpgraderApp.StartInfo.UseShellExecute = false;
                UVCUpgraderApp.StartInfo.RedirectStandardOutput = true;
                // Together with RedirectStandardOutput and BeginOutputReadLine, this delivers each
                // child output line to the handler asynchronously.
                UVCUpgraderApp.OutputDataReceived += OnUVCUpgraderApp_OutputDataReceived;

                UVCUpgraderApp.StartInfo.FileName = fwFolder + "\\UVCCamera\\" + UVCCameraVersionChecker;
                UVCUpgraderApp.StartInfo.WorkingDirectory = fwFolder;
                UVCUpgraderApp.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Embedded quotes are stripped before wrapping so the path stays one argument,
                // e.g. --update-fw-ver="C:\...\UVCCamera-H\fw.bin" 0.
                UVCUpgraderApp.StartInfo.Arguments = "--update-fw-ver=\"" + sourceFile.Replace("\"", string.Empty) + "\" 0";

                UVCUpgraderApp.EnableRaisingEvents = true;
                Logger.WriteToLog("Starting Upgrade app [" + fwFolder + "\\UVCCamera\\" + UVCCameraVersionChecker+"]");
                bool i = UVCUpgraderApp.Start();
                UVCUpgraderApp.BeginOutputReadLine();
                Thread.Sleep(1000);
                if (i)
                {
                    // Logs a "Running" line about once a second until the child exits.
                    do
                    {
                        if (!UVCUpgraderApp.HasExited)
                        {
                            Logger.WriteToLog("Upgrader Status = Running ");
                        }
                    } while (!UVCUpgraderApp.WaitForExit(1000));
                    // The untimed wait also waits for the redirected output to be fully read.
                    UVCUpgraderApp.WaitForExit();

                }

                Logger.WriteToLog("Upgrader App Checker Done ....");
            }
			catch (Exception ex)
            {
				Logger.WriteToLog("Exception in Main ex=" + ex.Message);
            }
            if (mtxLock != null)
            {
                mtxLock.ReleaseMutex();
                Logger.WriteToLog("Release lock");
            }
            // Holding m_readLock means Exit cannot begin while the output handler is mid-write.
            lock (m_readLock)
            {
                Environment.Exit(0);
            }
            return 0;
        }

        /// <summary>
        /// Called for each child output line; a null Data marks end of stream and is skipped.
        /// </summary>
        private static void OnUVCUpgraderApp_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (m_readLock)
            {
                try
                {
                    if (e.Data != null) { 
                        Logger.WriteToLog("[OutputDataReceived] Data = " + e.Data);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog("Exception in OnUVCUpgraderApp_OutputDataReceived ex=" + ex.Message);
                }
            }
        }
    }
}
