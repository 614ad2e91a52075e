/*
 * Writes a Get-PnPDevice listing to Devices.txt in the results folder on a worker thread, while
 * the calling thread blocks and advances the shared progress bar once per 100 ms poll. If the bar
 * reaches Max before the thread finishes, a timeout error is logged and the thread is aborted.
 * PowerShell errors raised by the executor go into the same ErrorLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

namespace FlexInfoTool
{
    public class WindowsDeviceLogs
    {
        private ErrorLogger ErrorLog;
        private ProgressInfo Progress;
        private PowerShellExecutor psExecute = new PowerShellExecutor();
        private GlobalVars GV = GlobalVars.Instance;

        public WindowsDeviceLogs(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.ErrorLog = ErrorLog;
            this.Progress = Progress;
        }

        public void GetDeviceLogs()
        {
            Progress.Increment = 0;
            // 600 polls of at least 100 ms each give a timeout of about 60 seconds.
            Progress.Max = 600;
            Progress.Value = Progress.Increment;
            
            var destDeviceFile = Path.Combine(GV.ResultsLocation, "Devices.txt");

            var thread = new Thread(() =>
            {
                psExecute.PsError += PsExecute_PsError;
                // Single quotes are doubled, so a path containing ' stays inside the PowerShell
                // single-quoted string.
                var psCommand = "Get-PnPDevice | Format-List | Out-File '" + destDeviceFile.Replace("'", "''") + "'";
                psExecute.ExecuteSynchronously(psCommand, true);
            });

            thread.Start();

            while (thread.IsAlive)
            {
                Progress.Increment++;
                Progress.Value = Progress.Increment;
                System.Threading.Thread.Sleep(100);
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("Windows Device Log gather timeout occurred."), "Windows Device Log report timed out for unkown reason.");
                    Progress.LabelText = "Windows Device Report timeout occurred";
                    if (thread.IsAlive) { thread.Abort(); }
                    return;
                }
            }

            Progress.Value = Progress.Max;
            Progress.LabelText = "Windows Device Report Complete";
            // Holds the calling thread for one second with the bar full and the completion label
            // shown.
            System.Threading.Thread.Sleep(1000);
        }

        private void PsExecute_PsError(object sender, PsErrorEventArgs e)
        {
            ErrorLog.Add(new Exception(e.Message), "UC-Engine Windows Device Report Error");
        }
    }
}
