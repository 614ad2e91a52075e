/*
 * Builds zip archives from a folder, from single files or from log folders. ZipFromDirectory makes
 * a fresh archive, and both AddFilesToZip overloads open an archive in update mode to append
 * entries, creating it if absent. Entry names are the bare file name, optionally prefixed by a
 * folder string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows;

namespace FlexInfoTool
{
    public class Zip
    {
        public void ZipFromDirectory(string sourcePath, string destPath)
        {
            // CreateFromDirectory throws when the target exists, so any old archive is removed
            // first; if sourcePath is missing, no archive is left at destPath.
            if (File.Exists(destPath))
            {
                File.Delete(destPath);
            }

            if (Directory.Exists(sourcePath))
                ZipFile.CreateFromDirectory(sourcePath, destPath);
        }

        public void AddFilesToZip(string ZipPath, string FileToAdd, string DirectoryToAdd)
        {
            if (File.Exists(FileToAdd))
            {
                FileInfo file = new FileInfo(FileToAdd);

                string IncludeFile = file.Name;

                // The prefix is joined without a separator, so it must end in one: "logs/" and
                // "a.txt" give "logs/a.txt", while "logs" gives "logsa.txt".
                if (DirectoryToAdd != string.Empty)
                    IncludeFile = DirectoryToAdd + file.Name;

                // Calling this again for the same file adds a second entry with the same name.
                using (ZipArchive archive = ZipFile.Open(ZipPath, System.IO.Compression.ZipArchiveMode.Update))
                {
                    archive.CreateEntryFromFile(file.FullName, IncludeFile);
                }
            }
        }

        public void AddFilesToZip(string ZipPath, List<Logs> LogFilesToAdd)
        {
            using (ZipArchive archive = ZipFile.Open(ZipPath, System.IO.Compression.ZipArchiveMode.Update))
            {
                foreach (var LogItem in LogFilesToAdd)
                {
                    DirectoryInfo d = new DirectoryInfo(LogItem.Source);
                    if (d.Exists)
                    {
                        // IncludeFile is a search pattern, so wildcards select several files, from
                        // the top folder only.
                        FileInfo[] Files = d.GetFiles(LogItem.IncludeFile);

                        foreach (FileInfo file in Files)
                        {
                            string IncludeFile = file.Name;

                            if (LogItem.IncludeDir != string.Empty)
                                IncludeFile = LogItem.IncludeDir + file.Name;

                            if (File.Exists(file.FullName))
                                archive.CreateEntryFromFile(file.FullName, IncludeFile);
                        }
                    }
                }
            }
        }

        public event EventHandler<ZipErrorEventArgs> ZipError;
        protected virtual void ZipErrorEvent(ZipErrorEventArgs e)
        {
            ZipError?.Invoke(this, e);
        }
    }

    public class ZipErrorEventArgs
    {
        public string Message { get; set; }
    }
}
