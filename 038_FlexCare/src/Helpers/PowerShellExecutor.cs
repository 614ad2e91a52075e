/*
 * Runs PowerShell scripts and commands and reports failures through the PsError event, with the
 * message of the first error record or of a caught exception. GetPSResults opens a WSMan runspace
 * on a named computer with a credential; every other method uses PowerShell.Create() without
 * setting a runspace. The synchronous methods call Invoke and reduce the output to a string list,
 * the last non-null item, or the raw collection. The two asynchronous methods start BeginInvoke
 * and poll for a bounded time. With ElevatePermissions, the script gets a process-scope
 * execution-policy Bypass prefix, and some variants also output Get-ExecutionPolicy first.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Principal;
using System.Security;
using System.Windows;

namespace FlexCare.Helpers
{
    public class PowerShellExecutor
    {
        /// <summary>
        /// Copies each character of Password into a SecureString for the PSCredential. Password
        /// must not be null.
        /// </summary>
        public static PSCredential SetCredential(string Username, string Password)
        {
            var secureString = new SecureString();
            foreach (char c in Password.ToCharArray())
            {
                secureString.AppendChar(c);
            }
            return new PSCredential(Username, secureString);
        }

        /// <summary>
        /// The runspace is opened synchronously, so connection or authentication failures reach the
        /// caller as exceptions. With throwErrors false, records in the script's error stream are
        /// not reported at all, and the results are still returned.
        /// </summary>
        public Collection<PSObject> GetPSResults(string ComputerName, string PsScript, PSCredential Credential, bool throwErrors = true)
        {
            Collection<PSObject> results = new Collection<PSObject>();

            var wsmanConnectionInfo = new WSManConnectionInfo
            {
                ComputerName = ComputerName,
                Credential = Credential
            };

            using (Runspace remoteRunspace = RunspaceFactory.CreateRunspace(wsmanConnectionInfo))
            {
                remoteRunspace.Open();

                using (var powerShellInstance = PowerShell.Create())
                {
                    powerShellInstance.Runspace = remoteRunspace;
                    powerShellInstance.AddScript(PsScript);
                    results = powerShellInstance.Invoke();
                    if (throwErrors)
                    {
                        if (powerShellInstance.HadErrors)
                        {
                            var args = new PsErrorEventArgs();
                            // Only the first error record's exception message is reported, and it
                            // is raised through the event rather than thrown, so the results below
                            // are still returned.
                            args.Message = powerShellInstance.Streams.Error.ElementAt(0).Exception.Message;
                            PsErrorEvent(args);
                        }
                    }
                }
                // Closes the remote session before the using block disposes the runspace.
                remoteRunspace.Close();
            }
            return results;
        }

        /// <summary>
        /// The elevated form also runs Get-ExecutionPolicy, so the list starts with that result
        /// before the script's own output. Error-stream records are not reported. Null items are
        /// skipped, and the rest become strings through ToString.
        /// </summary>
        public List<string> PSExecute_ReturnList(string Script, bool ElevatePermissions)
        {
            using (var powerShellInstance = PowerShell.Create())
            {
                if (ElevatePermissions)
                {
                    string sc = "Set-ExecutionPolicy -Scope Process -ExecutionPolicy Bypass; Get-ExecutionPolicy; " + Script;
                    powerShellInstance.AddScript(sc);
                }
                else
                {
                    powerShellInstance.AddScript(Script);
                }

                Collection<PSObject> results = powerShellInstance.Invoke();

                List<string> ReturnList = new List<string>();

                foreach (PSObject item in results)
                {
                    if (item != null)
                    {
                        ReturnList.Add(item.ToString());
                    }
                }

                return ReturnList;
            }
        }

        /// <summary>
        /// Returns only the last non-null output item as text, or "" when there is none.
        /// Error-stream records raise PsError, but the output is still returned. An exception
        /// raises PsError with its message and returns string.Empty. This elevated prefix has no
        /// Get-ExecutionPolicy, so it adds no output.
        /// </summary>
        public string ExecuteSynchronously(string Script, bool ElevatePermissions)
        {
            try
            {
                using (var powerShellInstance = PowerShell.Create())
                {
                    if (ElevatePermissions)
                    {
                        string sc = "Set-ExecutionPolicy -Scope Process -ExecutionPolicy Bypass; " + Script;
                        powerShellInstance.AddScript(sc);
                    }
                    else
                    {
                        powerShellInstance.AddScript(Script);
                    }

                    Collection<PSObject> results = powerShellInstance.Invoke();
                    if (powerShellInstance.Streams.Error.Count > 0)
                    {
                        PsErrorEventArgs args = new PsErrorEventArgs();
                        args.Message = powerShellInstance.Streams.Error[0].ToString();
                        PsErrorEvent(args);
                    }

                    var ret = "";
                    foreach (PSObject item in results)
                    {
                        if (item != null)
                        {
                            ret = item.ToString();
                        }
                    }
                    return ret;
                }
            }
            catch(Exception e) 
            {
                PsErrorEventArgs args = new PsErrorEventArgs();
                args.Message = e.Message;
                PsErrorEvent(args);
                return string.Empty;
            }
        }

        /// <summary>
        /// Any error-stream record discards the whole output. A modal MessageBox is shown first and
        /// blocks the calling thread until dismissed, then PsError is raised and null is returned.
        /// Exceptions also return null. Elevated output begins with the Get-ExecutionPolicy item.
        /// </summary>
        public Collection<PSObject> ExecuteSynchronously_PsObject(string Script, bool ElevatePermissions)
        {
            try
            {
                Collection<PSObject> results = null;
                using (var powerShellInstance = PowerShell.Create())
                {
                    if (ElevatePermissions)
                    {
                        string sc = "Set-ExecutionPolicy -Scope Process -ExecutionPolicy Bypass; Get-ExecutionPolicy; " + Script;
                        powerShellInstance.AddScript(sc);
                    }
                    else
                    {
                        powerShellInstance.AddScript(Script);
                    }

                    results = powerShellInstance.Invoke();
                    if (powerShellInstance.Streams.Error.Count > 0)
                    {
                        PsErrorEventArgs args = new PsErrorEventArgs();
                        args.Message = powerShellInstance.Streams.Error[0].ToString();
                        MessageBox.Show(args.Message, "PS Error", MessageBoxButton.OK);
                        PsErrorEvent(args);
                        results = null;
                    }
                }
                return results;
            }
            catch (Exception e)
            {
                PsErrorEventArgs args = new PsErrorEventArgs();
                args.Message = e.Message;
                PsErrorEvent(args);
                return null;
            }
        }

        /// <summary>
        /// Runs one command rather than a script. An empty ParamItem adds no parameters, not even
        /// ErrorAction; otherwise that single parameter is added together with ErrorAction
        /// SilentlyContinue. Returns the last non-null item, or null.
        /// </summary>
        public PSObject ExecuteSynchronously(string Command, string ParamItem, string ParamValue)
        {
            using (var powerShellInstance = PowerShell.Create())
            {
                powerShellInstance.AddCommand(Command);
                if (ParamItem != string.Empty)
                {
                    powerShellInstance.AddParameter(ParamItem, ParamValue)
                        .AddParameter("ErrorAction", "SilentlyContinue");
                }

                Collection<PSObject> results = powerShellInstance.Invoke();
                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    PsErrorEventArgs args = new PsErrorEventArgs();
                    args.Message = powerShellInstance.Streams.Error[0].ToString();
                    PsErrorEvent(args);
                }

                PSObject ret = null;
                foreach (PSObject item in results)
                {
                    if (item != null)
                    {
                        ret = item;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// No error reporting here: error-stream records are ignored and exceptions reach the
        /// caller. Returns the last non-null output item, or null when there is none.
        /// </summary>
        public PSObject ExecuteSynchronously_Script(string Script, bool ElevatePermissions)
        {
            using (var powerShellInstance = PowerShell.Create())
            {
                if (ElevatePermissions)
                {
                    // As elsewhere, Bypass is set at Process scope only and does not outlast this
                    // process. If the script writes nothing, the returned item is the
                    // Get-ExecutionPolicy result.
                    string sc = "Set-ExecutionPolicy -Scope Process -ExecutionPolicy Bypass; Get-ExecutionPolicy; " + Script;
                    powerShellInstance.AddScript(sc);
                }
                else
                {
                    powerShellInstance.AddScript(Script);
                }
                Collection<PSObject> results = powerShellInstance.Invoke();

                PSObject ret = null;
                foreach (PSObject item in results)
                {
                    if (item != null)
                    {
                        ret = item;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Blocks the caller, polling once a second for at most about 20 seconds. It then returns
        /// whatever output has arrived, whether or not the script has finished. A script still
        /// running goes on adding to the returned collection, and the instance is disposed when it
        /// ends. EndInvoke is never called, so script failures are not raised here.
        /// </summary>
        public PSDataCollection<PSObject> ExecuteAsynchronously(string Script, bool ElevatePermissions)
        {
            // Not in a using block because the instance must outlive this method. The wait
            // registered below disposes it once the invocation completes.
            var powerShellInstance = PowerShell.Create();
            {
                if (ElevatePermissions)
                {
                    string sc = "Set-ExecutionPolicy -Scope Process -ExecutionPolicy Bypass; " + Script;
                    powerShellInstance.AddScript(sc);
                }
                else
                {
                    powerShellInstance.AddScript(Script);
                }

                //Output stream
                PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();

                // Both attached handlers have empty bodies, so output is seen only through the
                // returned collection.
                outputCollection.DataAdded += outputCollection_DataAdded;

                //The streaming Error output
                powerShellInstance.Streams.Error.DataAdded += Error_DataAdded;

                // this begins the actual execution of the pipeline...
                var result = powerShellInstance.BeginInvoke<PSObject, PSObject>(null, outputCollection);
                // A timeout of -1 means wait forever, and true means run once, so the dispose
                // callback runs exactly once, on a thread-pool thread, when the script completes.
                System.Threading.ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, (state, timedOut) => powerShellInstance.Dispose(), null, -1, true);

                // #...but the execution of the script is *NOT* complete at this point

                int time = 0;
                // Sleeps in whole seconds, so even a script that finishes at once still costs up
                // to about one second of waiting.
                while (!result.IsCompleted)
                {
                    System.Threading.Thread.Sleep(1000);
                    time++;
                    // 20 sleeps of 1000 ms each is the roughly 20-second cap.
                    if (time == 20)
                        break;
                }

                //return output stream
                return outputCollection;
            }
        }

        /// <summary>
        /// Uses the same wait, capped at about 10 seconds, and returns true whenever it returns,
        /// whatever the script did. As above, a script still running goes on and the instance is
        /// disposed when it ends.
        /// </summary>
        public bool ExecuteAsynchronously_NoValue(string Script, bool ElevatePermissions = true)
        {
            var powerShellInstance = PowerShell.Create();
            {
                if (ElevatePermissions)
                {
                    string sc = "Set-ExecutionPolicy -Scope Process -ExecutionPolicy Bypass; " + Script;
                    powerShellInstance.AddScript(sc);
                }
                else
                {
                    powerShellInstance.AddScript(Script);
                }

                //Output stream
                PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();

                outputCollection.DataAdded += outputCollection_DataAdded;

                //The streaming Error output
                powerShellInstance.Streams.Error.DataAdded += Error_DataAdded;

                // this begins the actual execution of the pipeline...
                var result = powerShellInstance.BeginInvoke<PSObject, PSObject>(null, outputCollection);
                // Same one-shot disposal on completion as in ExecuteAsynchronously.
                System.Threading.ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, (state, timedOut) => powerShellInstance.Dispose(), null, -1, true);

                // #...but the execution of the script is *NOT* complete at this point

                int time = 0;
                while (!result.IsCompleted)
                {
                    System.Threading.Thread.Sleep(1000);
                    time++;
                    // 10 sleeps of 1000 ms each give the roughly 10-second cap.
                    if (time == 10)
                        break;
                }

                return true;
            }
        }

        /// <summary>
        /// Both handlers have empty bodies, so attaching them changes nothing about what the
        /// calling methods return.
        /// </summary>
        void outputCollection_DataAdded(object sender, DataAddedEventArgs e)
        {
        }

        void Error_DataAdded(object sender, DataAddedEventArgs e)
        {
        }

        /// <summary>
        /// The event is copied to a local before invoking, so an unsubscribe between the null check
        /// and the call cannot leave it null. With no subscribers, the message goes nowhere.
        /// </summary>
        protected virtual void PsErrorEvent(PsErrorEventArgs e)
        {
            EventHandler<PsErrorEventArgs> handler = PsError;
            handler?.Invoke(this, e);
        }
        public event EventHandler<PsErrorEventArgs> PsError;

        #region GlobalVariables
        private GlobalVars GV = GlobalVars.Instance;
        #endregion
    }

    #region Events
    /// <summary>
    /// Carries only the message text, not the error record or the exception.
    /// </summary>
    public class PsErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
    #endregion
}
