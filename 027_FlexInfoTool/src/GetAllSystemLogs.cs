/*
 * Collects the UC-Engine system log archive by running CrestronSetup.exe with -logs. It then
 * extracts the SRSv2 zip from that archive into the results folder and moves the rest of the
 * archive there as CrestronLogs_<CrestronTime>.zip. GetLogs does all of this on a worker thread,
 * while the calling thread drives the progress bar and enforces a ten-minute timeout.
 * RecheckCrestronLogs starts no tool: it waits up to another minute for the archive and repeats
 * the extract-and-move steps. Both methods share the Progress and error log given to the
 * constructor, and CmdProcess errors go to the same log.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;

namespace FlexInfoTool
{
    public class GetAllSystemLogs
    {
        ErrorLogger ErrorLog;
        private GlobalVars GV = GlobalVars.Instance;
        private CommandProcess CmdProcess = new CommandProcess();
        private ProgressInfo Progress;

        public GetAllSystemLogs(ErrorLogger ErrorLog, ProgressInfo Progress)
        {
            this.ErrorLog = ErrorLog;
            this.Progress = Progress;
        }

        public bool GetLogs()
        {
            string LogFile = string.Empty;
            string LogPath = string.Empty;
            bool LogComplete = false;

            Progress.Increment = 0;
            Progress.Value = 0;
            // 6000 ticks of 100 ms is ten minutes; dividing ticks by 10 gives seconds, so the
            // first label shows 600 seconds remaining.
            Progress.Max = 600 * 10;
            Progress.LabelText = "Gathering UC-Engine System Logs - Time Remaining: " + TimeSpanHelper.GetTimeSpan((Progress.Max / 10));

            Thread uc_EngineLogs = new Thread(() =>
            {
                //Check for older logs and just delete them if so since the user will be aware they are creating logs..
                if (Directory.Exists(Path.Combine(GlobalVars.CrestronLogs_CCS400, "User", "Logs")))
                {
                    string[] ArrFiles = Directory.GetFiles((Path.Combine(GlobalVars.CrestronLogs_CCS400, "User", "Logs")), @"Uc-Engine_Logs_*.zip", SearchOption.AllDirectories);
                    foreach (string file in ArrFiles)
                    {
                        // GetFiles returns full paths, and Path.Combine returns a rooted second
                        // part unchanged, so this deletes the found file itself. Clearing old
                        // archives keeps the wait below from picking up a stale one.
                        if (file.ToUpperInvariant().Contains("UC-ENGINE_LOGS"))
                            File.Delete(Path.Combine(GlobalVars.CrestronLogs_CCS400, "User", "Logs", file));
                    }
                }

                //Check for older DM Monitor Log files and delete them since the user will be aware they are being created.
                if (Directory.Exists(Path.Combine(GlobalVars.SystemDrive, "Rigel")))
                {
                    // The same cleanup for old SRSv2 zips anywhere under the Rigel folder on the
                    // system drive.
                    string[] ArrFiles = Directory.GetFiles((Path.Combine(GlobalVars.SystemDrive, "Rigel")), @"SRSv2*.zip", SearchOption.AllDirectories);
                    foreach (string file in ArrFiles)
                    {
                        if (file.ToUpperInvariant().Contains("SRSV2"))
                            File.Delete(Path.Combine(GlobalVars.SystemDrive, "Rigel", file));
                    }
                }

                string[] CrestronSetupExe;
                string CrestronSetupExeFile = string.Empty;

                // Without a bin folder the array is empty and CrestronSetupExeFile stays an empty
                // string.
                CrestronSetupExe = Directory.Exists(Path.Combine(GlobalVars.CrestronLogs_CCS400, "bin"))
                    ? Directory.GetFiles((Path.Combine(GlobalVars.CrestronLogs_CCS400, "bin")), @"CrestronSetup.exe", SearchOption.AllDirectories)
                    : new string[0];
                foreach (string _exeFile in CrestronSetupExe)
                {
                    if (_exeFile.Contains("CrestronSetup"))
                    {
                        CrestronSetupExeFile = _exeFile;
                        break;
                    }
                }

                // File.Exists is false for an empty path, so without the setup tool the thread
                // ends with LogComplete still false, and the caller's loop runs until the timeout
                // returns false.
                if (File.Exists(CrestronSetupExeFile))
                {
                    CmdProcess.CmdError += CmdProcess_CmdError;
                    CmdProcess.StartCrestronCommand(CrestronSetupExeFile, @"-logs");

                    //Look for the new log files being created...
                    LogFile = @"UC-Engine_Logs_*.zip";
                    LogPath = Path.Combine(GlobalVars.CrestronLogs_CCS400, "User", "Logs");
                    // Polls once a second, in the top folder only, for the archive the tool
                    // writes. This wait has no limit of its own and ends only when a file appears
                    // or the caller aborts the thread.
                    while (!Directory.EnumerateFiles(LogPath, LogFile).Any())
                    {
                        Thread.Sleep(1000);
                    }

                    //Found the log file, unzip the SRSv2 log and move it the result folder.
                    string srcLogFile = Directory.EnumerateFiles(LogPath, LogFile).First();
                    if (File.Exists(srcLogFile))
                    {
                        using (FileStream zipToOpen = new FileStream(srcLogFile, FileMode.Open))
                        {
                            // Update mode allows the entry to be removed from the archive; the
                            // change is written back when the using blocks dispose, before the
                            // move below.
                            using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
                            {
                                foreach (ZipArchiveEntry entry in archive.Entries)
                                {
                                    // Only the first entry whose name starts with SRSv2 and ends
                                    // in .zip, in any letter case, is handled.
                                    if (entry.Name.StartsWith("SRSv2", StringComparison.OrdinalIgnoreCase)
                                        && entry.Name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                                    {
                                        entry.ExtractToFile(Path.Combine(GV.ResultsLocation, entry.Name));
                                        Thread.Sleep(50);
                                        entry.Delete();
                                        // Breaking right after Delete stops the iteration over the
                                        // entries collection that Delete has just changed.
                                        break;
                                    }
                                }
                            }
                        }

                        //Move the unscrubbed log to the results folder so the user can re-zip it accordingly if doing a site survey.
                        string destLog = Path.Combine(GV.ResultsLocation, "CrestronLogs_" + GV.LogTime.CrestronTime + ".zip");
                        File.Move(srcLogFile, destLog);

                        //Check to see if it exists, do not proceed until it does due to async nature of copy..
                        while (!File.Exists(destLog))
                        {
                            Thread.Sleep(500);
                        }

                        LogComplete = true;
                    }
                }
            });
            uc_EngineLogs.Start();

            // The loop continues while the worker is alive, and also after it ends without setting
            // LogComplete; in the second case only the timeout branch stops it.
            while (uc_EngineLogs.IsAlive || !LogComplete)
            {
                Progress.Increment += 1;
                Progress.Value = Progress.Increment;

                //Show the time remaining on the bar.
                double NowTime = (Progress.Max - Progress.Increment);
                Progress.LabelText = "Gathering UC-Engine System Logs - Time Remaining: " + TimeSpanHelper.GetTimeSpan((NowTime / 10));
                Thread.Sleep(100);

                // When the count reaches exactly Max, the method logs, aborts the worker if it is
                // still running, and returns false.
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("UC-Engine System Log Gathering Timeout Occurred"), "UC-Engine System Log gathering timeout occurred during first attempt.\r\n");
                    if (uc_EngineLogs.IsAlive)
                        uc_EngineLogs.Abort();
                    Progress.LabelText = "UC-Engine System Log Gathering Timeout Occurred";
                    return false;
                }
            }

            //Sometimes this will still be in use, wait for it to get off disk...
            foreach (string file in Directory.EnumerateFiles(LogPath, LogFile))
            {
                if (File.Exists(file))
                {
                    Thread.Sleep(500);
                    string destLog = Path.Combine(GV.ResultsLocation, "CrestronLogs_" + GV.LogTime.CrestronTime + ".zip");
                    File.Move(file, destLog);
                }
            }

            Progress.Value = Progress.Max;
            Progress.LabelText = "UC-Engine System Log Gathering Complete";
            Thread.Sleep(1000);

            // This is true at this point, because the loop above exits normally only after
            // LogComplete is set.
            return LogComplete;
        }

        /// <summary>
        /// This method is designed to check again if the log files are there
        /// and error appropriately.
        /// </summary>
        /// <returns></returns>
        public bool RecheckCrestronLogs()
        {
            bool LogComplete = false;

            Progress.Increment = 0;
            Progress.Value = 0;
            // 600 ticks is about one minute, shown as 60 seconds on the first label.
            Progress.Max = 60 * 10;
            Progress.LabelText = "Checking for Crestron Logs due to timeout - Time Remaining: " + TimeSpanHelper.GetTimeSpan((Progress.Max / 10));

            string LogFile = @"UC-Engine_Logs_*.zip";
            string LogPath = Path.Combine(GlobalVars.CrestronLogs_CCS400, "User", "Logs");
            // Unlike in GetLogs, this wait runs on the calling thread and only watches LogPath for
            // a matching archive.
            while (!Directory.EnumerateFiles(LogPath, LogFile).Any())
            {
                Progress.Increment += 1;
                Progress.Value = Progress.Increment;

                //Show the time remaining on the bar.
                double NowTime = (Progress.Max - Progress.Increment);
                Progress.LabelText = "Gathering UC-Engine System Logs - Time Remaining: " + TimeSpanHelper.GetTimeSpan((NowTime / 10));
                Thread.Sleep(100);

                //Check to see if log files on disk, if not, blow the timeout..
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("Crestron Log Gather Failure"), "Crestron Log Gather timed out for unknown reason." +
                                                                                "\r\n" +
                                                                                "Reverted to original log gathering method.");
                    Progress.LabelText = "Gathering UC-Engine System Logs Timeout Occurred";
                    return false;
                }
            }

            // Any failure while opening, extracting or moving is logged with its message, and the
            // method returns false.
            try
            {
                string srcLogFile = Directory.EnumerateFiles(LogPath, LogFile).First();
                // If the found path is already gone, LogComplete stays false, yet the bar still
                // shows completion.
                if (File.Exists(srcLogFile))
                {
                    using (FileStream zipToOpen = new FileStream(srcLogFile, FileMode.Open))
                    {
                        using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
                        {
                            foreach (ZipArchiveEntry entry in archive.Entries)
                            {
                                if (entry.Name.StartsWith("SRSv2", StringComparison.OrdinalIgnoreCase)
                                    && entry.Name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                                {
                                    entry.ExtractToFile(Path.Combine(GV.ResultsLocation, entry.Name));
                                    Thread.Sleep(50);
                                    entry.Delete();
                                    break;
                                }
                            }
                        }
                    }

                    //Move the unscrubbed log to the results folder so the user can re-zip it accordingly if doing a site survey.
                    string destLog = Path.Combine(GV.ResultsLocation, "CrestronLogs_" + GV.LogTime.CrestronTime + ".zip");
                    File.Move(srcLogFile, destLog);
                    LogComplete = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Add(new Exception("Crestron Log Gather Failure"), "Crestron Log Gather timed out for unknown reason." +
                                                                            "\r\n" +
                                                                            "Reverted to original log gathering method." +
                                                                            "\r\n" + ex.Message);
            }

            Progress.Value = Progress.Max;
            Progress.LabelText = "Gathering UC-Engine System Logs Complete";
            Thread.Sleep(1000);

            return LogComplete;
        }
        private void CmdProcess_CmdError(object sender, CmdErrorEventArgs e)
        {
            // The command's error message serves as both the exception text and the log
            // description.
            ErrorLog.Add(new Exception(e.Message), e.Message);
        }
    }
}
