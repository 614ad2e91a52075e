/*
 * Launches an external program hidden, with its standard input and output redirected, and waits
 * for it to exit. Any exception from the launch becomes a CmdError event carrying the message, so
 * it does not escape to the caller. StartCrestronCommand passes arguments on the command line and
 * discards the output. The two StartCommandProcess overloads return all the text the program wrote
 * to standard output, and one of them feeds its argument to the program through standard input.
 */
using System;
using System.Diagnostics;

namespace FlexInfoTool
{
    public class CommandProcess
    {
        public void StartCrestronCommand(string filename, string arguments)
        {
            var prc = new Process();
            try
            {
                // The handler is attached before Start so that it is in place for the whole life
                // of the process.
                prc.ErrorDataReceived += Prc_ErrorDataReceived;
                prc.StartInfo.FileName = filename;
                prc.StartInfo.RedirectStandardInput = true;
                prc.StartInfo.RedirectStandardOutput = true;
                prc.StartInfo.CreateNoWindow = true;
                prc.StartInfo.UseShellExecute = false;
                prc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                prc.StartInfo.Arguments = arguments;
                prc.StartInfo.Verb = "runas";
                prc.Start();
                // Closing standard input tells the child that no more input is coming, so a
                // program that reads stdin finishes instead of waiting.
                prc.StandardInput.Flush();
                prc.StandardInput.Close();
                // The output is read to the end before WaitForExit and then discarded. Waiting
                // first could stall if the child fills the output pipe and blocks.
                prc.StandardOutput.ReadToEnd();
                prc.WaitForExit();
            }
            catch (Exception ex)
            {
                CmdErrorEvent(new CmdErrorEventArgs() { Message = ex.Message });
            }

        }

        /// <summary>
        /// Returns the program's full standard output, or an empty string after raising CmdError if
        /// starting or reading fails.
        /// </summary>
        public string StartCommandProcess(string filename)
        {
            var prc = new Process();
            try
            {
                prc.ErrorDataReceived += Prc_ErrorDataReceived;
                prc.StartInfo.FileName = filename;
                prc.StartInfo.RedirectStandardInput = true;
                prc.StartInfo.RedirectStandardOutput = true;
                prc.StartInfo.CreateNoWindow = true;
                prc.StartInfo.UseShellExecute = false;
                prc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                prc.StartInfo.Verb = "runas";
                prc.Start();
                prc.StandardInput.Flush();
                prc.StandardInput.Close();
                var output = prc.StandardOutput.ReadToEnd();
                prc.WaitForExit();
                return output;
            }
            catch (Exception ex)
            {
                CmdErrorEvent(new CmdErrorEventArgs() { Message = ex.Message });
                return string.Empty;
            }

        }
        public string StartCommandProcess(string filename, string arguments)
        {
            var prc = new Process();
            try
            {
                prc.ErrorDataReceived += Prc_ErrorDataReceived;
                prc.StartInfo.FileName = filename;
                prc.StartInfo.RedirectStandardInput = true;
                prc.StartInfo.RedirectStandardOutput = true;
                prc.StartInfo.CreateNoWindow = true;
                prc.StartInfo.UseShellExecute = false;
                prc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                prc.StartInfo.Verb = "runas";
                prc.Start();
                // The arguments are written as a line of standard input, not passed on the command
                // line. This suits a program such as a command shell that reads commands from its
                // input.
                prc.StandardInput.WriteLine(arguments);
                prc.StandardInput.Flush();
                prc.StandardInput.Close();
                var output = prc.StandardOutput.ReadToEnd();
                prc.WaitForExit();
                return output;
            }
            catch (Exception ex)
            {
                CmdErrorEvent(new CmdErrorEventArgs() { Message = ex.Message });
                return string.Empty;
            }

        }
        /// <summary>
        /// Forwards a line from the error stream as a CmdError whose Message is that line. Data is
        /// null at the end of the stream, so Message can be null.
        /// </summary>
        private void Prc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            var x = new CmdErrorEventArgs();
            x.Message = e.Data;
            CmdErrorEvent(x);
        }

        // Handle Event and pass relevant event data to subscribers.
        protected virtual void CmdErrorEvent(CmdErrorEventArgs e)
        {
            CmdError?.Invoke(this, e);
        }

        // Declare the event using EventHandler<T>
        public event EventHandler<CmdErrorEventArgs> CmdError;
    }
    /// <summary>
    /// Carries one text message, either an exception's message or a line from the error stream.
    /// </summary>
    public class CmdErrorEventArgs
    {
        public string Message { get; set; }
    }
}
