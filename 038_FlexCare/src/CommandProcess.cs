/*
 * Runs an external program with a hidden window and redirected standard input and output, and
 * blocks until it exits. Three entry points share the same setup: one passes arguments on the
 * command line and discards the output, one runs with no arguments and returns the output, and one
 * writes a line to the child's input before returning the output. Error data events are wrapped as
 * CmdError events carrying the message text and are raised through the overridable CmdErrorEvent.
 */
using System;
using System.Diagnostics;

namespace FlexCare
{
    public class CommandProcess
    {
        /// <summary>
        /// Arguments go on the command line. Standard output is drained only so the child cannot
        /// block on a full pipe, and its text is thrown away.
        /// </summary>
        public void StartCrestronCommand(string filename, string arguments)
        {

            Process prc = new Process();
            prc.ErrorDataReceived += new DataReceivedEventHandler(this.Prc_ErrorDataReceived);
            prc.StartInfo.FileName = filename;
            prc.StartInfo.RedirectStandardInput = true;
            prc.StartInfo.RedirectStandardOutput = true;
            prc.StartInfo.CreateNoWindow = true;
            prc.StartInfo.UseShellExecute = false;
            prc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            prc.StartInfo.Arguments = arguments;
            prc.StartInfo.Verb = "runas";
            // Start throws if the program cannot be launched. Nothing here catches that exception,
            // so it reaches the caller.
            prc.Start();

            prc.StandardInput.Flush();
            // Closing input gives the child end-of-input, so a program that reads its input does
            // not wait forever.
            prc.StandardInput.Close();
            // Output is read to the end before WaitForExit. Waiting first could hang once the
            // child fills the output pipe buffer.
            prc.StandardOutput.ReadToEnd();
            prc.WaitForExit();
        }

        /// <summary>
        /// Same sequence with no arguments, returning everything the program wrote to standard
        /// output.
        /// </summary>
        public string StartCommandProcess(string filename)
        {
            Process prc = new Process();
            prc.ErrorDataReceived += new DataReceivedEventHandler(this.Prc_ErrorDataReceived);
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
            string outputResult = prc.StandardOutput.ReadToEnd();
            prc.WaitForExit();
            return outputResult;
        }

        public string StartCommandProcess(string filename, string arguments)
        {
            Process prc = new Process();
            prc.ErrorDataReceived += new DataReceivedEventHandler(this.Prc_ErrorDataReceived);
            prc.StartInfo.FileName = filename;
            prc.StartInfo.RedirectStandardInput = true;
            prc.StartInfo.RedirectStandardOutput = true;
            prc.StartInfo.CreateNoWindow = true;
            prc.StartInfo.UseShellExecute = false;
            prc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            prc.StartInfo.Verb = "runas";

            prc.Start();
            // The text is not placed on the command line. It is written as one line, with a
            // trailing newline, to the child's standard input.
            prc.StandardInput.WriteLine(arguments);
            prc.StandardInput.Flush();
            prc.StandardInput.Close();
            string outputResult = prc.StandardOutput.ReadToEnd();
            prc.WaitForExit();

            return outputResult;
        }


        /// <summary>
        /// e.Data is null when the stream ends, so a handler can receive a null Message.
        /// </summary>
        private void Prc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            CmdErrorEventArgs args = new CmdErrorEventArgs();
            args.Message = e.Data;
            CmdErrorEvent(args);
        }


        protected virtual void CmdErrorEvent(CmdErrorEventArgs e)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            EventHandler<CmdErrorEventArgs> handler = CmdError;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event System.EventHandler<CmdErrorEventArgs> CmdError;
    }

    public class CmdErrorEventArgs
    {
        public string Message { get; set; }
    }
}
