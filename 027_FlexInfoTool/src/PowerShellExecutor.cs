using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Timers;
using System.Windows;

namespace FlexInfoTool
{
    /// <summary>
    /// Runs PowerShell in process, or remotely over WinRM. Most methods report failures through
    /// PsError instead of throwing.
    /// </summary>
    public class PowerShellExecutor
    {
        public event EventHandler<PsErrorEventArgs> PsError;

        private GlobalVars GV = GlobalVars.Instance;

        /// <summary>
        /// Password is copied into the SecureString one character at a time. A null Password throws
        /// at ToCharArray.
        /// </summary>
        public static PSCredential SetCredential(string Username, string Password)
        {
            var secureString = new System.Security.SecureString();
            foreach (var c in Password.ToCharArray())
            {
                secureString.AppendChar(c);
            }
            return new PSCredential(Username, secureString);
        }

        /// <summary>
        /// Opens a WSMan runspace on ComputerName with the given credential. Exceptions from Open
        /// or Invoke are not caught and reach the caller.
        /// </summary>
        public Collection<PSObject> GetPSResults(string ComputerName, string PsScript, PSCredential Credential, bool throwErrors = true)
        {
            var results = new Collection<PSObject>();

            var connectionInfo = new WSManConnectionInfo();
            connectionInfo.ComputerName = ComputerName;
            connectionInfo.Credential = Credential;

            using (var runspace = RunspaceFactory.CreateRunspace(connectionInfo))
            {
                runspace.Open();

                using (var powershell = PowerShell.Create())
                {
                    powershell.Runspace = runspace;

                    powershell.AddScript(PsScript);

                    results = powershell.Invoke();

                    // Only the first error record is reported, and the results are still returned
                    // even if they are partial.
                    if (throwErrors && powershell.HadErrors)
                    {
                        PsErrorEventArgs e = new PsErrorEventArgs();
                        e.Message = powershell.Streams.Error.ElementAt(0).Exception.Message;
                        PsErrorEvent(e);
                    }
                }
                runspace.Close();
            }
            return results;
        }

        /// <summary>
        /// Error records are never reported here. When elevated, the Get-ExecutionPolicy in the
        /// prefix makes the policy name (e.g. "Bypass") the first returned line.
        /// </summary>
        public List<string> PSExecute_ReturnList(string Script, bool ElevatePermissions)
        {
            // Create the PowerShell object
            using (var ps = PowerShell.Create())
            {
                if (ElevatePermissions)
                {
                    // Process scripts that need admin permissions
                    string RunTimeScript = "Set-ExecutionPolicy -Scope Process -ExecutionPolicy Bypass; Get-ExecutionPolicy; " + Script;
                    // -Scope Process changes the policy only for the current process, not the user
                    // or machine setting.
                    ps.AddScript(RunTimeScript);
                }
                else
                {
                    ps.AddScript(Script);
                }                

                // Execute it
                Collection<PSObject> psOutput = ps.Invoke();
                var errorCount = ps.Streams.Error.Count;

                // Create a list to store all the output lines
                List<string> ReturnData = new List<string>();

                // Add each output line to the list
                foreach (PSObject outputItem in psOutput)
                {
                    // Null pipeline items are skipped, so the list can be shorter than the raw
                    // output.
                    if (outputItem != null)
                    {
                        ReturnData.Add(outputItem.ToString());
                    }
                }

                // Return the final list of formatted lines
                return ReturnData;
            }
        }

        /// <summary>
        /// Returns only the last non-null output line. Empty is returned both when there is no
        /// output and after an exception, so callers cannot tell these apart.
        /// </summary>
        public string ExecuteSynchronously(string Script, bool ElevatePermissions)
        {
            try
            {
                // Create the PowerShell object
                using (var ps = PowerShell.Create())
                {
                    if (ElevatePermissions)
                    {
                        // Process scripts that need admin permissions
                        string RunTimeScript = "Set-ExecutionPolicy -Scope Process -ExecutionPolicy Bypass; " + Script;
                        ps.AddScript(RunTimeScript);
                    }
                    else
                    {
                        ps.AddScript(Script);
                    }

                    // Execute it
                    Collection<PSObject> psOutput = ps.Invoke();

                    // Error checking
                    if (ps.Streams.Error.Count > 0)
                    {
                        // A non-terminating error does not stop output. Only the first error is
                        // reported, and the last line is still returned.
                        PsErrorEventArgs e = new PsErrorEventArgs();
                        e.Message = ps.Streams.Error[0].ToString();
                        PsErrorEvent(e);
                    }

                    // Create a string to store the output
                    string ReturnData = string.Empty;

                    // Keep the last non-null output line
                    foreach (PSObject outputItem in psOutput)
                    {
                        if (outputItem != null)
                        {
                            ReturnData = outputItem.ToString();
                        }
                    }

                    // Return the last output line
                    return ReturnData;
                }

            }
            catch (Exception ex)
            {
                PsErrorEventArgs e = new PsErrorEventArgs();
                e.Message = ex.Message;
                PsErrorEvent(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null after any exception and whenever any error record was written, so callers
        /// must check for null.
        /// </summary>
        public Collection<PSObject> ExecuteSynchronously_PsObject(string Script, bool ElevatePermissions)
        {            
            try
            {
                Collection<PSObject> ps_results = null;
                
                // Create the PowerShell object
                using (var ps = PowerShell.Create())
                {
                    if (ElevatePermissions)
                    {
                        // Process scripts that need admin permissions
                        string RunTimeScript = "Set-ExecutionPolicy -Scope Process -ExecutionPolicy Bypass; " + Script;
                        ps.AddScript(RunTimeScript);
                    }
                    else
                    {
                        ps.AddScript(Script);
                    }

                    // Execute it
                    ps_results = ps.Invoke();

                    // Error checking
                    if (ps.Streams.Error.Count > 0)
                    {
                        PsErrorEventArgs e = new PsErrorEventArgs();
                        e.Message = ps.Streams.Error[0].ToString();
                        PsErrorEvent(e);
                        // Output is discarded even when it exists: one non-terminating error makes
                        // the whole result null.
                        ps_results = null;
                    }
                }                    

                // Return the results
                return ps_results;
            }
            catch (Exception ex)
            {
                PsErrorEventArgs e = new PsErrorEventArgs();
                e.Message = ex.Message;
                PsErrorEvent(e);
                return null;
            }
        }

        /// <summary>
        /// Runs a single command by name. An empty ParamItem adds no parameters at all, including
        /// ErrorAction. Returns the last non-null output object, or null. Exceptions are not
        /// caught.
        /// </summary>
        public PSObject ExecuteSynchronously(string Command, string ParamItem, string ParamValue)
        {
            using (var ps = PowerShell.Create())
            {
                ps.AddCommand(Command);

                if (ParamItem != String.Empty)
                {
                    // ErrorAction SilentlyContinue is only attached when a parameter is given.
                    ps.AddParameter(ParamItem, ParamValue).AddParameter("ErrorAction", "SilentlyContinue");
                }

                // invoke execution on the pipeline (collecting output)
                Collection<PSObject> PSOutput = ps.Invoke();

                if (ps.Streams.Error.Count > 0)
                {
                    PsErrorEventArgs e = new PsErrorEventArgs();
                    e.Message = ps.Streams.Error[0].ToString();
                    PsErrorEvent(e);
                }

                // loop through each output object item
                PSObject obj = null;
                foreach (PSObject outputItem in PSOutput)
                {
                    // if null object was dumped to the pipeline during the script then a null
                    // object may be present here. check for null to prevent potential NRE.
                    if (outputItem != null)
                    {
                        obj = outputItem;
                    }
                }
                return obj;
            }
        }        

        /// <summary>
        /// As in the other methods, elevation here sets Bypass at Process scope only, which does
        /// not outlast this process. Errors are not reported. If the script writes nothing, the
        /// returned object is the Get-ExecutionPolicy result.
        /// </summary>
        public PSObject ExecuteSynchronously_Script(string Script, bool ElevatePermissions)
        {
            using (var ps = PowerShell.Create())
            {
                if (ElevatePermissions)
                {
                    string RunTimeScript = "Set-ExecutionPolicy -Scope Process -ExecutionPolicy Bypass; Get-ExecutionPolicy; " + Script;
                    ps.AddScript(RunTimeScript);
                }
                else
                {
                    ps.AddScript(Script);
                }

                // invoke execution on the pipeline (collecting output)
                Collection<PSObject> PSOutput = ps.Invoke();
                var errorCount = ps.Streams.Error.Count;

                // loop through each output object item
                PSObject obj = null;
                foreach (PSObject outputItem in PSOutput)
                {
                    // if null object was dumped to the pipeline during the script then a null
                    // object may be present here. check for null to prevent potential NRE.
                    if (outputItem != null)
                    {
                        obj = outputItem;
                    }
                }
                return obj;
            }
        }

        /// <summary>
        /// Starts the script without waiting for it to finish, then polls for about ten seconds.
        /// The PowerShell object is disposed when the script ends, so a script still running on
        /// return goes on.
        /// </summary>
        public bool ExecuteAsynchronously_NoValue(string Script, bool ElevatePermissions = true)
        {
            var ps = PowerShell.Create();
            {
                if (ElevatePermissions)
                {
                    string RunTimeScript = "Set-ExecutionPolicy -Scope Process -ExecutionPolicy Bypass; " + Script;
                    ps.AddScript(RunTimeScript);
                }
                else
                {
                    ps.AddScript(Script);
                }

                    //add an event handler when the output stream receives data
                    PSDataCollection<PSObject>outputCollection = new PSDataCollection<PSObject>();
                outputCollection.DataAdded += new EventHandler<DataAddedEventArgs>(outputCollection_DataAdded);

                //add an event handler when the error stream receives any errors
                ps.Streams.Error.DataAdded += new EventHandler<DataAddedEventArgs>(Error_DataAdded);

                //invoke execution - this is done using the asynchronous BeginInvoke() method,
                //passing it the output collection object that will receive any pipeline output objects
                IAsyncResult result = ps.BeginInvoke<PSObject, PSObject>(null, outputCollection);
                ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, (state, timedOut) => ps.Dispose(), null, -1, true);

                //wait until execution has completed, at most about ten seconds
                int i = 0;
                // Checks once per second and gives up after the tenth sleep, so a script running
                // longer than about 10 s is not waited for.
                while (result.IsCompleted == false)
                {
                    Thread.Sleep(1000);
                    i = i + 1;
                    if (i == 10) // Exit loop before infinity
                        break;
                }

                // True is returned whether the script finished, failed or was still running.
                return true;
            }
        }

        void outputCollection_DataAdded(object sender, DataAddedEventArgs e)
        {
        }

        void Error_DataAdded(object sender, DataAddedEventArgs e)
        {
        }

        /// <summary>
        /// Raised synchronously on the calling thread. With no subscriber, the error is dropped.
        /// </summary>
        protected virtual void PsErrorEvent(PsErrorEventArgs e)
        {
            EventHandler<PsErrorEventArgs> handler = PsError;
            handler?.Invoke(this, e);
        }
    }

    public class PsErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
