/*
 * Writes the full PowerShell Get-Culture property list to CultureInfo.txt in the results folder on
 * a worker thread, while the calling thread advances the shared progress bar. It also returns the
 * culture display name as a plain string. GetCultureReport needs the two-argument constructor
 * because it uses Progress and ErrorLog, which the parameterless one leaves null. Errors raised by
 * the PowerShell executor go into the error log through PsExecute_PsError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

namespace FlexInfoTool
{
    public class CultureInfoReport
    {
        PowerShellExecutor psExecute = new PowerShellExecutor();
        GlobalVars GV = GlobalVars.Instance;
        ProgressInfo Progress;
        ErrorLogger ErrorLog;

        public CultureInfoReport() { }
        public CultureInfoReport(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.ErrorLog = ErrorLog;
            this.Progress = Progress;
        }

        public void GetCultureReport()
        {
            // 300 ticks of 100 ms give the worker about 30 seconds before the timeout branch
            // fires.
            Progress.Max = 300;
            Progress.Increment = 0;
            psExecute.PsError += PsExecute_PsError;
            string CultureTxt = Path.Combine(GlobalVars.Instance.ResultsLocation, "CultureInfo.txt");

            Thread GetCulture = new Thread(() => 
            {
                // Single quotes around the path make PowerShell read it as one literal argument,
                // even when it contains spaces.
                string LogFile = "Get-Culture | Format-List -Property * | Out-File '{0}'";
                string psCmd = string.Format(LogFile, CultureTxt);
                psExecute.ExecuteSynchronously(psCmd, true);
            });
            GetCulture.Start();

            // Each pass adds one tick and sleeps 100 ms, so the count measures elapsed time; the
            // loop ends as soon as the worker thread finishes.
            while (GetCulture.IsAlive)
            {
                Progress.Increment += 1;
                Progress.Value = Progress.Increment;
                Thread.Sleep(100);

                // Reaching exactly Max means the worker is still running after about 30 seconds,
                // so the method logs a timeout, aborts the worker and returns without the
                // completion label.
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("Windows Culture report gather timeout occurred."), "Culture Info report timeout occurred for unkown reason.");
                    Progress.LabelText = "UC-Engine Culture Report Timeout Occurred";
                    if (GetCulture.IsAlive)
                        GetCulture.Abort();
                    return;
                }
            }
            // Jumps the bar to full on success, because the worker can finish at any tick below
            // Max.
            Progress.Value = Progress.Max;
            Progress.LabelText = "UC-Engine Culture Report Complete";
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Simple method to grab the culture region and translate it to a string value
        /// to append somewhere. GetCultureReport gets the actual Windows Powershell Get-Culture
        /// format-list output.
        /// </summary>
        /// <returns></returns>
        public static string GetCutureRegion()
        {
            string _cultureRegion = string.Empty;
            // Uses its own executor, so there are no progress updates and no error handler for
            // this call.
            PowerShellExecutor PowerShell = new PowerShellExecutor();

            string psCmd = @"(Get-Culture).DisplayName";

            // The executor's output for DisplayName is returned as is.
            _cultureRegion = PowerShell.ExecuteSynchronously(psCmd, true);

            return _cultureRegion;
        }

        private void PsExecute_PsError(object sender, PsErrorEventArgs e)
        {
            ErrorLog.Add(new Exception(e.Message), "UC-Engine Culture Report Error");
        }
    }
}
