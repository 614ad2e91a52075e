using RoboSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace FlexInfoTool
{
    public class FileError
    {
        public string Error { get; set; }
    }

    /// <summary>
    /// Settings copied one-for-one onto RoboSharp's CopyOptions by RunRoboCopy. Numeric settings
    /// are strings: blank leaves RoboSharp's value untouched, and any other text must parse as
    /// Int32.
    /// </summary>
    public class CopyOptions
    {
        public bool CopySubdirectories = false;
        public bool CopySubdirectoriesIncludingEmpty = false;
        public bool EnableRestartMode = false;
        public bool EnableBackupMode = false;
        public bool EnableRestartModeWithBackupFallback = false;
        public bool UseUnbufferedIo = false;
        public bool EnableEfsRawMode = false;
        public bool CopyFilesWithSecurity = false;
        public bool CopyAll = false;
        public bool RemoveFileInformation = false;
        public bool FixFileSecurityOnAllFiles = false;
        public bool FixFileTimesOnAllFiles = false;
        public bool Purge = false;
        public bool Mirror = false;
        public bool MoveFiles = false;
        public bool MoveFilesAndDirectories = false;
        public bool CreateDirectoryAndFileTree = false;
        public bool FatFiles = false;
        public bool TurnLongPathSupportOff = false;
        /// <summary>
        /// Space-separated patterns. A double-quoted pattern may contain spaces and keeps its
        /// quotes, e.g. *.log "a b.txt" gives two filters. Must not be null.
        /// </summary>
        public string FileFilter = string.Empty;
        public string Depth = string.Empty;

        // CopyFlags is hard to explain, but it refers to how and if a file's
        // metadata is copied. By default, this consists of the following flags
        // combined: DataCopyFlags.Data, DataCopyFlags.Timestamps, and
        // DataCopyFlags.Attributes A setting of "DSO"
        // consists of the
        // following flags combined: DataCopyFlags.Data, DataCopyFlags.Security, and
        // DataCopyFlags.Ownership A setting of "A" consists of
        // the following flags: DataCopyFlags.Attributes A setting of "T" consists
        // of the following flags: DataCopyFlags.Timestamps A setting of "X" *ADDS*
        // the following flag:    DataCopyFlags.Uses DataCopyFlags.Auditing
        // The level at which other flags can be applied is limited by just
        // entering .NET enum names, for example the value "Uses" as seen above.
        public string CopyFlags = string.Empty;
        public string AddAttributes = string.Empty;
        public string RemoveAttributes = string.Empty;
        public string MonitorSourceChangesLimit = string.Empty;
        public string MonitorSourceTimeLimit = string.Empty;
    }

    /// <summary>
    /// Values pass through to RoboSharp's SelectionOptions unchanged.
    /// </summary>
    public class SelectOptions
    {
        public bool OnlyCopyArchiveFiles = false;
        public bool OnlyCopyArchiveFilesAndResetArchiveFlag = false;
        public bool ExcludeOlder = false;
        public bool ExcludeJunctionPoints = false;
        public string IncludeAttributes = string.Empty;
        public string ExcludeAttributes = string.Empty;
        public string ExcludeFiles = string.Empty;
        public string ExcludeDirectories = string.Empty;
    }

    /// <summary>
    /// Held as text; blank leaves RoboSharp's retry settings untouched (see /R and /W below).
    /// </summary>
    public class RetryOptions
    {
        public string RetryCount = string.Empty;
        public string RetryWaitTime = string.Empty;
    }

    public class LoggingOptions
    {
        public bool VerboseOutput = false;
        public bool NoFileSizes = false;
        public bool NoProgress = false;
    }

    /// <summary>
    /// Wraps one RoboCommand at a time. Each RunRoboCopy replaces the previous command, and
    /// completion is reported through FileComplete.
    /// </summary>
    public class RoboCopy
    {
        private RoboCommand copy;
        public ObservableCollection<FileError> Errors = new ObservableCollection<FileError>();

        public event EventHandler<RoboCommandCompletedEventArgs> FileComplete;

        // Performance Notes:
        // /L               : List only - don't copy, timestamp or delete any files.
        // /NOCOPY          : Copies NO file info (useful with /PURGE)
        // /MIR             : Mirrors a directory tree (equivalent to /E plus /PURGE).
        // /COPYALL         : Copy all file info (equivalent to /COPY:DATSOU). 
        // /NP              : No Progress - don't display % copied.
        // /NFL             : No File List - don't log file names.
        // /NDL             : No Directory List - don't log directory names.
        // /NS              : No Size - don't log file sizes.
        // /NC              : No Class - don't log file classes.
        // /MT:xx           : Do multi-threaded copies with xx threads.  
        // /R:xx            : Number of Retries on failed copies: default 1 million.
        // /W:xx            : Wait time between retries: default is 30 seconds.
        public void RunRoboCopy(string Source, string Destination, CopyOptions copyOptions, SelectOptions selectOptions, RetryOptions retryOptions, LoggingOptions loggingOptions)
        {
            copy = new RoboCommand();

            // Handlers are attached before Start so that completion cannot be missed.
            copy.OnCopyProgressChanged += copy_OnCopyProgressChanged;
            copy.OnCommandCompleted += copy_OnCommandCompleted;

            copy.CopyOptions.Source = Source;
            copy.CopyOptions.Destination = Destination;
            // Quoted runs are matched first, then runs of non-spaces. An empty filter yields no
            // patterns, while a null filter makes Regex.Matches throw ArgumentNullException.
            IEnumerable<string> SplittedStrings =
                from Match m in Regex.Matches(copyOptions.FileFilter, @"[\""].+?[\""]|[^ ]+")
                select m.Value;
            copy.CopyOptions.FileFilter = SplittedStrings;
            copy.CopyOptions.CopySubdirectories = copyOptions.CopySubdirectories;
            copy.CopyOptions.CopySubdirectoriesIncludingEmpty = copyOptions.CopySubdirectoriesIncludingEmpty;
            if (!string.IsNullOrWhiteSpace(copyOptions.Depth))
            {
                // Convert.ToInt32 throws FormatException for text such as "2a", and
                // OverflowException beyond Int32 range.
                copy.CopyOptions.Depth = Convert.ToInt32(copyOptions.Depth);
            }
            copy.CopyOptions.EnableRestartMode = copyOptions.EnableRestartMode;
            copy.CopyOptions.EnableBackupMode = copyOptions.EnableBackupMode;
            copy.CopyOptions.EnableRestartModeWithBackupFallback = copyOptions.EnableRestartModeWithBackupFallback;
            copy.CopyOptions.UseUnbufferedIo = copyOptions.UseUnbufferedIo;
            copy.CopyOptions.EnableEfsRawMode = copyOptions.EnableEfsRawMode;
            // Passed through as a raw string, e.g. "DSO"; see the note on the field.
            copy.CopyOptions.CopyFlags = copyOptions.CopyFlags;
            copy.CopyOptions.CopyFilesWithSecurity = copyOptions.CopyFilesWithSecurity;
            copy.CopyOptions.CopyAll = copyOptions.CopyAll;
            copy.CopyOptions.RemoveFileInformation = copyOptions.RemoveFileInformation;
            copy.CopyOptions.FixFileSecurityOnAllFiles = copyOptions.FixFileSecurityOnAllFiles;
            copy.CopyOptions.FixFileTimesOnAllFiles = copyOptions.FixFileTimesOnAllFiles;
            copy.CopyOptions.Purge = copyOptions.Purge;
            copy.CopyOptions.Mirror = copyOptions.Mirror;
            copy.CopyOptions.MoveFiles = copyOptions.MoveFiles;
            copy.CopyOptions.MoveFilesAndDirectories = copyOptions.MoveFilesAndDirectories;
            copy.CopyOptions.AddAttributes = copyOptions.AddAttributes;
            copy.CopyOptions.RemoveAttributes = copyOptions.RemoveAttributes;
            copy.CopyOptions.CreateDirectoryAndFileTree = copyOptions.CreateDirectoryAndFileTree;
            copy.CopyOptions.FatFiles = copyOptions.FatFiles;
            copy.CopyOptions.TurnLongPathSupportOff = copyOptions.TurnLongPathSupportOff;
            if (!string.IsNullOrWhiteSpace(copyOptions.MonitorSourceChangesLimit))
            {
                copy.CopyOptions.MonitorSourceChangesLimit = Convert.ToInt32(copyOptions.MonitorSourceChangesLimit);
            }
            if (!string.IsNullOrWhiteSpace(copyOptions.MonitorSourceTimeLimit))
            {
                copy.CopyOptions.MonitorSourceTimeLimit = Convert.ToInt32(copyOptions.MonitorSourceTimeLimit);
            }

            copy.SelectionOptions.OnlyCopyArchiveFiles = selectOptions.OnlyCopyArchiveFiles;
            copy.SelectionOptions.OnlyCopyArchiveFilesAndResetArchiveFlag = selectOptions.OnlyCopyArchiveFilesAndResetArchiveFlag;
            copy.SelectionOptions.IncludeAttributes = selectOptions.IncludeAttributes;
            copy.SelectionOptions.ExcludeAttributes = selectOptions.ExcludeAttributes;
            copy.SelectionOptions.ExcludeFiles = selectOptions.ExcludeFiles;
            copy.SelectionOptions.ExcludeDirectories = selectOptions.ExcludeDirectories;
            copy.SelectionOptions.ExcludeOlder = selectOptions.ExcludeOlder;
            copy.SelectionOptions.ExcludeJunctionPoints = selectOptions.ExcludeJunctionPoints;

            // Same rule as Depth: blank is skipped, and anything else must be a valid Int32.
            if (!String.IsNullOrWhiteSpace(retryOptions.RetryCount))
            {
                copy.RetryOptions.RetryCount = Convert.ToInt32(retryOptions.RetryCount);
            }
            if (!String.IsNullOrWhiteSpace(retryOptions.RetryWaitTime))
            {
                copy.RetryOptions.RetryWaitTime = Convert.ToInt32(retryOptions.RetryWaitTime);
            }

            copy.LoggingOptions.VerboseOutput = loggingOptions.VerboseOutput;
            copy.LoggingOptions.NoFileSizes = loggingOptions.NoFileSizes;
            copy.LoggingOptions.NoProgress = loggingOptions.NoProgress;

            // The task returned by Start is not awaited, so this method returns before the copy
            // finishes.
            copy.Start();
        }

        private void DebugMessage(object sender, RoboSharp.Debugger.DebugMessageArgs e)
        {
        }

        private void copy_OnCopyProgressChanged(object sender, RoboSharp.CopyProgressEventArgs e)
        {
        }

        /// <summary>
        /// Re-raises completion with this RoboCopy as the sender rather than the RoboCommand.
        /// </summary>
        private void copy_OnCommandCompleted(object sender, RoboCommandCompletedEventArgs e)
        {
            var results = e.Results;

            FileCompleteEvent(sender, e);
        }

        /// <summary>
        /// The sender argument is ignored; subscribers always receive this RoboCopy instance.
        /// </summary>
        protected virtual void FileCompleteEvent(object sender, RoboCommandCompletedEventArgs e)
        {
            EventHandler<RoboCommandCompletedEventArgs> handler = FileComplete;
            handler?.Invoke(this, e);
        }
    }
}
