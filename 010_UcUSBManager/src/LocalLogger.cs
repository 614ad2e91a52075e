/*
 * Appends numbered, timestamped lines to a log file and echoes them to the console. Before each
 * write, FileSizeCheck creates the file when it is missing, or copies it to a backup and truncates
 * it once it passes the size limit. The text is then appended under a lock. The line counter, the
 * lock and the process id are static, so every LocalLogger in the process shares one numbering
 * sequence and one lock, even when they write to different files.
 */
using System;
using System.IO;
using System.Diagnostics;


namespace UcUSBManager
{
    class LocalLogger
    {
        #region Members

        public string SFileName
        {
            get { return _sFileName; }
            set { _sFileName = value; }
        }
        public string SPath
        {
            get { return _sPath; }
            set { _sPath = value; }
        }
        public string Stag
        {
            get { return _stag; }
            set { _stag = value; }
        }
        public int SMaxFileSize
        {
            get { return _sMaxFileSize; }
            set { _sMaxFileSize = value; }
        }

        public string SFullPathFilename
        {
            get { return _sFullPathFilename; }
            set { _sFullPathFilename = value; }

        }
        #endregion
        #region privateMembers
        private string _sFileName = string.Empty;
        private string _sPath = string.Empty;
        private string _stag = string.Empty;
        private string _sFullPathFilename = string.Empty;
        /// <summary>
        /// Default limit in bytes (5,120,000), kept when the three-argument constructor is used.
        /// </summary>
        private int _sMaxFileSize = 5120 * 1000;
        private static object WriteLogger = new object();
        /// <summary>
        /// Starts at 1 for the whole process, so only whichever logger writes the first line writes
        /// the banner.
        /// </summary>
        private static int m_iCount = 1;
        private static string Pid = string.Empty;
        #endregion
        #region Constructor
        public LocalLogger(string sFilename, string sPath, string stag)
        {
            try
            {
                SFileName = "UCServiceAgent_" + sFilename;
                SPath = sPath;
                Stag = stag;
                // sPath is joined with a backslash: USBDeviceWatcher.log in folder logs becomes
                // logs\UCServiceAgent_USBDeviceWatcher.log.
                SFullPathFilename = sPath + "\\" + "UCServiceAgent_" + sFilename;
                Pid = Process.GetCurrentProcess().Id.ToString();
            }
            catch (Exception)
            {
            }
        }
        public LocalLogger(string sFilename, string sPath, string stag, int fileSize)
        {
            try
            {
                SFileName = "UCServiceAgent_" + sFilename;
                SPath = sPath;
                Stag = stag;
                // fileSize is taken as kilobytes and stored in bytes.
                SMaxFileSize = fileSize * 1024;
                SFullPathFilename = sPath + "\\" + "UCServiceAgent_" + sFilename;
                Pid = Process.GetCurrentProcess().Id.ToString();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region LoggerMethods
        public void WriteToLog(string threadID, string text)
        {
            string tag = string.Empty;
            if (Stag != string.Empty)
            {
                tag = " [" + Stag + "]";
            }
            try
            {
                // When the size check fails, the line is dropped from both the file and the
                // console.
                if (!FileSizeCheck(SFileName))
                {
                    return;
                }
                lock (WriteLogger)
                {
                    if (m_iCount == 1)
                    {
                        // Process-wide banner written once, before the first numbered line.
                        File.AppendAllText(SFullPathFilename, " *****\t" + DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff") + " *****\r\n");
                        Console.Write(" *****\t" + DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff") + " *****\r\n");
                    }

                    File.AppendAllText(SFullPathFilename, (m_iCount).ToString() + ".\t");
                    File.AppendAllText(SFullPathFilename, DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff"));
                    File.AppendAllText(SFullPathFilename, "\t[PID-" + Pid + "]\t[TID-" + threadID + "]");
                    Console.Write((m_iCount).ToString() + ".\t");
                    Console.Write(DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff"));
                    // Incremented inside the lock so two threads never get the same line number.
                    m_iCount++;
                    File.AppendAllText(SFullPathFilename, tag);
                    File.AppendAllText(SFullPathFilename, text + "\r\n");
                    Console.Write(tag);
                    Console.Write(text + "\r\n");
                }

            }
            catch (Exception)
            {
            }
        }
        public void WriteToLog(string threadID, string format, params object[] arg)
        {
            try
            {
                // A format string that does not match its arguments throws here and ends up in the
                // catch.
                string text = string.Format(format, arg);
                WriteToLog(threadID, text);

            }
            catch (Exception e)
            {
                WriteToLog("[WriteToLog][String format, params object[] arg]E xception Error= {0}", e.ToString());
            }
        }
        /// <summary>
        /// Returns false only when inspecting, copying or creating the file throws. An empty
        /// strPath skips every check and returns true.
        /// </summary>
        private bool FileSizeCheck(string strPath)
        {
            bool bLogFile = true;
            lock (WriteLogger)
            {
                FileStream fsFileStream = null;
                try
                {
                    if (!String.IsNullOrEmpty(strPath))
                    {
                        if (File.Exists(SFullPathFilename))
                        {
                            FileInfo fifileInfo = new FileInfo(SFullPathFilename);
                            if (fifileInfo.Length > _sMaxFileSize)
                            {
                                // Drops the last four characters (.log for the names built here),
                                // so UCServiceAgent_USBDeviceWatcher.log backs up to
                                // UCServiceAgent_USBDeviceWatcherbak.log in SPath, overwriting any
                                // earlier backup.
                                String strBakFileName = strPath.Substring(0, strPath.Length - 4);
                                strBakFileName += "bak.log";
                                File.Copy(SFullPathFilename, SPath + "\\" + strBakFileName, true);
                                // File.Create truncates the live log to zero bytes after the copy;
                                // the finally block closes the stream.
                                fsFileStream = File.Create(SFullPathFilename);
                            }
                        }
                        else
                        {
                            fsFileStream = File.Create(SFullPathFilename);
                        }

                    }
                }
                catch (Exception e)
                {
                    string err = string.Format("Failed to create log file, err={0}", e.Message);
                    bLogFile = false;
                }
                finally
                {
                    if (fsFileStream != null)
                    {
                        fsFileStream.Close();
                    }
                }
            }
            return bLogFile;
        }
        #endregion
        #region SetupMethods


        #endregion
    }
}
