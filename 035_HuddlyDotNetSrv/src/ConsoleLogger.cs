using System;
using System.IO;
namespace HuddlyDotNetSrv
{
    public static class ConsoleLogger
    {
        private static StreamWriter logFile;

        /// <summary>
        /// Appends to filePath. Everything written through Console, including CSaveMessages
        /// fallback lines, goes there until StopLogging.
        /// </summary>
        public static void StartLogging(string filePath)
        {
            logFile = new StreamWriter(filePath, true);
            Console.SetOut(logFile);
        }

        public static void StopLogging()
        {
            Console.SetOut(Console.Out);
            // Must follow StartLogging; otherwise logFile is null.
            logFile.Dispose();
        }
    }
}
