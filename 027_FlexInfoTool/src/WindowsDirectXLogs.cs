/*
 * Runs dxdiag with /t on a worker thread to write a text report to DxDiag.txt in the results
 * folder, while the calling thread blocks and steps the progress bar every 100 ms. Reaching Max,
 * which is 600 steps or roughly 60 seconds, logs a timeout and aborts the thread. Errors from
 * CommandProcess are logged through CmdProcess_CmdError.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;

namespace FlexInfoTool
{
    public class WindowsDirectXLogs
    {
        private ErrorLogger ErrorLog;
        private ProgressInfo Progress;
        private CommandProcess cmdProcess = new CommandProcess();
        private GlobalVars GV = GlobalVars.Instance;

        public WindowsDirectXLogs(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.ErrorLog = ErrorLog;
            this.Progress = Progress;
        }

        public void GetDirectXLogs()
        {
            Progress.Max = 600;
            Progress.Value = 0;
            // Increment is the poll counter, and Value copies it on each pass; the timeout test
            // compares Value with Max for equality.
            Progress.Increment = 0;

            var destDxDiagFile = Path.Combine(GV.ResultsLocation, "DxDiag.txt");

            var thread = new Thread(() =>
            {
                cmdProcess.CmdError += CmdProcess_CmdError;
                // The output path is wrapped in double quotes, so a results folder containing
                // spaces stays one argument.
                var cmdArguments = "dxdiag /t \"" + destDxDiagFile + "\"";
                cmdProcess.StartCommandProcess("cmd.exe", cmdArguments);
            });

            thread.Start();

            while (thread.IsAlive)
            {
                Progress.Increment++;
                Progress.Value = Progress.Increment;
                System.Threading.Thread.Sleep(100);
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("Windows DirectX report timeout occurred."), "Windows DirectX report timed out for unkown reason.");
                    Progress.LabelText = "Windows DirectX Report Timeout Occurred";
                    if (thread.IsAlive) { thread.Abort(); }
                    return;
                }
            }

            Progress.Value = Progress.Max;
            Progress.LabelText = "Windows DirectX Report Complete";
            System.Threading.Thread.Sleep(1000);
        }

        private void CmdProcess_CmdError(object sender, CmdErrorEventArgs e)
        {
            ErrorLog.Add(new Exception(e.Message), "UC-Engine Windows DirectX Report Error");
        }
    }
}
