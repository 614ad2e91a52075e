using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;


namespace LaunchCCS
{
    public partial class Form1 : Form
    {
        [DllImport("kernel32")]
        public static extern uint GetPrivateProfileString(string section, string key, string defValue,
          [Out] StringBuilder returnValue, uint iSize, string filePath);

        [DllImport("kernel32")]
        public static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);
        private string HideMessageScreenStatus = string.Empty;

        Process m_CCS300Proc;
        public Form1()
        {
           
           InitializeComponent();
           Logger.DeleteLogFile();
           StartCCS();
        }

        /// <summary>
        /// Runs from the constructor and ends the process with Environment.Exit, so the form is
        /// never shown. Exit code is 0 after both launches and 1000 on an exception.
        /// </summary>
        bool StartCCS()
        {
            bool bRetStatus = false;
            try
            {
                // Read before either program starts and written back at the end, so the Hide value
                // in the ini file ends as it began.
                HideMessageScreenStatus = GetWindowStatusString();
                Logger.WriteToLog(string.Format("At Start GetWindowStatusString ={0}", HideMessageScreenStatus));
                var szValue = Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
                var strCmd = szValue + "\\UtpTaskMgr.exe";

                Logger.WriteToLog("Will try to start UtpTaskMgr.exe");
                // Waits up to 10 × 6 s = 60 s for the file. If it never appears the launch is
                // still attempted; Process.Start then throws and the exit code is 1000.
                for (int i=0; i < 10; i++)
                {
                    Logger.WriteToLog("First check if file exist [" + strCmd + "]");
                    if (System.IO.File.Exists(strCmd))
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(6000);
                }
                // 0 means the session launch failed, so the program is started normally in this
                // process's own session.
                UInt32 dwProcID = ApplicationLauncher.CreateProcessAsUser("default", strCmd);
                if (dwProcID  == 0)
                {
                    Process CCSProc = Process.Start(strCmd);
                    if (CCSProc != null)
                        Logger.WriteToLog(string.Format("Started Device [2-UtpTaskMgr.exe], iProcId={0}", CCSProc.Id));
                    else
                        Logger.WriteToLog("Unable to start UtpTaskMgr.exe - 2");
                }
                else
                    Logger.WriteToLog(string.Format("Started Device [1-UtpTaskMgr.exe] , iProcId={0}", dwProcID));

                // CreateProcessAsUser takes a single command line, so the argument "0" is part of
                // it here. The fallback below passes it separately.
                strCmd = szValue + "\\UtsUpdateScreenMonitor.exe 0";
                System.Threading.Thread.Sleep(5000);
                Logger.WriteToLog("Will try to start UtsUpdateScreenMonitor.exe ");
                for (int i = 0; i < 10; i++)
                {
                    Logger.WriteToLog("First check if file exist [" + szValue + "\\UtsUpdateScreenMonitor.exe]");
                    if (System.IO.File.Exists(szValue + "\\UtsUpdateScreenMonitor.exe"))
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(6000);
                }
                dwProcID = ApplicationLauncher.CreateProcessAsUser("default", strCmd);
                if (dwProcID == 0)
                {
                     strCmd = szValue + "\\UtsUpdateScreenMonitor.exe";
                    Process CCSProc = Process.Start(strCmd, "0");
                    if (CCSProc != null)
                        Logger.WriteToLog(string.Format("Started Device [2-UtsUpdateScreenMonitor.exe], iProcId={0}", CCSProc.Id));
                    else
                        Logger.WriteToLog("Unable to start UtsUpdateScreenMonitor.exe - 2");
                }
                else
                    Logger.WriteToLog(string.Format("Started Device [1-UtsUpdateScreenMonitor.exe] , iProcId={0}", dwProcID));
                
                System.Threading.Thread.Sleep(5000);
                Logger.WriteToLog(string.Format("Now will reset GetWindowStatusString ={0}", HideMessageScreenStatus));
                SetWindowStatusString(HideMessageScreenStatus);
                Logger.WriteToLog(string.Format("All Done!!"));
                Environment.Exit(0);
            }
            catch (Exception err)
            {
                Logger.WriteToLog(string.Format("Exception in trying to start Device, err={0}", err.Message));
                Environment.Exit(1000);
            }
            Environment.Exit(0);
            return bRetStatus;

        }

        /// <summary>
        /// Reads [DISPLAY] Hide from UtsUpdateScreen.ini in the settings folder. A missing key
        /// gives "", and values longer than 254 characters are cut.
        /// </summary>
        private string GetWindowStatusString()
        {
			StringBuilder temp = new StringBuilder(255);
			string szSettingsFile = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
			szSettingsFile += @"\UtsUpdateScreen.ini";

			GetPrivateProfileString("DISPLAY", "Hide", "", temp, 255, szSettingsFile);
            return temp.ToString();
        }

		/// <summary>
		/// Writing "" leaves the key present with an empty value.
		/// </summary>
		private void SetWindowStatusString(string status)
		{
			string szSettingsFile = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
            szSettingsFile += @"\UtsUpdateScreen.ini";

            WritePrivateProfileString("DISPLAY", "Hide", status, szSettingsFile);
		}

    }
}
