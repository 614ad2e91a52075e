/*
 * Has msinfo32 write a system report for localhost into MsInfo32.txt in the results folder. It
 * runs through CommandProcess on a worker thread, while the caller blocks and steps the progress
 * bar every 100 ms. The limit is 1200 steps, about 120 seconds, after which a timeout is logged
 * and the thread is aborted.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;
using System.IO.Compression;

namespace FlexInfoTool
{
    public class WindowsMsInfoLogs
    {
        private ErrorLogger ErrorLog;
        private ProgressInfo Progress;
        private CommandProcess cmdProcess = new CommandProcess();
        private GlobalVars GV = GlobalVars.Instance;
                
        public WindowsMsInfoLogs(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.ErrorLog = ErrorLog;
            this.Progress = Progress;
        }

        public void MsInfoLogs()
        {
            Progress.Increment = 0;
            Progress.Value = Progress.Increment;
            // 1200 polls of at least 100 ms allow about two minutes before the timeout branch
            // runs.
            Progress.Max = 1200;

            var destMsInfoFile = Path.Combine(GV.ResultsLocation, "MsInfo32.txt");

            var thread = new Thread(() =>
            {
                cmdProcess.CmdError += CmdProcess_CmdError;
                var cmdArguments = "msinfo32.exe /report \"" + destMsInfoFile + "\" /computer \"localhost\"";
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
                    ErrorLog.Add(new Exception("Windows MsInfo report timeout occurred."), "Windows MsInfo report timed out for unkown reason.");
                    Progress.LabelText = "Windows MsInfo Report Timeout Occurred";
                    if (thread.IsAlive){ thread.Abort(); }
                    return;
                }
            }
            // On success only the bar is filled; unlike the timeout branch, this path leaves
            // LabelText unchanged.
            Progress.Value = Progress.Max;
            System.Threading.Thread.Sleep(1000);
        } 

        private void CmdProcess_CmdError(object sender, CmdErrorEventArgs e)
        {
            // Each error reported by CommandProcess becomes its own ErrorLog entry.
            ErrorLog.Add(new Exception(e.Message), "UC-Engine Windows MsInfo Report Error");
        }
    }
}
