/*
 * Uploads a comment text file and a zipped log file, both named on the command line, to an HTTP
 * URL, and tags both uploads with one newly generated GUID. Main checks the arguments, uploads the
 * comment file synchronously, then starts the log upload asynchronously. It blocks on a shared
 * ManualResetEvent until the completion handler records any error and signals it. The progress
 * handler writes each new percentage to an INI file and to the console. Exit codes are 0 for
 * success, -1 for an upload failure and -2 for bad arguments.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Crestron.Net.Utils;

namespace LogFileUpload
{
    class Program
    {
        /// <summary>
        /// Starts at -1 so that the first progress report, even at 0%, counts as a change and
        /// reaches updateScreen.
        /// </summary>
        private static int m_percentDone = -1;
        private static ManualResetEvent done = new ManualResetEvent(false);
        /// <summary>
        /// Set by the completion handler before it signals done, so Main can read it safely once
        /// WaitOne returns.
        /// </summary>
        private static Exception m_uploadError;

        static int Main(string[] args)
        {
            // The trace log goes to LogFileUpload.log in the folder named by CRESTRON_LOG, and the
            // path is built by plain string concatenation.
            DbgTrace.SetLogFilePath(Environment.GetEnvironmentVariable("CRESTRON_LOG") + "\\" + "LogFileUpload" + ".log", false);
            DbgTrace.TraceAlways("LogFileUpload - Initialize");

            // Check that the appropriate number of arguments have been fed in
            if (args.Length < 3)
            {
                DbgTrace.TraceAlways("Error: not enough command line arguments. Current: " + args.Length);
                return -2;
            }

            // Check that the URL is a HTTP application URL
            string url = args[0];
            if (!url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
            {
                DbgTrace.TraceAlways("Error: incorrect URL format. URL provoded: " + url);
                return -2;
            }

            DbgTrace.TraceAlways("URL being used: " + url);

            // Check the Text "Comment" file
            string commentFile = args[1];
            // Only the file name suffix is checked here, not whether the file exists; a missing
            // file surfaces later as an exception from the upload.
            if (!commentFile.EndsWith(".txt", StringComparison.InvariantCultureIgnoreCase))
            {
                DbgTrace.TraceAlways("Error: incorrect comment file format. Comment File submitted: " + commentFile);
                return -2;
            }

            DbgTrace.TraceAlways("Text filename for comment: " + commentFile);

            // Check the the log file
            string logFile = args[2];
            if (!logFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                DbgTrace.TraceAlways("Error: incorrect zip file format. log file submitted: " + logFile);
                return -2;
            }

            DbgTrace.TraceAlways("Log filename for Log files: " + logFile);
            // Generate a unique ID
            try
            {
                string ID = System.Guid.NewGuid().ToString();
                // Both uploads go to the same URL with the same id query value, for example
                // url?id=<guid>.
                string uploadUrl = url + "?id=" + ID;
                // Upload Comment
                WebClient client = new WebClient();

                client.UploadFile(uploadUrl, commentFile);

                DbgTrace.TraceAlways("Comment file upload complete.");

                // Upload Log

                client.UploadProgressChanged += client_UploadProgressChanged;
                client.UploadFileCompleted += client_UploadFileCompleted;

                DbgTrace.TraceAlways("Log file upload started");
                // The handlers are attached before this call starts the upload, so no progress or
                // completion event is raised before they exist.
                client.UploadFileAsync(new Uri(uploadUrl), logFile);
                done.WaitOne();

                // The async upload reports failure through the event arguments, not by throwing,
                // so this check is the only way that failure reaches the exit code.
                if (m_uploadError != null)
                {
                    DbgTrace.TraceAlways("Error: log file upload failed: " + m_uploadError.Message);
                    client.Dispose();
                    return -1;
                }

                Console.WriteLine("Upload Complete");
                client.Dispose();

                DbgTrace.TraceAlways("Upload of comment file: \"" + commentFile + "\" and log file: \"" + logFile + "\" to \"" + url + "\" successful");

                return 0;
            }
            // Catch the web errors and report them
            catch (WebException ex)
            {
                string err = "Error: WebException: ";

                // A WebException with no response, such as a connection failure, traces nothing
                // and still returns -1. Exceptions of other types are not caught here.
                if (ex.Response != null)
                {
                    var stream = ex.Response.GetResponseStream();

                    if (stream != null)
                        using (StreamReader sr = new StreamReader(stream))
                            err += sr.ReadToEnd();

                    DbgTrace.TraceAlways(err);
                }

                return -1;
            }
        }

        private static void client_UploadFileCompleted(object sender, System.Net.UploadFileCompletedEventArgs e)
        {
            // The error is stored before done.Set so that Main never sees the event signalled
            // while the error is still unrecorded.
            m_uploadError = e.Error;
            done.Set();
            m_percentDone = 0;
            DbgTrace.TraceAlways("Log file upload complete");
        }

        private static void client_UploadProgressChanged(object sender, System.Net.UploadProgressChangedEventArgs e)
        {
            //Check percentage has changed
            if (e.ProgressPercentage != m_percentDone)
            {
                // If so, update GUI
                m_percentDone = e.ProgressPercentage;
                // If the INI write fails, the console progress line is skipped for this report
                // only.
                if (updateScreen(m_percentDone) < 0)
                {
                    return;
                }
            }
            // Write to TTY interface
            Console.Write("\rUploading to Crestron: {0}%  {1} of {2}", e.ProgressPercentage, e.BytesSent, e.TotalBytesToSend);
        }

        private static int updateScreen(int percent)
        {
            try
            {
                int updateValue = percent;

                //Windows Mode and Simpl+ don't support wring values. So write to file instead
                string UpdateFilePath = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
                UpdateFilePath += "\\" + "UtsUpdateScreen.ini";
                // The percentage is stored as text under section DISPLAY, key UpdateCurrent, in
                // UtsUpdateScreen.ini in the folder named by CRESTRON_SETTINGS.
                Crestron.Net.Utils.Win32.PInvoke.WritePrivateProfileString("DISPLAY", "UpdateCurrent", updateValue.ToString(), UpdateFilePath);

                return 0;
            }
            catch (Exception ex)
            {
                // The inner exception's message is reported when there is one, otherwise the
                // exception's own message.
                Crestron.Net.Utils.DbgTrace.TraceAlways("Error during Crestron display update Exception deatils:" + (ex.InnerException ?? ex).Message);
                return -1;
            }
        }
    }
}
