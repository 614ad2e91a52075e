/*
 * Runs GPResult /Z through PowerShell on a worker thread and redirects its output into
 * GPResult.txt in the results folder. Meanwhile the calling thread ticks the shared progress bar
 * and gives up after a timeout. PowerShell errors go to the error log through PsExecute_PsError.
 * GetGpResults needs the two-argument constructor, because the parameterless one leaves Progress
 * and ErrorLog null.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace FlexInfoTool
{
    public class GPResult
    {
        PowerShellExecutor psExecute = new PowerShellExecutor();
        GlobalVars GV = GlobalVars.Instance;
        ProgressInfo Progress;
        private ErrorLogger ErrorLog { get; set; }

        public GPResult() { }
        public GPResult(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.ErrorLog = ErrorLog;
            this.Progress = Progress;
        }

        public void GetGpResults()
        {
            // 600 ticks of 100 ms allow about a minute, twice as long as the culture and store app
            // reports.
            Progress.Max = 600;
            Progress.Increment = 0;
            psExecute.PsError += PsExecute_PsError;
            string LogFile = Path.Combine(GlobalVars.Instance.ResultsLocation, "GPResult.txt");
            // Quotes around the path keep the redirect working when the results folder contains
            // spaces.
            string psCmd = "GPResult /Z >\"" + LogFile + "\"";

            Thread GP_Results = new Thread(() =>
            {
                psExecute.ExecuteSynchronously(psCmd, true);
            });
            GP_Results.Start();

            while (GP_Results.IsAlive)
            {
                Progress.Increment += 1;
                Progress.Value = Progress.Increment;
                Thread.Sleep(100);

                // On timeout the method logs and returns; unlike the culture report, it does not
                // abort the worker thread.
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("Group Policy Report Gather Error"), "Group Policy Report Gather timeout occurred for unknown reason");
                    Progress.LabelText = "Group Policy Report Timeout Occurred";
                    return;
                }
            }
            // The worker can finish at any tick, so the bar is forced to full before the
            // completion label is shown.
            Progress.Value = Progress.Max;
            Progress.LabelText = "Group Policy Report Complete";
            Thread.Sleep(1000);
        }

        private void PsExecute_PsError(object sender, PsErrorEventArgs e)
        {
            ErrorLog.Add(new Exception(e.Message), "UC-Engine Windows Group Policy Error");
        }
    }
}
