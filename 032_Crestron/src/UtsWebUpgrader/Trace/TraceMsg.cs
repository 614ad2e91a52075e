/*
 * Writes trace messages to a single log file, filtered by a set of flag bits. The static
 * constructor loads the flags from the Update/TraceFlag entry of ~Debug.ini under
 * CRESTRON_SETTINGS, and it moves the log into CRESTRON_LOG when that variable exists. Each Trace
 * method checks its own flag, formats the message and calls LogFile. LogFile also requires the
 * File flag, rotates the file through BackupLogFile and appends a numbered, time-stamped line
 * under a shared lock. The Trace methods and LogFile catch their own exceptions, so logging does
 * not throw to callers.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Crestron.Net.Utils.Win32;

#endregion

namespace UtsWebUpgrader.Trace
{
    /// <summary>
    /// The bits combine; for example, 0x0B means File, Critical and Debug.
    /// </summary>
    [Flags]
    internal enum TraceFlag
    {
        File = 0x01,
        Critical = 0x02,
        Details = 0x04,
        Debug = 0x08
    };

    //wrapper for the update trace
    internal class UpdateTrace
    {
        /// <summary>
        /// Starting flags 0x0B, kept when the ini entry is absent.
        /// </summary>
        static TraceFlag m_flag = TraceFlag.Critical | TraceFlag.File | TraceFlag.Debug;
        static string m_strTraceFilePath = "e:\\logs\\OnlineUpdate.log";
        static object m_syncObj = new Object();
        /// <summary>
        /// Numbers each written entry; it grows for the life of the process and changes only inside
        /// the lock.
        /// </summary>
        private static int m_iCount = 0;

        static UpdateTrace()
        {
            try
            {
                //read trace flag
                string strFile = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
                strFile += "\\~Debug.ini";
                // The current flags are passed as the default, so a missing entry keeps Critical,
                // File and Debug.
                SetTraceFlags((int)PInvoke.GetPrivateProfileInt("Update", "TraceFlag", (int)m_flag, strFile));

                //log path
                string strPath = string.Empty;
                strPath = Environment.GetEnvironmentVariable("CRESTRON_LOG");

                // Without CRESTRON_LOG the built-in path stays in use.
                if (strPath != null)
                {
                    m_strTraceFilePath = strPath;
                    m_strTraceFilePath += "\\OnlineUpdate.log";
                }
            }
            catch (Exception)
            {
            }
        }

        public static void SetTraceFlags(TraceFlag flag)
        {
            m_flag = flag;
        }

        public static void SetTraceFlags(int iFlag)
        {
            // Keeps only the four known bits, the same as iFlag & 0x0F; for example, 0x36 becomes
            // 0x06, which is Critical and Details.
            m_flag = (TraceFlag)(((iFlag & (int)TraceFlag.Critical) != 0 ? (int)TraceFlag.Critical : 0) |
                                  ((iFlag & (int)TraceFlag.File) != 0 ? (int)TraceFlag.File : 0) |
                                  ((iFlag & (int)TraceFlag.Details) != 0 ? (int)TraceFlag.Details : 0) |
                                  ((iFlag & (int)TraceFlag.Debug) != 0 ? (int)TraceFlag.Debug : 0));
        }

        /// <summary>
        /// Makes sure the log exists and rotates it once it passes 5,000,000 bytes. It returns
        /// false only when a file operation throws; an empty path does nothing and returns true.
        /// </summary>
        private static bool BackupLogFile(string strPath)
        {
            bool bResult = true;
            lock (m_syncObj) //maybe in multiple threads
            {
                FileStream fs = null;
                try
                {
                    if (!string.IsNullOrEmpty(strPath))
                    {
                        if (File.Exists(strPath))
                        {
                            FileInfo fi = new FileInfo(strPath);
                            if (fi.Length > 5000000)
                            {
                                // Drops the last four characters, taken to be ".log", and appends
                                // "bak.log"; for example, OnlineUpdate.log becomes
                                // OnlineUpdatebak.log. Any earlier backup is overwritten.
                                string backupFile = strPath.Substring(0, strPath.Length - 4);
                                //  Backup file should have only one extension
                                backupFile += "bak.log";
                                File.Copy(strPath, backupFile, true);
                                // File.Create cuts the live log to zero bytes after the copy; the
                                // stream is opened only for that and is closed in finally.
                                fs = File.Create(strPath);
                            }
                        }
                        else
                        {
                            fs = File.Create(strPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    string x = e.Message.ToString();
                    string msg = String.Format("Failed to create log file, err={0}", x);
                    bResult = false;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
            return bResult;
        }

        //out put trace to file
        public static void LogFile(string msg)
        {
            // The File flag is required here, so even TraceAlways writes nothing when it is
            // cleared.
            if ((m_flag & TraceFlag.File) != TraceFlag.File)
            {
                return;
            }
            try
            {
                TextWriter tw = null;
                if (string.IsNullOrEmpty(m_strTraceFilePath))
                {
                    return;
                }

                // Rotation runs before this method takes the lock; BackupLogFile takes the same
                // lock itself.
                if (!BackupLogFile(m_strTraceFilePath))
                {
                    return;
                }

                lock (m_syncObj)
                {
                    try
                    {
                        tw = File.AppendText(m_strTraceFilePath);
                        if (tw != null)
                        {
                            // Each entry holds the count, the message and the local time, as in
                            // "12. Streaming socket connected, <time>".
                            tw.WriteLine("{0}. {1}, {2}",
                                         m_iCount++, msg, DateTime.Now.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        string m = e.Message.ToString();
                        string m1 = String.Format("Failed to log DGDownload msg to file, err={0}", m);
                    }
                    finally
                    {
                        if (tw != null)
                        {
                            tw.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        //trace event
        static void OnTraceEvent(string msg, string cat, TraceEventType type)
        {
            // Messages reach the file only when both Critical and File are set.
            if ((m_flag & TraceFlag.Critical) == TraceFlag.Critical)
            {
                LogFile(msg);
            }
        }

        //debug trace
        public static void TraceDetail(string format, params object[] arg)
        {
            try
            {
                if ((m_flag & TraceFlag.Details) == TraceFlag.Details)
                {
                    string msg = String.Format(format, arg);
                    // Detail entries get the managed thread id appended before they are logged.
                    string m1 = String.Format("{0}, ThreadId={1}", msg, Thread.CurrentThread.ManagedThreadId);
                    string m2 = String.Format("{0}. {1}", msg, DateTime.Now.ToString());
                    LogFile(m1);
                }
            }
            catch (Exception)
            {
            }
        }

        //debug trace
        public static void TraceDebug(string format, params object[] arg)
        {
            try
            {
                if ((m_flag & TraceFlag.Debug) == TraceFlag.Debug)
                {
                    string msg = String.Format(format, arg);
                    String m1 = String.Format("{0}, ThreadId={1}", msg, Thread.CurrentThread.ManagedThreadId);
                    String m2 = String.Format("{0}. {1}", msg, DateTime.Now.ToString());
                    LogFile(m1);
                }
            }
            catch (Exception)
            {
            }
        }

        //critical trace
        public static void TraceCritical(string format, params object[] arg)
        {
            try
            {
                if ((m_flag & TraceFlag.Critical) == TraceFlag.Critical)
                {
                    string msg = String.Format(format, arg);
                    String m1 = String.Format("{0}. {1}", msg, DateTime.Now.ToString());
                    // The formatted message is logged without a thread id.
                    LogFile(msg);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void TraceAlways(string format, params object[] arg)
        {
            try
            {
                // No level flag is checked; only the File check in LogFile applies.
                string msg = String.Format(format, arg);
                String m1 = String.Format("{0}. {1}", msg, DateTime.Now.ToString());
                LogFile(msg);
            }
            catch (Exception)
            {
            }
        }
    }
}
