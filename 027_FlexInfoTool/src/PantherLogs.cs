/*
 * Copies the Windows Panther folder to a temporary folder with RoboSharp on a worker thread, zips
 * the copy into the results location, and shows progress while waiting. GetPantherLogs adds one to
 * Progress every 100 ms up to a Max of 400, roughly 40 seconds. It stops when the thread has ended
 * and FileReady is set, or when the limit is reached. The FileComplete handler sets FileReady only
 * once the zip exists or the limit has been hit, so the handler and the wait loop depend on each
 * other through Progress and FileReady.
 */
using RoboSharp;
using System;
using System.IO;
using System.Threading;

namespace FlexInfoTool
{
    public class PantherLogs
    {
        private ErrorLogger ErrorLog;
        private ProgressInfo Progress;
        private string DestinationZip { get; set; }
        private string DestinationPath { get; set; }
        /// <summary>
        /// Set by Copy_FileComplete; the wait loop in GetPantherLogs ends only once this is true
        /// and the copy thread has finished, or at the progress limit.
        /// </summary>
        public bool FileReady;
        private Zip zip = new Zip();
        private readonly string SourcePath = Path.Combine(GlobalVars.SystemDrive, "Windows");
        GlobalVars GV = GlobalVars.Instance;

        public PantherLogs()
        {
        }

        public PantherLogs(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.ErrorLog = ErrorLog;
            this.Progress = Progress;
        }

        /// <summary>
        /// Requires the constructor that supplies Progress and ErrorLog, since both are
        /// dereferenced here and in the handler.
        /// </summary>
        public void GetPantherLogs()
        {
            DestinationPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FlexInfoTool-Temp", "PantherLogs")).FullName;
            // Writes the zip to ResultsLocation with a name built from the machine name and the
            // log timestamp, e.g. Panther-<machine>-<time>.zip.
            DestinationZip = Path.Combine(GV.ResultsLocation, "Panther-" + Environment.MachineName + "-" + GV.LogTime.CrestronTime + ".zip");

            Progress.Increment = 0;
            Progress.Value = 0;
            Progress.Max = 400;
            FileReady = false;

            var t1 = new Thread(() =>
            {
                try
                {
                    // If the folder is absent nothing is copied and FileComplete never fires. The
                    // wait below then runs to the limit and logs a time-out.
                    if (Directory.Exists(Path.Combine(SourcePath, "Panther")))
                    {
                        // Mirror makes the temp folder match the source exactly, including empty
                        // subfolders; the read-only attribute is removed from the copies.
                        Logs Log = new Logs
                        {
                            Source = Path.Combine(SourcePath, "Panther"),
                            Destination = DestinationPath,
                            CopyOpt = new CopyOptions
                            {
                                CopySubdirectoriesIncludingEmpty = true,
                                FileFilter = "*.*",
                                Mirror = true,
                                RemoveAttributes = "R"
                            },
                            SelectOpt = new SelectOptions
                            {
                                ExcludeFiles = string.Empty,
                                ExcludeDirectories = string.Empty
                            },
                            RetryOpt = new RetryOptions(),
                            LoggingOpt = new LoggingOptions()
                        };
                        RoboCopy rc = new RoboCopy();
                        // The handler zips the copy and then sets FileReady.
                        rc.FileComplete += Copy_FileComplete;
                        rc.RunRoboCopy(Log.Source, Log.Destination, Log.CopyOpt, Log.SelectOpt, Log.RetryOpt, Log.LoggingOpt);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Add(new ArgumentException(ex.Message, "Panther Log Gather Error"), "UC-Engine Error");
                }
            });
            t1.Start();

            while (t1.IsAlive || FileReady == false)
            {
                Progress.Increment++;
                Progress.Value = Progress.Increment;
                Thread.Sleep(100);

                // At the limit, an existing zip counts as success; otherwise a time-out is logged
                // with the expected path.
                if (Progress.Value == Progress.Max)
                {
                    if (File.Exists(DestinationZip))
                    {
                        break;
                    }
                    else
                    {
                        ErrorLog.Add(new Exception("Windows Panther log gather time out occurred."), "Windows Panther log file " + DestinationZip + " not found.");
                        break;
                    }
                }
            }

            // Fills the bar at the end, however the loop ended.
            Progress.Value = Progress.Max;
            Thread.Sleep(500);
        }

        private void Copy_FileComplete(object sender, RoboCommandCompletedEventArgs e)
        {
            if (Directory.Exists(DestinationPath))
            {
                // After zipping, the temp copy's folder is added to GV.TempDirectory.
                zip.ZipFromDirectory(DestinationPath, DestinationZip);
                GV.TempDirectory.Add(DestinationPath);
            }

            // Blocks this handler until the zip exists or the wait in GetPantherLogs reaches its
            // time-out. FileReady is set only after that, and that is what ends the wait loop in
            // GetPantherLogs.
            while (File.Exists(DestinationZip) != true && Progress.Value < Progress.Max)
            {
                Thread.Sleep(1000);
            }
            FileReady = true;
        }
    }
}
