/*
 * Redirects Console output into a file opened for appending, and back again. StartLogging must run
 * before StopLogging, which restores the saved writer and disposes the file, flushing any buffered
 * text.
 */
using System;
using System.IO;
namespace HuddlyDotNetSrv
{
    public static class ConsoleLogger
    {
        private static StreamWriter logFile;
        private static TextWriter originalOut;

        public static void StartLogging(string filePath)
        {
            originalOut = Console.Out;
            logFile = new StreamWriter(filePath, true);
            Console.SetOut(logFile);
        }

        public static void StopLogging()
        {
            Console.SetOut(originalOut);
            logFile.Dispose();
        }
    }
}
