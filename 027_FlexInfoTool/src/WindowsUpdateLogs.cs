/*
 * Gathers Windows Update diagnostics in two separate passes. Each pass blocks the caller while a
 * worker thread does the work and the progress bar advances every 100 ms. GetWindowsUpdateLog runs
 * Get-WindowsUpdateLog to write WindowsUpdate.log, with a limit of 600 steps.
 * GetWindowsUpdateLogFiles robocopies six groups of setup, servicing, installer and dump files
 * into a temporary folder. Copy_FileComplete counts the successful copies and, after the last one,
 * zips the folder into the results location and sets LogFileReady, which ends the 1200-step wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

namespace FlexInfoTool
{
    public class WindowsUpdateLogs
    {
        private ErrorLogger ErrorLog;
        private ProgressInfo Progress;
        /// <summary>
        /// SystemDrive combined with Windows is the root for every copy source below.
        /// </summary>
        private readonly string SourcePath = Path.Combine(GlobalVars.SystemDrive, "Windows");
        private string DestinationPath { get; set; } 
        private string DestinationZip { get; set; } 
        private List<Logs> LogList;
        /// <summary>
        /// Set by Copy_FileComplete once the zip step is done; the polling loop in
        /// GetWindowsUpdateLogFiles keeps waiting until it is true.
        /// </summary>
        private bool LogFileReady;
        private Zip Zip = new Zip();
        private GlobalVars GV = GlobalVars.Instance;
        /// <summary>
        /// 1-based count of successful copies, compared with LogList.Count to detect the last one;
        /// it is reset to 1 at the start of each gather.
        /// </summary>
        private int LogCounter = 1;
        private PowerShellExecutor psExecute = new PowerShellExecutor();
        private CommandProcess cmdProcess = new CommandProcess();
        
        /// <summary>
        /// Leaves Progress and ErrorLog null, while both Get methods dereference Progress first, so
        /// the methods need the two-argument constructor.
        /// </summary>
        public WindowsUpdateLogs() { }
        public WindowsUpdateLogs(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.Progress = Progress;
            this.ErrorLog = ErrorLog;
        }

        public void GetWindowsUpdateLog()
        {
            Progress.Increment = 0;
            Progress.Max = 600;
            Progress.Value = Progress.Increment;

            var destWinUpFile = Path.Combine(GV.ResultsLocation, "WindowsUpdate.log");

            var thread = new Thread(() =>
            {
                try
                {
                    // Single quotes in the path are doubled to keep it inside the PowerShell
                    // single-quoted literal.
                    var psCommand = "Get-WindowsUpdateLog -LogPath '" + destWinUpFile.Replace("'", "''") + "'";

                    psExecute.PsError += PsExecute_PsError;
                    psExecute.ExecuteSynchronously(psCommand, true);
                }
                catch (Exception ex)
                {
                    // ArgumentException's second argument is its parameter name, so the label is
                    // stored as ParamName and appended to the message text rather than replacing
                    // it.
                    ErrorLog.Add(new ArgumentException(ex.Message, "Windows Update Report Error"), "UC-Engine Error");
                }
            });

            thread.Start();

            while (thread.IsAlive)
            {
                Progress.Increment++;
                Progress.Value = Progress.Increment;
                System.Threading.Thread.Sleep(100);
                // 600 polls of at least 100 ms each, roughly 60 seconds.
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("Windows Update report timeout occurred."), "Windows Update report timed out for unkown reason.");
                    Progress.LabelText = "Windows Update Report Timeout Occurred";
                    if (thread.IsAlive) { thread.Abort(); }
                    return;
                }
            }
            Progress.Value = Progress.Max;
            Progress.LabelText = "Windows Update Report Complete";
            System.Threading.Thread.Sleep(1000);
        }

        private void PsExecute_PsError(object sender, PsErrorEventArgs e)
        {
            ErrorLog.Add(new ArgumentException(e.Message, "Windows Update Report Error"), "UC-Engine Error");
        }

        public void GetWindowsUpdateLogFiles()
        {
            Progress.Increment = 0;
            // 1200 polls allow about two minutes for all six copies plus the zip.
            Progress.Max = 1200;
            Progress.Value = Progress.Increment;
            DestinationPath = GV.GetTempDirectory();
            // Combines the results folder, the machine name and a value from GV.LogTime, so runs
            // on different machines produce differently named zips.
            DestinationZip = Path.Combine(GV.ResultsLocation, "WULogs-" + Environment.MachineName + "-" + GV.LogTime.CrestronTime + ".zip");
            LogList = new List<Logs>();
            LogCounter = 1;
            LogFileReady = false;
            
            var thread = new Thread(() =>
            {
                try
                {
                    // Wrapping SourcePath in a one-element array gives the same path.
                    // ExcludeDirectories set to a quoted * skips every subfolder, so only matching
                    // files at the top of each source are copied. Mirror makes each destination
                    // follow its filtered source, and RemoveAttributes R clears read-only on the
                    // copies.
                    LogList.Add(new Logs
                    {
                        Source = Path.Combine(new string[] { SourcePath }),
                        Destination = Path.Combine(DestinationPath, @"Windows"),
                        CopyOpt = new CopyOptions { FileFilter = "Setup*.log", Mirror = true, RemoveAttributes = "R"},
                        SelectOpt = new SelectOptions { ExcludeDirectories = "\"*\"" },
                        RetryOpt = new RetryOptions(),
                        LoggingOpt = new LoggingOptions()
                    });

                    LogList.Add(new Logs
                    {
                        Source = Path.Combine(SourcePath, @"Logs\MoSetup"),
                        Destination = Path.Combine(DestinationPath, @"Windows\Logs\MoSetup"),
                        CopyOpt = new CopyOptions { FileFilter = "BlueBox.log", Mirror = true, RemoveAttributes = "R" },
                        SelectOpt = new SelectOptions { ExcludeDirectories = "\"*\"" },
                        RetryOpt = new RetryOptions(),
                        LoggingOpt = new LoggingOptions()
                    });

                    LogList.Add(new Logs
                    {
                        Source = Path.Combine(SourcePath, @"INF"),
                        Destination = Path.Combine(DestinationPath, @"Windows\INF"),
                        CopyOpt = new CopyOptions { FileFilter = "setupapi*.log", Mirror = true, RemoveAttributes = "R" },
                        SelectOpt = new SelectOptions { ExcludeDirectories = "\"*\"" },
                        RetryOpt = new RetryOptions(),
                        LoggingOpt = new LoggingOptions()
                    });

                    // Same source and destination folder as the first entry, with memory.dmp as
                    // the filter instead of Setup*.log.
                    LogList.Add(new Logs
                    {
                        Source = Path.Combine(new string[] { SourcePath }),
                        Destination = Path.Combine(DestinationPath, @"Windows"),
                        CopyOpt = new CopyOptions { FileFilter = "memory.dmp", Mirror = true, RemoveAttributes = "R" },
                        SelectOpt = new SelectOptions { ExcludeDirectories = "\"*\"" },
                        RetryOpt = new RetryOptions(),
                        LoggingOpt = new LoggingOptions()
                    });

                    LogList.Add(new Logs
                    {
                        Source = Path.Combine(SourcePath, @"Logs\CBS"),
                        Destination = Path.Combine(DestinationPath, @"Windows\Logs\CBS"),
                        CopyOpt = new CopyOptions { FileFilter = "cbs*.log", Mirror = true, RemoveAttributes = "R" },
                        SelectOpt = new SelectOptions { ExcludeDirectories = "\"*\"" },
                        RetryOpt = new RetryOptions(),
                        LoggingOpt = new LoggingOptions()
                    });

                    // Installer logs are read from Windows\Temp and land in a folder named MSILogs
                    // rather than one that matches the source name.
                    LogList.Add(new Logs
                    {
                        Source = Path.Combine(SourcePath, @"Temp"),
                        Destination = Path.Combine(DestinationPath, @"Windows\MSILogs"),
                        CopyOpt = new CopyOptions { FileFilter = "MSI*.log", Mirror = true, RemoveAttributes = "R" },
                        SelectOpt = new SelectOptions { ExcludeDirectories = "\"*\"" },
                        RetryOpt = new RetryOptions(),
                        LoggingOpt = new LoggingOptions()
                    });

                    var copy = new RoboCopy();
                    // FileComplete fires once per robocopy run; the handler, not this loop,
                    // decides when all the runs are done.
                    copy.FileComplete += Copy_FileComplete;

                    foreach (Logs CurrentLog in LogList)
                    {
                        copy.RunRoboCopy(CurrentLog.Source, CurrentLog.Destination, CurrentLog.CopyOpt, CurrentLog.SelectOpt, CurrentLog.RetryOpt, CurrentLog.LoggingOpt);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Add(new ArgumentException(ex.Message, "Windows Update Log Gather Error"), "UC-Engine Error");
                }
            });

            thread.Start();

            // The loop waits on both the thread and LogFileReady, so it keeps polling after the
            // worker thread ends until the handler has zipped the files.
            while (thread.IsAlive || !LogFileReady)
            {
                Progress.Increment++;
                Progress.Value = Progress.Increment;
                System.Threading.Thread.Sleep(100);
                // The timeout fires only when the bar equals Max and the zip is absent. If any
                // copy is unsuccessful, LogCounter never reaches the last entry, no zip is made,
                // and this branch ends the wait.
                if(Progress.Value == Progress.Max && !File.Exists(DestinationZip))
                {
                    ErrorLog.Add(new Exception("Windows Update log gather time out occurred."), ("Windows Update log " + DestinationZip + " not found."));
                    Progress.LabelText = "Window Update Log Gathering Timeout Occurred";
                    if(thread.IsAlive)
                    {
                        thread.Abort();
                    }
                    return;
                }
            }

            Progress.Value = Progress.Max;
            Progress.LabelText = "Window Update Log Gathering Complete";
            System.Threading.Thread.Sleep(1000);
        }

        private void Copy_FileComplete(object sender, RoboSharp.RoboCommandCompletedEventArgs e)
        {
            // Unsuccessful runs are not counted. With six entries, LogCounter goes from 1 to 6
            // over the first five successes, and the sixth success finds 6 >= 6 and starts the
            // zip.
            if (e.Results.Status.Successful)
            {
                if (LogCounter >= LogList.Count)
                {
                    // The zip is made only if the temporary folder exists, and that folder is then
                    // added to GV.TempDirectory.
                    if (Directory.Exists(DestinationPath))
                    {
                        Zip.ZipFromDirectory(DestinationPath, DestinationZip);
                        GV.TempDirectory.Add(DestinationPath);
                    }
                    // Holds the handler until the zip file exists or the wait reaches its
                    // timeout, so the wait never sees LogFileReady before the file is on disk.
                    while (!File.Exists(DestinationZip) && Progress.Value < Progress.Max)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    // Set even when the wait ended at the progress limit without a zip, so the
                    // polling loop can exit.
                    LogFileReady = true;
                    return;
                }
                LogCounter++;                                
            }
        }
        
    }
}
