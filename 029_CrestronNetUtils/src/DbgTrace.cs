using System;
using System.IO;
using System.Threading;

namespace Crestron.Net.Utils
{
    /// <summary>
    /// Static logger shared by the whole process. Entries are numbered from m_iCount and appended
    /// to the file at m_strTraceFilePath, and m_flag decides which Trace* calls write anything.
    /// </summary>
    public class DbgTrace
    {
        public const string CRESTRONREMOTEREGKEY = "Software\\Crestron Electronics inc.\\CrestronRemote";
        public const string UTS_LOG_PATH = "e:\\logs";
        internal const string LOGLEVEL_ERROR = "Error";
        internal const string LOGLEVEL_INFORMATION = "Information";
        internal const string LOGLEVEL_VERBOSE = "Verbose";
        /// <summary>
        /// Error traces are written by default. LogMsgToFile also needs the File flag unless a
        /// caller forces the write.
        /// </summary>
        private static TraceFlag m_flag = TraceFlag.Error|TraceFlag.None|TraceFlag.File;
        public static string m_strTraceFilePath = "";
        private static string debugLogFilePath = "";

        private static object m_syncObj = new object();
        /// <summary>
        /// Running entry number. Every numbered entry, buffered or direct, takes the next value,
        /// and ResetLogEntryCount sets it back to 1.
        /// </summary>
        private static int m_iCount = 1;
        private static string m_strLogLevel = LOGLEVEL_ERROR;

        public static string LogLevel
        {
            get
            {
                return m_strLogLevel;
            }
        }

        public static string LogFilePath
        {
            get
            {
                return m_strTraceFilePath;
            }
        }

        private static string logBuffer = "";
        /// <summary>
        /// Flush threshold in characters for AddToBuffer. It stays 1024 until
        /// InitLogBufferSizeSettings reads the registry, which falls back to 4096 when the value is
        /// missing.
        /// </summary>
        private static int m_LogBufferSize = 1024;

        /// <summary>
        /// AddToBuffer flushes once 10 seconds have passed since this time, even if the buffer is
        /// still under the size limit.
        /// </summary>
        private static DateTime m_lastWrite;

        // a session id for a particular instance of a process. Log file should start on with it.
       public static void InitLogSessionHead()
        {
            
            // Starts the 10 second flush window at session start.
            m_lastWrite = DateTime.Now;
            //same as log header if you specify file as a destination
            string strHdr =  "\r\n**************************************************************************************\r\n"  +
                            string.Format("App Starting... {0}\r\n", DateTime.Now.ToString("MM/d/yyyy hh:mm:ss.ffff tt")) +
                            "**************************************************************************************\n";
            
            // The header is forced, so it is written even when the File flag is off. It is also
            // written without the entry number and timestamp prefix.
            LogMsgToFile(strHdr, true, true);
        }

        /// <summary>
        /// Runs when an instance is collected. It ends the shared buffer with a line break and
        /// writes it out.
        /// </summary>
        ~DbgTrace()
        {
            logBuffer += "\r\n";
            FlushToFile();
        }

        /// <summary>
        /// Only stores the path; every later write appends to it. While the path is empty,
        /// LogMsgToFile writes nothing.
        /// </summary>
        public static void SetLogFilePath(string strPath, bool bForce)
        {
            try
            {
                lock (m_syncObj)
                {
                    m_strTraceFilePath = strPath;
                }
            }
            catch (Exception)
            {}
        }

        public static void ResetLogEntryCount()
        {
            lock (m_syncObj)
            {
                m_iCount = 1;
            }
        }

        /// <summary>
        /// Maps an integer level: above 4 turns on everything, 4 is verbose, 2 is information and 1
        /// is error. Any other value (0, 3, negative) leaves the flags unchanged.
        /// </summary>
        public static void SetTraceFlags(int iFlag)
        {
            if (iFlag > 4)
            {
                m_flag = TraceFlag.All|TraceFlag.None;
                return;
            }

            if (iFlag == 4)
                SetTraceFlags(TraceFlag.Verbose);
            else if (iFlag == 2)
                SetTraceFlags(TraceFlag.Information);
            else if (iFlag == 1)
                SetTraceFlags(TraceFlag.Error);
        }

        /// <summary>
        /// Bits are tested from most to least verbose, so a value with several bits set gets the
        /// highest level it contains. The requested value is logged first with TraceAlways,
        /// whatever the current level.
        /// </summary>
        public static void SetTraceFlags(TraceFlag iFlag)
        {
            TraceAlways("DbgTrace SetTraceFlags = {0}", iFlag);

            //keep the API, remove trace to file option
            if ((iFlag & TraceFlag.Verbose) == TraceFlag.Verbose)
            {
                m_flag = TraceFlag.All|TraceFlag.None;
                return;
            }

            if ((iFlag & TraceFlag.Information) == TraceFlag.Information)
            {
                m_flag = TraceFlag.Error|TraceFlag.File|TraceFlag.Information;
                return;
            }

            if ((iFlag & TraceFlag.Error) == TraceFlag.Error)
            {
                m_flag = TraceFlag.Error|TraceFlag.File;
                return;
            }

            if ((iFlag & TraceFlag.None) == TraceFlag.None)
            {
                m_flag = TraceFlag.None;
                return;
            }

            if ((iFlag & TraceFlag.Local) == TraceFlag.Local)
            {
                m_flag = TraceFlag.Local|TraceFlag.None|TraceFlag.Error|TraceFlag.Information;
                return;
            }
        }

        /// <summary>
        /// Rotates the log. A file over 5,000,000 bytes is copied to a sibling whose last four
        /// characters become "bak.log" (trace.log -&gt; tracebak.log) and is then truncated. A
        /// missing file is created. Returns false only if one of these steps throws, and the caller
        /// then skips the write.
        /// </summary>
        private static bool BackupLogFile(string strPath)
        {
            bool bResult = true;

            lock (m_syncObj)
            {
                FileStream fOut = null;
                try
                {
                    if (!string.IsNullOrEmpty(strPath))
                    {
                        // check to see if the file already exists
                        if (File.Exists(strPath))
                        {
                            System.IO.FileInfo fInfo = new System.IO.FileInfo(strPath);
                            if (fInfo.Length > 5000000)
                            {
                                string strBakPath = strPath.Substring(0, strPath.Length - 4);
                                strBakPath = strBakPath + "bak.log";

                                // Overwrites any earlier backup, so only one older generation is
                                // kept.
                                File.Copy(strPath, strBakPath, true);
                                // File.Create truncates the original to zero length. The stream is
                                // closed in the finally block.
                                fOut = File.Create(strPath);
                            }
                        }
                        else
                        {
                            fOut = File.Create(strPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    string error = string.Format ("Failed to create log file, err={0}", e.Message);
                    bResult = false;
                }
                finally
                {
                    if (fOut != null)
                    {
                        fOut.Close();
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Builds a numbered, timestamped entry tagged with the thread id. The buffer is written
        /// out when the new total reaches m_LogBufferSize or 10 seconds have passed since the last
        /// write.
        /// </summary>
        private static void AddToBuffer(string msg, bool bHeader=false)
        {
            if (!bHeader)
            {
                if (logBuffer.Length == 0)
                {
                    msg = "\r\n" + m_iCount++ + ".  " + DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff") + "\t" + msg + ", thread=" + Thread.CurrentThread.ManagedThreadId;
                }
                else
                {
                    msg = "\r\n" + m_iCount++ + ". " + DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff") + "\t" + msg + ", thread=" + Thread.CurrentThread.ManagedThreadId;
                }
            }
            else
            {
                msg = msg;
            }

            int msgLength = msg.Length;
            int totalLen = logBuffer.Length + msgLength;

            TimeSpan ts = DateTime.Now.Subtract(m_lastWrite);
            double sec = ts.TotalSeconds;

            // The message is appended before flushing, so a flush always includes it. Example: a
            // 1000 character buffer plus a 30 character entry gives 1030, which is at least 1024,
            // so both go to the file.
            if (totalLen >= m_LogBufferSize || sec >= 10)
            {
                logBuffer += msg;
                FlushToFile();
            }
            else
            {
                logBuffer += msg;
            }
        }

        /// <summary>
        /// Appends the whole buffer to the trace file. The buffer and m_lastWrite are reset only
        /// after Write returns, so on a failed write (including an empty path) the text stays
        /// buffered for the next flush.
        /// </summary>
        private static void FlushToFile()
        {
            TextWriter twFile = null;

            try
            {
                twFile = File.AppendText(m_strTraceFilePath);
                if (twFile != null)
                {
                    twFile.Write(logBuffer);
                    logBuffer = "";
                    m_lastWrite = DateTime.Now;
                }
            }
            catch (Exception e)
            {
                string error = string.Format("Failed to log buffer to file, err={0}", e.Message.ToString());
            }
            finally
            {
                if (twFile != null)
                {
                    twFile.Close();
                }
            }
        }

        public static void ClientFlush()
        {
            TraceAlways("Client flush function called");
            FlushToFile();
        }

        // writes to/creates debugLog.txt
        public static void debugLogger(string msg)
        {
            TextWriter twFile = null;

            try
            {
                twFile = File.AppendText(debugLogFilePath);
                if (twFile != null)
                {
                    msg = DateTime.Now.ToString("MM/d/yyyy hh:mm:ss.ffff tt") + "      " + msg;
                    twFile.WriteLine(msg);
                    m_lastWrite = DateTime.Now;
                }
            }
            catch (Exception e)
            {
                string error = e.Message.ToString();
            }
            finally
            {
                if (twFile != null)
                {
                    twFile.Close();
                }
            }
        }

        /// <summary>
        /// Order matters. Check the flag or force, then the path, then rotate, then flush any
        /// pending buffer, then append this line, so buffered entries land in the file before it.
        /// All errors are swallowed.
        /// </summary>
        private static void LogMsgToFile(string msg, bool bForce=false, bool bHeader=false)
        {
            if (((m_flag & TraceFlag.File) != TraceFlag.File) && !bForce)
                return;

            try
            {
                // return immediately if no
                if (string.IsNullOrEmpty(m_strTraceFilePath))
                    return;

                if (!BackupLogFile(m_strTraceFilePath))
                    return;

                lock (m_syncObj)
                {
                    TextWriter twFile = null;
                    try
                    {
                        if (logBuffer.Length > 0)
                        {
                            // Ends the buffered text with a line break so the next entry starts on
                            // its own line.
                            logBuffer += "\r\n";
                            FlushToFile();
                        }

                        twFile = File.AppendText(m_strTraceFilePath);
                        if (twFile != null)
                        {
                            // Placeholder {3} (thread id) comes before {2} (message), giving "n.
                            // time \t ThreadID=id \t msg".
                            if (!bHeader)
                                twFile.WriteLine("{0}. {1} \t ThreadID={3} \t {2} ", m_iCount++, (DateTime.Now).ToString("MM/d/yyyy HH:mm:ss.ffff"), msg, Thread.CurrentThread.ManagedThreadId);
                            else
                                twFile.WriteLine(msg);
                        }
                    }
                    catch (Exception e)
                    {
                        string error = string.Format("Failed to log msg to file, err={0}", e.Message.ToString());
                    }
                    finally
                    {
                        if (twFile != null)
                            twFile.Close();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Formatting happens only after the level check, so disabled levels cost no string.Format.
        /// A bad format string throws FormatException, which is swallowed here.
        /// </summary>
        public static void TraceInformation(string format, params object[] arg)
        {
            try
            {
                // check the flag first
                if ((m_flag & TraceFlag.Information) != TraceFlag.Information)
                {
                    return;
                }

                // start to output, since we know the flag is set already
                string msg = string.Format(format, arg);
                LogMsgToFile(msg);
            }
            catch (Exception)
            {}
        }

        public static void TraceVerbose(string format, params object[] arg)
        {
            try
            {
                // skip trace if not set
                if ((m_flag & TraceFlag.Verbose) != TraceFlag.Verbose)
                {
                    return;
                }

                // start to output, since we know the flag is set already
                string msg = string.Format(format, arg);
                LogMsgToFile(msg);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// If formatting fails, the failure is reported once through a fixed, valid format string,
        /// so the recursion stops after one call.
        /// </summary>
        public static void TraceError(string format, params object[] arg)
        {
            try
            {
                // skip trace if not set
                if ((m_flag & TraceFlag.Error) != TraceFlag.Error)
                {
                    return;
                }

                // start to output, since we know the flag is set already
                string msg = string.Format(format, arg);
                LogMsgToFile(msg);
            }
            catch (Exception ex)
            {
                TraceError("Exception Error= {0}", ex.ToString());;
            }
        }

        /// <summary>
        /// Ignores the level flags and forces the write, even when the File flag is off.
        /// </summary>
        public static void TraceAlways(string format, params object[] arg)
        {
            try
            {
                string msg = string.Format(format, arg);
                LogMsgToFile(msg, true);

            }
            catch (Exception ex)
            {
                TraceError("Exception Error= {0}", ex.ToString());;
            }
        }

        //Avoid using format for speed concern
        public static void TraceAlwaysJson(string msg)
        {
            try
            {
                LogMsgToFile(msg, true);
            }
            catch (Exception ex)
            {
                TraceError("Exception Error= {0}", ex.ToString()); ;
            }
        }

        /// <summary>
        /// Checks the Local flag and formats the message, but writes it nowhere.
        /// </summary>
        public static void TraceLocal(string format, params object[] arg)
        {
            try
            {
                // skip trace if not set
                if ((m_flag & TraceFlag.Local) != TraceFlag.Local)
                {
                    return;
                }

                // start to output, since we know the flag is set already
                string msg = string.Format(format, arg);
                //format and ignore, used to debug on local host
                
            }
            catch (Exception ex)
            {
                TraceError("Exception Error= {0}", ex.ToString());;
            }
        }

        /// <summary>
        /// Calls are removed from builds without DEBUG, along with the evaluation of their
        /// arguments.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void TraceToDebugger(string msg)
        {
            //just to avoid compiler warning
            string result = string.Format("{0}. thread={1}, time={2}", msg, Thread.CurrentThread.ManagedThreadId, DateTime.Now.ToString("MM/d/yyyy hh:mm:ss.ffff tt"));
        }

        // registry key and value name should be relative path from local machine
        // for example: string subkeyName = "Software\\Crestron Electronics inc.\\CrestronRemote";
        //
        //              string loglevelValueName = "TraceRemoteMouseLogLevel";
        //
        public static void InitLogLevelSettings(string strSubkeyName, string strValueName)
        {
            Microsoft.Win32.RegistryKey key = null;

            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strSubkeyName);
                if (key != null)
                {
                    // Falls back to "Error" when the value is missing. A value that is not a
                    // string becomes null, matches none of the names below and leaves the flags as
                    // they were.
                    m_strLogLevel = key.GetValue(strValueName, LOGLEVEL_ERROR) as string;

                    // Comparison ignores case. Unrecognized text changes neither the flags nor
                    // anything except LogLevel.
                    if (String.Compare(m_strLogLevel, LOGLEVEL_ERROR, true) == 0)
                    {
                        SetTraceFlags(TraceFlag.Error);
                    }
                    else if (String.Compare(m_strLogLevel, LOGLEVEL_INFORMATION, true) == 0)
                    {
                        SetTraceFlags(TraceFlag.Information);
                    }
                    else if (String.Compare(m_strLogLevel, LOGLEVEL_VERBOSE, true) == 0)
                    {
                        SetTraceFlags(TraceFlag.Verbose);
                    }

                    key.Close();
                }
            }
            catch (Exception e)
            {
                TraceError("Exception on UpdateLyncClient, Error = {0}", e.ToString());
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public static void InitLogBufferSizeSettings()
        {
            Microsoft.Win32.RegistryKey key = null;

            try
            {
                // Reads from the ImageSettings key under HKEY_LOCAL_MACHINE.
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Crestron Electronics inc.\\ImageSettings\\");
                if (key != null)
                {
                    // The cast works only for a DWORD value. Any other type throws, is caught, and
                    // the buffer size stays unchanged.
                    m_LogBufferSize = (int)key.GetValue("LogBufferSize", 4096);
                }
            }
            catch (Exception e)
            {
                TraceError("Exception on UpdateLyncClient, Error = {0}", e.ToString());
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }
    }
}
