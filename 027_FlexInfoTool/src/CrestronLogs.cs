/*
 * Copies device log folders into a temporary directory with RoboCopy and packs them into a
 * timestamped zip in the results location. GetLogs picks the copy jobs from the detected model and
 * runs them on a worker thread. Meanwhile the calling thread drives the shared progress bar until
 * the zip is ready or about 120 seconds pass. Copy_FileComplete counts successful jobs and, on the
 * one that brings the count to the number of jobs, zips the temp folder and sets LogFileReady,
 * which ends the wait. LogList, LogCounter, LogFileReady and the two path properties are shared by
 * the calling thread, the worker and that handler, so GetLogs assigns them before starting the
 * worker.
 */
using Ionic.Zip;
using Ionic.Zlib;
using RoboSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace FlexInfoTool
{
    public class CrestronLogs
    {
        /// <summary>
        /// Describes one RoboCopy job: a source folder, a destination folder and the option objects
        /// passed unchanged to RunRoboCopy. ZoomLogs builds jobs of the same shape.
        /// </summary>
        internal class Logs
        {
            public string Source { get; set; }
            public string Destination { get; set; }
            public string ExcludeFile { get; set; }
            public string ExcludeDir { get; set; }
            public string Pattern { get; set; }
            public CopyOptions CopyOpt { get; set; }
            public SelectOptions SelectOpt { get; set; }
            public RetryOptions RetryOpt { get; set; }
            public LoggingOptions LoggingOpt { get; set; }
        }

        #region Class Properties
        // Global Variables
        GlobalVars GV = GlobalVars.Instance;
        
        // Progressbar
        ProgressInfo Progress;
        ErrorLogger ErrorLog;

        /// <summary>
        /// Temp folder that every job copies into and that is later zipped as a whole.
        /// </summary>
        private string DestinationPath { get; set; }
        private string DestinationZip { get; set; }

        /// <summary>
        /// One more than the number of successful completions seen so far; when it reaches
        /// LogList.Count, the completion being handled is treated as the final job.
        /// </summary>
        private int LogCounter;
        /// <summary>
        /// Written by the completion handler once the zip exists, and polled by the wait loop in
        /// GetLogs on another thread.
        /// </summary>
        private bool LogFileReady;

        private List<Logs> LogList;
        #endregion Class Properties
        /// <summary>
        /// ErrorLog receives worker errors and timeouts. Progress is driven by GetLogs and read by
        /// the completion handler, which uses it to stop waiting at timeout.
        /// </summary>
        public CrestronLogs(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.ErrorLog = ErrorLog;
            this.Progress = Progress;
        }

        public void GetLogs()
        {            
            // All shared state is set before the worker starts because the worker and the
            // completion handler both read it. LogCounter starts at 1, so with a single job the
            // first success already satisfies LogCounter >= LogList.Count.
            DestinationPath = GV.GetTempDirectory();
            DestinationZip = Path.Combine(GV.ResultsLocation, $"CrestronLogs_{GV.LogTime.CrestronTime}.zip");
            LogList = new List<Logs>();
            LogCounter = 1;

            // Set progress bar
            Progress.Increment = 0;
            Progress.Value = 0;
            // 1200 ticks at one 100 ms sleep each gives a limit of roughly 120 seconds. Dividing
            // ticks by ten gives the seconds passed to the label, so 1200 becomes 120.
            Progress.Max = 1200;
            Progress.LabelText = string.Format("Gathering UC-Engine System Logs - Time Remaining: {0}", TimeSpanHelper.GetTimeSpan(Progress.Max/10));

            // Worker thread: builds the job list, then runs each job in turn while the calling
            // thread stays in the wait loop below.
            Thread RunRoboCopy = new Thread(() =>
            {
                try
                {
                    // Use RoboCopy to mirror current UC log paths
                    if (GV.UceModelType == GlobalVars.UcModel.RL2)
                    {
                        // RL2 units get one job that mirrors the User folder of their log root
                        // straight into the temp folder root. Mirror makes the destination match
                        // the source, and RemoveAttributes "R" clears the read-only attribute on
                        // copied files.
                        LogList.Add(new Logs
                        {
                            Source = Path.Combine(GlobalVars.CrestronLogs_CCS250, "User"),
                            Destination = DestinationPath,
                            CopyOpt = new CopyOptions
                            {
                                FileFilter = "*.*",
                                Mirror = true,
                                RemoveAttributes = "R"
                            },
                            SelectOpt = new SelectOptions(),
                            RetryOpt = new RetryOptions(),
                            LoggingOpt = new LoggingOptions()
                        });
                    }
                    else if (GV.UceModelType == GlobalVars.UcModel.SR)
                    {
                        // SR units use the same single-job layout with a different log root.
                        LogList.Add(new Logs
                        {
                            Source = Path.Combine(GlobalVars.CrestronLogs_CCS300, "User"),
                            Destination = DestinationPath,
                            CopyOpt = new CopyOptions
                            {
                                FileFilter = "*.*",
                                Mirror = true,
                                RemoveAttributes = "R"
                            },
                            SelectOpt = new SelectOptions(),
                            RetryOpt = new RetryOptions(),
                            LoggingOpt = new LoggingOptions()
                        });
                    }
                    else
                    {
                        // Other models get two jobs, User and Internal, each mirrored into its own
                        // subfolder. Mirroring both into the temp root would make the second
                        // mirror delete the first job's files.
                        LogList.Add(new Logs
                        {
                            Source = Path.Combine(GlobalVars.CrestronLogs_CCS400, "User"),
                            Destination = Path.Combine(DestinationPath, "User"),
                            CopyOpt = new CopyOptions
                            {
                                FileFilter = "*.*",
                                Mirror = true,
                                RemoveAttributes = "R"
                            },
                            SelectOpt = new SelectOptions(),
                            RetryOpt = new RetryOptions(),
                            LoggingOpt = new LoggingOptions()
                        });
                        LogList.Add(new Logs
                        {
                            Source = Path.Combine(GlobalVars.CrestronLogs_CCS400, "Internal"),
                            Destination = Path.Combine(DestinationPath, "Internal"),
                            CopyOpt = new CopyOptions
                            {
                                FileFilter = "*.*",
                                Mirror = true,
                                RemoveAttributes = "R"
                            },
                            SelectOpt = new SelectOptions(),
                            RetryOpt = new RetryOptions(),
                            LoggingOpt = new LoggingOptions()
                        });
                    }

                    // Create new instance of RoboCopy object and set event delegate
                    RoboCopy RC = new RoboCopy();
                    // One RoboCopy instance runs every job, so Copy_FileComplete fires once per
                    // job. The handler is attached before the first run so that no completion is
                    // missed.
                    RC.FileComplete += Copy_FileComplete;

                    // Execute ROBOCopy as part of Flex tool logs
                    foreach (Logs log in LogList)
                    {
                        // Jobs run in list order. Zipping is triggered by whichever completion
                        // brings LogCounter up to the job count.
                        RC.RunRoboCopy(log.Source, log.Destination, log.CopyOpt, log.SelectOpt, log.RetryOpt, log.LoggingOpt);
                    }
                }
                catch (Exception e)
                {
                    // An exception ends the worker without setting LogFileReady, so the wait below
                    // runs until its timeout unless the handler has already finished.
                    ErrorLog.Add(e, "UC-Engine Crestron Log Gather Error");
                }
                return;
            });
            RunRoboCopy.Start();

            // Wait for Flex logs to complete
            try
            {
                // The worker can end before its completion handler has finished zipping, so the
                // loop continues until the thread has ended and LogFileReady is set.
                while (RunRoboCopy.IsAlive || !LogFileReady)
                {
                    Progress.Increment++;
                    Progress.Value = Progress.Increment;
                    double TimeRemaining = Progress.Max - Progress.Increment;
                    Progress.LabelText = string.Format("Gathering UC-Engine System Logs - Time Remaining: {0}", TimeSpanHelper.GetTimeSpan(TimeRemaining / 10));                    
                    Thread.Sleep(100);
                    // Value equals Max after 1200 iterations. The timeout path records an error,
                    // stops the worker and returns before the completion label and the cleanup
                    // registration below.
                    if (Progress.Value == Progress.Max)
                    {
                        ErrorLog.Add(new Exception("UC-Engine System Logs Timeout Occurred"), "Crestron Log Gather timed out for unknown reason.\r\n" + $"Verify existence of \"CrestronLogs_{GV.LogTime.CrestronTime}.zip\" in final capture results.");
                        if (RunRoboCopy.IsAlive)
                            RunRoboCopy.Abort();

                        Progress.LabelText = "Crestron Logs Timeout Occurred";
                        return;
                    }
                }
            }
            catch { }

            // Forces the bar to full, because the loop usually ends before reaching Max.
            Progress.Value = Progress.Max;
            Progress.LabelText = "Crestron Log Gathering Complete";
            Thread.Sleep(1000);

            // Add Directory to clean up list
            if (Directory.Exists(DestinationPath))
                GV.TempDirectory.Add(DestinationPath);
        }

        /// <summary>
        /// Runs once for each finished job. Example with two jobs: the first success sees
        /// LogCounter 1 &lt; 2 and raises it to 2; the second sees 2 &gt;= 2 and zips. If the first
        /// job fails, the second only raises the counter, no zip is made, and GetLogs waits until
        /// timeout.
        /// </summary>
        private void Copy_FileComplete(object sender, RoboSharp.RoboCommandCompletedEventArgs e)
        {
            if (e.Results.Status.Successful)
            {
                // Add log to tempdirectory to clean up later
                if (LogCounter >= LogList.Count)
                {
                    // Zips only when the temp folder exists. Otherwise the polling below never
                    // finds the zip and LogFileReady is set only once the bar reaches Max.
                    if (Directory.Exists(DestinationPath))
                    {
                        Zip Zip = new Zip();
                        Zip.ZipFromDirectory(DestinationPath, DestinationZip);

                        // Add Directory to clean up list
                        GV.TempDirectory.Add(DestinationPath);
                    }

                    // Polls once a second until the zip is on disk or the wait in GetLogs reaches
                    // its timeout, so GetLogs never sees LogFileReady before the file exists.
                    while (!File.Exists(DestinationZip) && Progress.Value < Progress.Max)
                    {
                        Thread.Sleep(1000);
                    }

                    LogFileReady = true;
                }
                else
                {
                    ++LogCounter;
                }
            }
        }

        /// <summary>
        /// Builds User and Internal\Settings jobs for one log root, each mirroring into its own
        /// folder below the destination.
        /// </summary>
        internal List<Logs> BuildLogList(string DestinationPath, string SourcePath)
        {
            // Create List of Logs to Collect
            return new List<Logs>
            {
                new Logs
                {
                    // Example: source root S and destination T give the jobs S\User → T\User and
                    // S\Internal\Settings → T\Internal\Settings.
                    Source = Path.Combine(SourcePath, "User"),
                    Destination = Path.Combine(DestinationPath, "User"),
                    CopyOpt = new CopyOptions
                    {
                        FileFilter = "*.*",
                        Mirror = true,
                        RemoveAttributes = "R"
                    },
                    SelectOpt = new SelectOptions(),
                    RetryOpt = new RetryOptions(),
                    LoggingOpt = new LoggingOptions()
                },
                new Logs
                {
                    Source = Path.Combine(SourcePath, "Internal", "Settings"),
                    Destination = Path.Combine(DestinationPath, "Internal", "Settings"),
                    CopyOpt = new CopyOptions
                    {
                        FileFilter = "*.*",
                        Mirror = true,
                        RemoveAttributes = "R"
                    },
                    SelectOpt = new SelectOptions(),
                    RetryOpt = new RetryOptions(),
                    LoggingOpt = new LoggingOptions()
                }
            };
        }
    }
}
