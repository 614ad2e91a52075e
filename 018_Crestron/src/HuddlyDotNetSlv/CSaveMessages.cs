using System;
using System.IO;

namespace HuddlyDotNetSlv
{
    /// <summary>
    /// The static constructor runs once, before the first Log. A log over 100 * 1024 = 102,400
    /// bytes is moved to a single backup, and any older backup is replaced.
    /// </summary>
    public static class CSaveMessages
    {
        static StreamWriter writer;
        static int iLineCount;

        static CSaveMessages()
        {
            // Backup existing log file, if it exceeds size 
            string path = @"C:\Program Files\Crestron\CCS400\User\Logs\HuddlyDotNetSlave.log";
            string file_path_backup = @"C:\Program Files\Crestron\CCS400\User\Logs\HuddlyDotNetSlaveBk.log";

            var maxFileSizeInBytes = 100 * 1024;
            // Backup existing log file, if it exceeds size 
            if (File.Exists(path) && (new FileInfo(path)).Length > maxFileSizeInBytes)
            {
                // Replace an older backup
                if (File.Exists(file_path_backup))
                {
                    // The delete is needed because File.Move throws when the destination exists.
                    File.Delete(file_path_backup);
                }

                // Move existing file
                File.Move(path, file_path_backup);

                // Clear the log file
                File.WriteAllText(path, string.Empty);
            }

            //file is now open for writing logging
            writer = new StreamWriter(path, true);
            // The writer is never closed, so AutoFlush is what gets each line to disk.
            writer.AutoFlush = true;

            string str = "\n----------------------------------------------------------------";
            writer.WriteLine(str);
            Console.WriteLine(str);
        }

        public static void Log(string s)
        {
            iLineCount++;
            // The counter is padded to five characters, for example "7    ". "yyy" prints at least
            // three year digits, so current years appear in full.
            string iLine = iLineCount.ToString().PadRight(5, ' ');
            string date = string.Format("{0:yyy-MM-dd HH:mm:ss.fff} ", DateTime.Now);

            s = iLine + date + s;
            writer.WriteLine(s);

            Console.WriteLine(s);
        }
    }
}
