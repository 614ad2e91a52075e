using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace FlexInfoTool
{
    public class ManagedApplicationsDiagnostics
    {
        GlobalVars GV = GlobalVars.Instance;
        CommandProcess cmdProcess = new CommandProcess();
        private ProgressInfo Progress;
        private ErrorLogger ErrorLog;

        public ManagedApplicationsDiagnostics(ProgressInfo Progress,ErrorLogger ErrorLog)
        {
            this.ErrorLog = ErrorLog;
            this.Progress = Progress;
        }
        /// <summary>
        /// Runs the MDM diagnostics tool and puts its output into a result
        /// zip file automatically.
        /// </summary>
        public void GetMdmDiagnosticsLogs()
        {
            // 1200 ticks of 100 ms give about two minutes for the whole export and zip, as for
            // the MsInfo report.
            Progress.Max = 1200;
            Progress.Value = 0;
            Progress.Increment = 0;

            //Variables for Thread
            bool LogComplete = false;
            // The temp folder is recorded in GV.TempDirectory only after it has been zipped.
            string destPath = GV.GetTempDirectory();
            string destZip = Path.Combine(GV.ResultsLocation, "MdmDiag-" + Environment.MachineName + "-" + GV.LogTime.CrestronTime + ".zip");

            Thread cmdStart = new Thread(() =>
            {
                cmdProcess.CmdError += CmdProcess_CmdError;
                string cmdParams = "MdmDiagnosticsTool.exe -out \"" + destPath + "\"";
                cmdProcess.StartCommandProcess("cmd.exe", cmdParams);

                //Wait for the export to completely finish...
                while (!File.Exists(Path.Combine(destPath, "MDMDiagReport.html")))
                    Thread.Sleep(5000);

                //Do the work to take the file and zip it..
                if (File.Exists(Path.Combine(destPath, "MDMDiagReport.html")))
                {
                    Zip zip = new Zip();
                    zip.ZipFromDirectory(destPath, destZip);
                    GV.TempDirectory.Add(destPath);
                }

                //Wait until it's written to disk complete..
                while (!File.Exists(destZip))
                    Thread.Sleep(1000);

                if (File.Exists(destZip))
                    LogComplete = true;
            });
            cmdStart.IsBackground = true;
            cmdStart.Start();

            //Show GUI update progress while the process starts
            while (cmdStart.IsAlive || !LogComplete)
            {
                Progress.Increment += 1;
                Progress.Value = Progress.Increment;
                Thread.Sleep(100);

                //Timeout...
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("MDM Diagnostics report time out occurred."), "MDM Diagnostics report timed out for unkown reason.");
                    break;
                }
            }
            Progress.Value = Progress.Max;
            Thread.Sleep(500);
        }

        private void CmdProcess_CmdError(object sender, CmdErrorEventArgs e)
        {
            ErrorLog.Add(new Exception(e.Message), "UC-Engine MDM Diagnostics Report Error");
        }
    }
}
