/*
 * Writes the package list from Get-AppxPackage -AllUsers as JSON to MsStoreApps.txt in the results
 * folder. PowerShell runs on a worker thread while the calling thread ticks the shared progress
 * bar. The wait ends when the thread has finished and the file exists, or after about 30 seconds
 * (300 ticks of 100 ms), when a timeout is logged and the method returns. PowerShell errors are
 * logged through PsExecute_PsError.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;

namespace FlexInfoTool
{
    public class MsStoreApps
    {
        PowerShellExecutor psExecute = new PowerShellExecutor();
        GlobalVars GV = GlobalVars.Instance;
        ProgressInfo Progress;
        ErrorLogger ErrorLog;

        public MsStoreApps(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.Progress = Progress;
            this.ErrorLog = ErrorLog;
        }
        public void GetMsStoreApps()
        {
            Progress.Increment = 0;
            Progress.Max = 300;
            Progress.Value = 0;
            string destDeviceFile = Path.Combine(GV.ResultsLocation, "MsStoreApps.txt");

            Thread MsApps = new Thread(() =>
            {
                // Subscribed on the worker thread before the command runs, so errors from this
                // call reach the log.
                psExecute.PsError += PsExecute_PsError;
                string psCmd = @"Get-AppxPackage -AllUsers | ConvertTo-Json | Out-File '" + destDeviceFile + "'";
                psExecute.ExecuteSynchronously(psCmd, true);
            });
            MsApps.Start();

            // If PowerShell fails before Out-File creates the file, the loop runs on until the
            // timeout.
            while (MsApps.IsAlive || !File.Exists(destDeviceFile))
            {
                Progress.Increment += 1;
                Progress.Value = Progress.Increment;
                Thread.Sleep(100);

                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("Microsoft Store App gather time out occurred."), "Microsoft Store Apps report timeout occurred for unkown reason.");
                    Progress.LabelText = "Microsoft Store App Report Timeout Occurred";
                    return;
                }
            }
            Progress.Value = Progress.Max;
            Progress.LabelText = "Microsoft Store App Report Complete";
            Thread.Sleep(1000);
        }

        private void PsExecute_PsError(object sender, PsErrorEventArgs e)
        {
            ErrorLog.Add(new Exception(e.Message), "UC-Engine Microsoft Store Apps Report Error");
        }
    }
}
