// Stand-in for RoboSharp (a wrapper around robocopy.exe): only the members FlexInfoTool calls.
// The copy is done in managed code: files matching FileFilter are copied from Source to
// Destination (subfolders when CopySubdirectories or CopySubdirectoriesIncludingEmpty is set),
// then OnCommandCompleted reports the result. The other options are kept but not acted on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RoboSharp
{
    public class CopyOptions
    {
        public string Source { get; set; }
        public string Destination { get; set; }
        public IEnumerable<string> FileFilter { get; set; } = new string[0];
        public bool CopySubdirectories { get; set; }
        public bool CopySubdirectoriesIncludingEmpty { get; set; }
        public int Depth { get; set; }
        public bool EnableRestartMode { get; set; }
        public bool EnableBackupMode { get; set; }
        public bool EnableRestartModeWithBackupFallback { get; set; }
        public bool UseUnbufferedIo { get; set; }
        public bool EnableEfsRawMode { get; set; }
        public string CopyFlags { get; set; }
        public bool CopyFilesWithSecurity { get; set; }
        public bool CopyAll { get; set; }
        public bool RemoveFileInformation { get; set; }
        public bool FixFileSecurityOnAllFiles { get; set; }
        public bool FixFileTimesOnAllFiles { get; set; }
        public bool Purge { get; set; }
        public bool Mirror { get; set; }
        public bool MoveFiles { get; set; }
        public bool MoveFilesAndDirectories { get; set; }
        public string AddAttributes { get; set; }
        public string RemoveAttributes { get; set; }
        public bool CreateDirectoryAndFileTree { get; set; }
        public bool FatFiles { get; set; }
        public bool TurnLongPathSupportOff { get; set; }
        public int MonitorSourceChangesLimit { get; set; }
        public int MonitorSourceTimeLimit { get; set; }
    }

    public class SelectionOptions
    {
        public bool OnlyCopyArchiveFiles { get; set; }
        public bool OnlyCopyArchiveFilesAndResetArchiveFlag { get; set; }
        public string IncludeAttributes { get; set; }
        public string ExcludeAttributes { get; set; }
        public string ExcludeFiles { get; set; }
        public string ExcludeDirectories { get; set; }
        public bool ExcludeOlder { get; set; }
        public bool ExcludeJunctionPoints { get; set; }
    }

    public class RetryOptions
    {
        public int RetryCount { get; set; }
        public int RetryWaitTime { get; set; }
    }

    public class LoggingOptions
    {
        public bool VerboseOutput { get; set; }
        public bool NoFileSizes { get; set; }
        public bool NoProgress { get; set; }
    }

    public class CopyProgressEventArgs : EventArgs
    {
        public double CurrentFileProgress { get; internal set; }
    }

    public class RoboCopyExitStatus
    {
        public bool Successful { get; internal set; }
    }

    public class RoboCopyResults
    {
        public RoboCopyExitStatus Status { get; } = new RoboCopyExitStatus();
        public int FilesCopied { get; internal set; }
    }

    public class RoboCommandCompletedEventArgs : EventArgs
    {
        public RoboCopyResults Results { get; }

        public RoboCommandCompletedEventArgs(RoboCopyResults Results)
        {
            this.Results = Results;
        }
    }

    public class RoboCommand
    {
        public CopyOptions CopyOptions { get; } = new CopyOptions();
        public SelectionOptions SelectionOptions { get; } = new SelectionOptions();
        public RetryOptions RetryOptions { get; } = new RetryOptions();
        public LoggingOptions LoggingOptions { get; } = new LoggingOptions();

        public event EventHandler<CopyProgressEventArgs> OnCopyProgressChanged;
        public event EventHandler<RoboCommandCompletedEventArgs> OnCommandCompleted;

        public Task Start()
        {
            return Task.Run(() =>
            {
                var results = new RoboCopyResults();
                try
                {
                    var patterns = CopyOptions.FileFilter?.Select(p => p.Trim('"')).Where(p => p.Length > 0).ToList();
                    if (patterns == null || patterns.Count == 0)
                        patterns = new List<string> { "*" };
                    bool recurse = CopyOptions.CopySubdirectories || CopyOptions.CopySubdirectoriesIncludingEmpty;
                    results.FilesCopied = CopyFolder(CopyOptions.Source, CopyOptions.Destination, patterns, recurse);
                    results.Status.Successful = true;
                }
                catch (Exception)
                {
                    results.Status.Successful = false;
                }
                OnCopyProgressChanged?.Invoke(this, new CopyProgressEventArgs { CurrentFileProgress = 100 });
                OnCommandCompleted?.Invoke(this, new RoboCommandCompletedEventArgs(results));
            });
        }

        private static int CopyFolder(string Source, string Destination, List<string> Patterns, bool Recurse)
        {
            int count = 0;
            Directory.CreateDirectory(Destination);
            foreach (var file in Patterns.SelectMany(p => Directory.GetFiles(Source, p)).Distinct())
            {
                File.Copy(file, Path.Combine(Destination, Path.GetFileName(file)), true);
                count++;
            }
            if (Recurse)
            {
                foreach (var dir in Directory.GetDirectories(Source))
                    count += CopyFolder(dir, Path.Combine(Destination, Path.GetFileName(dir)), Patterns, Recurse);
            }
            return count;
        }
    }
}

namespace RoboSharp.Debugger
{
    public class DebugMessageArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
