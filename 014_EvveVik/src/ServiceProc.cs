/*
 * Keeps a fixed set of helper executables running and stops them again. Initialize first ends any
 * copies already running under each process name, then launches each helper from its own folder
 * under the path held in the firmware root environment variable. Each launched process has an
 * Exited handler that clears its field and launches the helper again, so helpers restart until
 * their exit events are switched off. Dispose switches those events off for the tracked processes,
 * asks them to close, waits, then closes and kills every process with the matching name. The five
 * Process fields are shared between the start methods, the exit handlers (raised on thread-pool
 * threads) and the close and dispose methods.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace EvveVik
{
    /// <summary>
    /// Implements IDisposable so the owner can stop every helper with one call. Initialize is the
    /// only shown entry point that launches anything, so Dispose on an object that was never
    /// initialized just sweeps by process name.
    /// </summary>
    class ServiceProc:IDisposable
    {
        /// <summary>
        /// These file names are only appended to launch paths. The name-based searches further down
        /// use literal process names without ".exe", because Process.GetProcessesByName matches the
        /// process name, not the file name.
        /// </summary>
        const string UCUSBMANAGER_APP_EXE = "UCUSBManager.exe";
        const string UCMANAGER_APP_EXE = "UCManager.exe";
        const string UCUSERSESSIONMANAGER_APP_EXE = "UCUserSessionManager.exe";
        const string UCADMINCOMMAND_MANAGER_APP_EXE = "UCAdminCommandManager.exe";
        const string UCCRESSTORE_MANAGER_APP_EXE = "UCCresStore.exe";
        /// <summary>
        /// Each field holds the Process for one launched helper. It is null before launch, after
        /// that helper's exit handler runs, and after a Close method kills it. Exit handlers write
        /// these fields on thread-pool threads while Initialize and Dispose run on the caller's
        /// thread.
        /// </summary>
        private Process m_UCUSBManagerServerProc;
        /// <summary>
        /// Holds the UCManager.exe process started by StartUcManager and watched by
        /// OnUCManagerServerExited.
        /// </summary>
        private Process m_UCZeroSessionManagerServerProc;
        /// <summary>
        /// Unlike the other fields, this process is not created by new Process().
        /// StartUCUserSessionManagerServer attaches to it by the id that ApplicationLauncher
        /// returns.
        /// </summary>
        private Process m_UserSessionManagerServerProc;
        private Process m_UCAdminCommandManagerServerProc;
        private Process m_UCCresStoreManagerServerProc;

        /// <summary>
        /// Read only by StartUCUserSessionManagerServer, which uses it to create the session
        /// manager process. The setter is private to this class.
        /// </summary>
        public ApplicationLauncher ApplicationLauncher
        {
            get;
            private set;
        }
        /// <summary>
        /// Runs the five shutdown routines in sequence, and each swallows its own exceptions, so
        /// one failure does not skip the rest. Each routine sleeps 1000 ms, so Dispose blocks for
        /// at least 5 s. The CresStore routine adds 500 ms for every matching process: with two
        /// UCCresStore processes running, the minimum is 5000 + 2 × 500 = 6000 ms.
        /// </summary>
        public void Dispose()
        {
            this.DisposeUCManagerServer();
            this.DisposeUcUSBManagerServer();
            this.DisposeUCUserSessionManagerServer();
            DisposeUCAdminCommandManagerServer();
            DisposeUCCresStoredManagerServer();
        }

        /// <summary>
        /// Stops the USB manager in two stages. First it gracefully closes the tracked instance
        /// with its restart hook removed. Then, after a one-second pause, it closes and kills every
        /// process found under the name.
        /// </summary>
        private void DisposeUcUSBManagerServer()
        {
            try
            {
                int _iTID = Thread.CurrentThread.ManagedThreadId;

                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUcUSBManagerServer", "Will try to close running UcUSBManager");

                if (m_UCUSBManagerServerProc != null)
                {
                    // Events are switched off and the handler detached before the close request.
                    // Otherwise the exit would run OnUCUSBManagerServerExited, which launches the
                    // helper again straight after it was stopped.
                    m_UCUSBManagerServerProc.EnableRaisingEvents = false;
                    m_UCUSBManagerServerProc.Exited -= this.OnUCUSBManagerServerExited;
                    // CloseMainWindow only posts a close request and returns at once. It returns
                    // false if the process has no main window, so the helper may still be running
                    // after this line.
                    m_UCUSBManagerServerProc.CloseMainWindow();
                }

                // Gives the tracked instance a second to end on its own before the forced sweep
                // below.
                Thread.Sleep(1000);

                // The search returns every running process with this name, including copies this
                // object did not start. If none are found, the array is empty and the loop body
                // never runs.
                Process[] _procArray = Process.GetProcessesByName("UcUSBManager");
                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUcUSBManagerServer", "Found UcUSBManager count = " + _procArray.Length);

                foreach (Process _Proc in _procArray)
                {
                    // The try is per process. If one process has already exited or refuses to be
                    // killed, the exception is logged and the loop moves on to the rest.
                    try
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUcUSBManagerServer",
                            "Calling CloseMainWindow on UcUSBManager");
                        _Proc.CloseMainWindow();

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUcUSBManagerServer",
                            "Calling Kill on UcUSBManager");
                        // Kill follows the close request with no wait in between and ends the
                        // process forcibly.
                        _Proc.Kill();
                    }
                    catch (Exception _e)
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUcUSBManagerServer",
                            "Exception in Force kill of UcUSBManager[Process may be closing already], err=" + _e.Message);
                    }
                }

                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUcUSBManagerServer",
                    "Finish closing running UcUSBManager");
            }
            catch (Exception _e)
            {
                // Reached only if something outside the per-process try throws, for example the
                // name search. After a normal pass the field still holds the Process object of the
                // stopped helper.
                m_UCUSBManagerServerProc = null;
                int _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUcUSBManagerServer",
                    "Exception in DisposeUcUSBManagerServer, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Same two-stage shutdown as the USB manager routine, applied to UCManager and its tracked
        /// instance.
        /// </summary>
        private void DisposeUCManagerServer()
        {
            try
            {
                int _iTID = Thread.CurrentThread.ManagedThreadId;

                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCManagerServer", "Will try to close running UCManager");

                if (m_UCZeroSessionManagerServerProc != null)
                {
                    // Switching events off first means OnUCManagerServerExited will not relaunch
                    // UCManager when it ends here.
                    m_UCZeroSessionManagerServerProc.EnableRaisingEvents = false;
                    m_UCZeroSessionManagerServerProc.Exited -= this.OnUCManagerServerExited;
                    m_UCZeroSessionManagerServerProc.CloseMainWindow();
                }
                
                // A one-second grace period before every UCManager process is closed and killed by
                // name.
                Thread.Sleep(1000);

                // Matches all processes named UCManager, so leftovers from earlier runs are ended
                // too.
                Process[] _procArray = Process.GetProcessesByName("UCManager");
                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCManagerServer", "Found UCManager count = " + _procArray.Length);

                foreach (Process _Proc in _procArray)
                {
                    try
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCManagerServer",
                            "Calling CloseMainWindow on UCManager");
                        _Proc.CloseMainWindow();

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCManagerServer",
                            "Calling Kill on UCManager");
                        _Proc.Kill();
                    }
                    catch (Exception _e)
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCManagerServer",
                            "Exception in Force kill of UCManager[Process may be closing already], err=" + _e.Message);
                    }
                }

                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCManagerServer",
                    "Finish closing running UCManager");
            }
            catch (Exception _e)
            {
                m_UCZeroSessionManagerServerProc = null;
                int _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCManagerServer",
                    "Exception in DisposeUCManagerServer, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Two-stage shutdown for the admin command manager: a graceful close of the tracked
        /// instance with exit events off, a one-second pause, then close and kill for every process
        /// under that name.
        /// </summary>
        private void DisposeUCAdminCommandManagerServer()
        {
            try
            {
                int _iTID = Thread.CurrentThread.ManagedThreadId;

                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCAdminCommandManagerServer", "Will try to close running UCAdminCommandManager");

                if (m_UCAdminCommandManagerServerProc != null)
                {
                    // With raising disabled and the handler removed, this exit cannot reach
                    // OnUCAdminCommandManagerServerExited, which would start the helper again.
                    m_UCAdminCommandManagerServerProc.EnableRaisingEvents = false;
                    m_UCAdminCommandManagerServerProc.Exited -= this.OnUCAdminCommandManagerServerExited;
                    m_UCAdminCommandManagerServerProc.CloseMainWindow();
                }

                Thread.Sleep(1000);

                // An empty result, meaning nothing is still running, just skips the loop and goes
                // on to the final log line.
                Process[] _procArray = Process.GetProcessesByName("UCAdminCommandManager");
                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCAdminCommandManagerServer", "Found UCAdminCommandManager count = " + _procArray.Length);

                foreach (Process _Proc in _procArray)
                {
                    try
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCAdminCommandManagerServer",
                            "Calling CloseMainWindow on UCAdminCommandManager");
                        _Proc.CloseMainWindow();

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCAdminCommandManagerServer",
                            "Calling Kill on UCAdminCommandManager");
                        _Proc.Kill();
                    }
                    catch (Exception _e)
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCAdminCommandManagerServer",
                            "Exception in Force kill of UCUserSessionManager[Process may be closing already], err=" + _e.Message);
                    }
                }

                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCAdminCommandManagerServer",
                    "Finish closing running UCAdminCommandManager");
            }
            catch (Exception _e)
            {
                m_UCAdminCommandManagerServerProc = null;
                int _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCAdminCommandManagerServer",
                    "Exception in DisposeUCAdminCommandManagerServer, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Two-stage shutdown for UCCresStore. Unlike the other dispose routines, it pauses 500 ms
        /// between the close request and the kill for each matching process.
        /// </summary>
        private void DisposeUCCresStoredManagerServer()
        {
            try
            {
                int _iTID = Thread.CurrentThread.ManagedThreadId;

                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCCresStoredManagerServer", "Will try to close running UCCresStore");

                if (m_UCCresStoreManagerServerProc != null)
                {
                    // Exit events are switched off first, so stopping CresStore does not fire
                    // OnUCCresStoreManagerServerExited and relaunch it.
                    m_UCCresStoreManagerServerProc.EnableRaisingEvents = false;
                    m_UCCresStoreManagerServerProc.Exited -= this.OnUCCresStoreManagerServerExited;
                    m_UCCresStoreManagerServerProc.CloseMainWindow();
                }

                // A one-second grace period for the tracked instance before the sweep by name.
                Thread.Sleep(1000);

                Process[] _procArray = Process.GetProcessesByName("UCCresStore");
                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCCresStoredManagerServer",
                    "Found UCCresStore count = " + _procArray.Length);

                foreach (Process _Proc in _procArray)
                {
                    try
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCCresStoredManagerServer",
                            "Calling CloseMainWindow on UCCresStore");
                        _Proc.CloseMainWindow();

                        // This per-process pause gives the close request half a second before the
                        // kill. The cost grows with the number of matches: three running copies
                        // add 1.5 s to Dispose.
                        Thread.Sleep(500);

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCCresStoredManagerServer",
                            "Calling Kill on UCCresStore");
                        _Proc.Kill();
                    }
                    catch (Exception _e)
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCCresStoredManagerServer",
                            "Exception in Force kill of UCCresStore[Process may be closing already], err=" + _e.Message);
                    }
                }

                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCCresStoredManagerServer",
                    "Finish closing running UCCresStore");
            }
            catch (Exception _e)
            {
                m_UCCresStoreManagerServerProc = null;
                int _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCCresStoredManagerServer",
                    "Exception in DisposeUCCresStoredManagerServer, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Two-stage shutdown for the user session manager: the tracked instance first, then, after
        /// one second, every process with that name.
        /// </summary>
        private void DisposeUCUserSessionManagerServer()
        {
            try
            {
                int _iTID = Thread.CurrentThread.ManagedThreadId;

                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCUserSessionManagerServer", "Will try to close running UCUserSessionManager");

                if (m_UserSessionManagerServerProc != null)
                {
                    // Setting EnableRaisingEvents to false stops the Process object from raising
                    // Exited. So the helper ends here without its restart handler running,
                    // whichever handler is detached on the next line.
                    m_UserSessionManagerServerProc.EnableRaisingEvents = false;
                    m_UserSessionManagerServerProc.Exited -= this.OnUCManagerServerExited;
                    m_UserSessionManagerServerProc.CloseMainWindow();
                }

                Thread.Sleep(1000);

                // Also catches session manager processes not attached through this object, because
                // the search is by name only.
                Process[] _procArray = Process.GetProcessesByName("UCUserSessionManager");
                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCUserSessionManagerServer", "Found UCUserSessionManager count = " + _procArray.Length);

                foreach (Process _Proc in _procArray)
                {
                    try
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCUserSessionManagerServer",
                            "Calling CloseMainWindow on UCUserSessionManager");
                        _Proc.CloseMainWindow();

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCUserSessionManagerServer",
                            "Calling Kill on UCUserSessionManager");
                        _Proc.Kill();
                    }
                    catch (Exception _e)
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "DisposeUCUserSessionManagerServer",
                            "Exception in Force kill of UCUserSessionManager[Process may be closing already], err=" + _e.Message);
                    }
                }

                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCUserSessionManagerServer",
                    "Finish closing running UCUserSessionManager");
            }
            catch (Exception _e)
            {
                m_UCZeroSessionManagerServerProc = null;
                int _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "DisposeUCUserSessionManagerServer",
                    "Exception in DisposeUCUserSessionManagerServer, err=" + _e.Message);
            }
        }

        /// <summary>
        /// Used by Initialize to clear out the admin command manager before a new launch. Unlike
        /// the dispose routine, it asks the tracked instance to close and kills it straight away,
        /// with no one-second pause, then sweeps by name.
        /// </summary>
        private void CloseUCAdminCommandManagerServerProc()
        {
            try
            {
                int _iTID = Thread.CurrentThread.ManagedThreadId;

                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCAdminCommandManagerServerProc", "Will try to close running UCAdminCommandManager");

                if (m_UCAdminCommandManagerServerProc != null)
                {
                    // If CloseMainWindow or Kill throws here, control goes to the outer catch. The
                    // field is cleared there, and the name sweep below is skipped for this call.
                    m_UCAdminCommandManagerServerProc.CloseMainWindow();
                    m_UCAdminCommandManagerServerProc.Kill();
                    // Clearing the reference means the later name sweep and Start work only with
                    // new Process objects.
                    m_UCAdminCommandManagerServerProc = null;
                }

                // On a fresh start the field is still null, so this search is what ends copies
                // left from an earlier run.
                Process[] _procArray = Process.GetProcessesByName("UCAdminCommandManager");
                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCAdminCommandManagerServerProc", "Found UCAdminCommandManager count = " + _procArray.Length);

                foreach (Process _Proc in _procArray)
                {
                    try
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCAdminCommandManagerServerProc",
                            "Calling CloseMainWindow on UCAdminCommandManager");
                        _Proc.CloseMainWindow();

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCAdminCommandManagerServerProc",
                            "Calling Kill on UCAdminCommandManager");
                        _Proc.Kill();
                    }
                    catch (Exception _e)
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCAdminCommandManagerServerProc",
                            "Exception in Force kill of UCAdminCommandManager[Process may be closing already], err=" + _e.Message);
                    }
                }

                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCAdminCommandManagerServerProc",
                    "Finish closing running UCAdminCommandManager");
            }
            catch (Exception _e)
            {
                m_UCAdminCommandManagerServerProc = null;
                int _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCAdminCommandManagerServerProc",
                    "Exception in CloseUCAdminCommandManagerServerProc, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Clears out the USB manager before launch: kill the tracked instance if there is one,
        /// then close and kill every process named UCUSBManager.
        /// </summary>
        private void CloseUCUSBManagerServerProc()
        {
            try
            {
                int _iTID = Thread.CurrentThread.ManagedThreadId;

                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCUSBManagerServerProc", "Will try to close running UCUSBManager");

                if (m_UCUSBManagerServerProc != null)
                {
                    // An exception from either call skips the name sweep, because the outer catch
                    // handles it.
                    m_UCUSBManagerServerProc.CloseMainWindow();
                    m_UCUSBManagerServerProc.Kill();
                    m_UCUSBManagerServerProc = null;
                }

                // The name searched here differs in letter case from the one used by the dispose
                // routine for the same helper. Both are passed as literals to GetProcessesByName.
                Process[] _procArray = Process.GetProcessesByName("UCUSBManager");
                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCUSBManagerServerProc", "Found UCUSBManager count = " + _procArray.Length);

                foreach (Process _Proc in _procArray)
                {
                    try
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCUSBManagerServerProc",
                            "Calling CloseMainWindow on UCUSBManager");
                        _Proc.CloseMainWindow();

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCUSBManagerServerProc",
                            "Calling Kill on UCUSBManager");
                        _Proc.Kill();
                    }
                    catch (Exception _e)
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCUSBManagerServerProc",
                            "Exception in Force kill of UCUSBManager[Process may be closing already], err=" + _e.Message);
                    }
                }

                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCUSBManagerServerProc",
                    "Finish closing running UCUSBManager");
            }
            catch (Exception _e)
            {
                m_UCUSBManagerServerProc = null;
                int _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCUSBManagerServerProc",
                    "Exception in CloseUCUSBManagerServerProc, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Clears out UCManager before launch. For the tracked instance it calls Kill directly,
        /// with no close request first, then closes and kills every process with the name.
        /// </summary>
        private void CloseUCManagerServerProc()
        {
            try
            {
                int _iTID = Thread.CurrentThread.ManagedThreadId;

                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCManagerServerProc", "Will try to close running UCManager");

                if (m_UCZeroSessionManagerServerProc != null)
                {
                    // If this Kill throws, the outer catch clears the field and the sweep by name
                    // does not run.
                    m_UCZeroSessionManagerServerProc.Kill();
                    m_UCZeroSessionManagerServerProc = null;
                }

                // When the field was null, as on the first Initialize, this sweep alone ends any
                // UCManager processes already running.
                Process[] _procArray = Process.GetProcessesByName("UCManager");
                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCManagerServerProc", "Found UCManager count = " + _procArray.Length);

                foreach (Process _Proc in _procArray)
                {
                    try
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCManagerServerProc",
                            "Calling CloseMainWindow on UCManager");
                        _Proc.CloseMainWindow();

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCManagerServerProc",
                            "Calling Kill on UCManager");
                        _Proc.Kill();
                    }
                    catch (Exception _e)
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCManagerServerProc",
                            "Exception in Force kill of UCManager[Process may be closing already], err=" + _e.Message);
                    }
                }

                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCManagerServerProc",
                    "Finish closing running UCManager");
            }
            catch (Exception _e)
            {
                m_UCZeroSessionManagerServerProc = null;
                int _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCManagerServerProc",
                    "Exception in CloseUCManagerServerProc, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Clears out the user session manager before launch: a close request and kill for the
        /// tracked instance, then the same for every process with that name.
        /// </summary>
        private void CloseUCUserSessionManagerServerProc()
        {
            try
            {
                int _iTID = Thread.CurrentThread.ManagedThreadId;

                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCUserSessionManagerServerProc", "Will try to close running UCUserSessionManager");

                if (m_UserSessionManagerServerProc != null)
                {
                    // These calls apply to the process attached by id. Any exception from them
                    // goes to the outer catch and skips the sweep below.
                    m_UserSessionManagerServerProc.CloseMainWindow();
                    m_UserSessionManagerServerProc.Kill();
                    m_UserSessionManagerServerProc = null;
                }

                // Ends session manager processes that are running without being tracked, such as
                // copies from a previous run.
                Process[] _procArray = Process.GetProcessesByName("UCUserSessionManager");
                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCUserSessionManagerServerProc", "Found UCUserSessionManager count = " + _procArray.Length);

                foreach (Process _Proc in _procArray)
                {
                    try
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCUserSessionManagerServerProc",
                            "Calling CloseMainWindow on UCUserSessionManager");
                        _Proc.CloseMainWindow();

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCUserSessionManagerServerProc",
                            "Calling Kill on UCUserSessionManager");
                        _Proc.Kill();
                    }
                    catch (Exception _e)
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCUserSessionManagerServerProc",
                            "Exception in Force kill of UCManager[Process may be closing already], err=" + _e.Message);
                    }
                }

                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCUserSessionManagerServerProc",
                    "Finish closing running UCUserSessionManager");
            }
            catch (Exception _e)
            {
                m_UCZeroSessionManagerServerProc = null;
                int _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCUserSessionManagerServerProc",
                    "Exception in CloseUCUserSessionManagerServerProc, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Clears out UCCresStore before launch: a close request and kill for the tracked instance,
        /// then every process named UCCresStore. Unlike the dispose routine, there is no pause
        /// between close and kill.
        /// </summary>
        private void CloseUCCresStoreServerProcServerProc()
        {
            try
            {
                int _iTID = Thread.CurrentThread.ManagedThreadId;

                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCCresStoreServerProcServerProc", "Will try to close running UCCresStore");

                if (m_UCCresStoreManagerServerProc != null)
                {
                    // An exception here lands in the outer catch, which clears the field and
                    // leaves any other UCCresStore processes running.
                    m_UCCresStoreManagerServerProc.CloseMainWindow();
                    m_UCCresStoreManagerServerProc.Kill();
                    m_UCCresStoreManagerServerProc = null;
                }

                // Searches by process name without the extension. The executable launched later is
                // UCCresStore.exe, so it matches this name.
                Process[] _procArray = Process.GetProcessesByName("UCCresStore");
                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCCresStoreServerProcServerProc", 
                    "Found UCManager count = " + _procArray.Length);

                foreach (Process _Proc in _procArray)
                {
                    try
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCCresStoreServerProcServerProc",
                            "Calling CloseMainWindow on UCCresStore");
                        _Proc.CloseMainWindow();

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCCresStoreServerProcServerProc",
                            "Calling Kill on UCCresStore");
                        _Proc.Kill();
                    }
                    catch (Exception _e)
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "CloseUCCresStoreServerProcServerProc",
                            "Exception in Force kill of UCCresStore[Process may be closing already], err=" + _e.Message);
                    }
                }

                _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCCresStoreServerProcServerProc",
                    "Finish closing running UCCresStore");
            }
            catch (Exception _e)
            {
                m_UCCresStoreManagerServerProc = null;
                int _iTID = Thread.CurrentThread.ManagedThreadId;
                TagLogger.WriteToLog(_iTID.ToString(), "CloseUCCresStoreServerProcServerProc",
                    "Exception in m_UCCresStoreManagerServerProc, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Brings the helpers to a known state: first every running copy is ended, then each helper
        /// is launched once. Each Close and Start method catches and logs its own exceptions, so
        /// one helper failing to stop or start does not stop the others. The outer catch mostly
        /// covers the logging calls.
        /// </summary>
        internal void Initialize()
        {
            try
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "Initialize", "*******************************");
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "Initialize", "Start of new session");
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "Initialize", "*******************************");

                //first close if any running
                this.CloseUCManagerServerProc();

                // All five clear-out calls run before any launch. The name sweeps inside them
                // would otherwise kill helpers this method has just started.
                this.CloseUCUserSessionManagerServerProc();

                this.CloseUCUSBManagerServerProc();

                CloseUCAdminCommandManagerServerProc();

                CloseUCCresStoreServerProcServerProc();

                // Launch order: UCManager, then the user session manager, then CresStore. After a
                // half-second pause come the USB manager and then the admin command manager.
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "Initialize", "Start UC Manager Servers");
                this.StartUCManagerServers();

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "Initialize", "Start UcCresStore Manager");
                this.StartUcCresStore();

                // Delays the USB and admin command launches by 500 ms after CresStore's Start has
                // returned. It does not wait for CresStore to be ready in any checked way.
                Thread.Sleep(500);

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "Initialize", "Start Uc USB Manager");
                // Started after CresStore and the pause, so any dependence on CresStore gets at
                // least half a second of head start.
                this.StartUcUSBManager();

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "Initialize", "Start UC Admin Command Manager");
                this.StartUCAdminCommandManagerServer();

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "Initialize", "Done Initialize");
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "Initialize", " Exception = " + _e.Message);
            }
        }
        /// <summary>
        /// Starts UCManager and then the user session manager. Both calls catch their own
        /// exceptions, so the session manager is still attempted if UCManager fails to launch.
        /// </summary>
        private bool StartUCManagerServers()
        {
            bool _retVal = false;
            try
            {
                this.StartUcManager();

                this.StartUCUserSessionManagerServer();
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUCManagerServer",
                    "Exception in StartUCManagerServer, err=" + _e.Message);
            }
            return _retVal;
        }
        /// <summary>
        /// Launches the admin command manager as a hidden-window child process and arms its restart
        /// hook. The path is the environment variable value plus a fixed folder and file name.
        /// </summary>
        private bool StartUCAdminCommandManagerServer()
        {
            bool _retVal = false;
            try
            {
                string _AppPath = string.Empty;
                // If CRESTRON_FIRMWARE is unset this returns null, and string concatenation treats
                // null as empty. The path then starts with "\CalraNia", the root of the current
                // drive. With CRESTRON_FIRMWARE = "C:\Fw" the result is
                // "C:\Fw\CalraNia\UCAdminCommandManager\UCAdminCommandManager.exe".
                _AppPath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
                _AppPath += @"\CalraNia\UCAdminCommandManager\";
                _AppPath += UCADMINCOMMAND_MANAGER_APP_EXE;

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUCAdminCommandManagerServer", "Will try to start " + _AppPath);

                // A new Process replaces any earlier object in the field. Any handler still
                // attached to the old object stays with it.
                m_UCAdminCommandManagerServerProc = new Process();
                m_UCAdminCommandManagerServerProc.StartInfo.FileName = _AppPath;
                m_UCAdminCommandManagerServerProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // The handler is attached before Start, so even an exit right after launch reaches
                // OnUCAdminCommandManagerServerExited and triggers a relaunch.
                m_UCAdminCommandManagerServerProc.EnableRaisingEvents = true;
                m_UCAdminCommandManagerServerProc.Exited += this.OnUCAdminCommandManagerServerExited;

                _retVal = true;
                // If the file cannot be started, Start throws and the catch below logs it. The
                // field then holds a Process that never ran, so no Exited event follows and this
                // helper is not relaunched automatically.
                m_UCAdminCommandManagerServerProc.Start();

                // The Id can be read here because Start succeeded. Reading it on the failed path
                // would throw, and that path is skipped.
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUCAdminCommandManagerServer",
                    "Started UC Admin Command Manager, iProcId=" + m_UCAdminCommandManagerServerProc.Id);
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUCAdminCommandManagerServer",
                    "Exception in StartUCAdminCommandManagerServer, err=" + _e.Message);
            }
            return _retVal;
        }
        /// <summary>
        /// Launches the user session manager through ApplicationLauncher.CreateProcessAsUser,
        /// passing the literal "default" and the path. It then attaches a Process object by the
        /// returned id so it can watch the exit. Returns true only when a non-zero id was obtained
        /// and attached.
        /// </summary>
        private bool StartUCUserSessionManagerServer()
        {
            bool _retVal = false;
            try
            {
                string _AppPath = string.Empty;

                // With the variable set to "D:\R", the path becomes
                // "D:\R\CalraNia\UCUserSessionManager\UCUserSessionManager.exe".
                _AppPath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
                _AppPath += @"\CalraNia\UCUserSessionManager\";
                _AppPath += UCUSERSESSIONMANAGER_APP_EXE;

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUCUserSessionManagerServer", "Will try to start " + _AppPath);

                // The launcher returns the new process id as an unsigned number. Zero is treated
                // as "nothing started": the field is left as it was, and no exit hook is
                // installed.
                uint _processId = ApplicationLauncher.CreateProcessAsUser("default", _AppPath);

                if (_processId != 0)
                {
                    // GetProcessById throws ArgumentException if no process with that id is
                    // running, for example if it has already ended. The catch below then logs it,
                    // and no restart hook is armed.
                    m_UserSessionManagerServerProc = Process.GetProcessById((int)_processId);

                    // Exit events also work for a process attached by id. The handler fires when
                    // that id's process ends, and relaunches it through this same method.
                    m_UserSessionManagerServerProc.EnableRaisingEvents = true;
                    m_UserSessionManagerServerProc.Exited += this.OnUCUserSessionManagerServerExited;

                    _retVal = true;
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUCUserSessionManagerServer",
                    "Started UCUserSessionManger Server, iProcId=" + m_UserSessionManagerServerProc.Id);
                }
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUCUserSessionManagerServer",
                    "Exception in StartUCUserSessionManagerServer , err=" + _e.Message);
            }
            return _retVal;
        }
        /// <summary>
        /// Launches the USB manager as a hidden child process with a restart hook. It follows the
        /// same steps as the admin command manager launch.
        /// </summary>
        private bool StartUcUSBManager()
        {
            bool _retVal = true;
            try
            {
                string _AppPath = string.Empty;

                _AppPath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
                // For a variable value of "D:\R", the launch path is
                // "D:\R\CalraNia\UCUSBManager\UCUSBManager.exe".
                _AppPath += @"\CalraNia\UCUSBManager\";
                _AppPath += UCUSBMANAGER_APP_EXE;

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUcUSBManager", "Will try to start " + _AppPath);

                // Same launch pattern as the admin command manager: hidden, watched for exit, and
                // started from CRESTRON_FIRMWARE\CalraNia.
                m_UCUSBManagerServerProc = new Process();
                m_UCUSBManagerServerProc.StartInfo.FileName = _AppPath;
                m_UCUSBManagerServerProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                m_UCUSBManagerServerProc.EnableRaisingEvents = true;
                // Hooked before Start, so any exit after this point relaunches the helper through
                // OnUCUSBManagerServerExited. The hook stays armed until a dispose routine
                // switches events off.
                m_UCUSBManagerServerProc.Exited += this.OnUCUSBManagerServerExited;

                _retVal = true;
                // A failed Start is only logged by the catch below. No Exited event will come for
                // this object, so the automatic restart chain for the USB manager stops there.
                m_UCUSBManagerServerProc.Start();
                

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUcUSBManager",
                    "Started UC USB Manager Server, iProcId=" + m_UCUSBManagerServerProc.Id);
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUcUSBManager",
                    "Exception in StartUcUSBManager, err=" + _e.Message);
            }
            return _retVal;
        }
        /// <summary>
        /// Launches CresStore hidden with a restart hook. Its folder is named "Cresstore", while
        /// the executable is UCCresStore.exe.
        /// </summary>
        private bool StartUcCresStore()
        {
            bool _retVal = true;
            try
            {
                string _AppPath = string.Empty;

                _AppPath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
                // For a variable value of "D:\R", the path is
                // "D:\R\CalraNia\Cresstore\UCCresStore.exe".
                _AppPath += @"\CalraNia\Cresstore\";
                _AppPath += UCCRESSTORE_MANAGER_APP_EXE;

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUcCresStore", "Will try to start " + _AppPath);

                m_UCCresStoreManagerServerProc = new Process();
                m_UCCresStoreManagerServerProc.StartInfo.FileName = _AppPath;
                m_UCCresStoreManagerServerProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                m_UCCresStoreManagerServerProc.EnableRaisingEvents = true;
                // Attaching the handler before Start means the exit is caught however soon it
                // comes. The handler clears this field and calls this method again.
                m_UCCresStoreManagerServerProc.Exited += this.OnUCCresStoreManagerServerExited;

                _retVal = true;
                m_UCCresStoreManagerServerProc.Start();


                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUcCresStore",
                    "Started UC CresStore Manager Server, iProcId=" + m_UCCresStoreManagerServerProc.Id);
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUcCresStore",
                    "Exception in StartUcCresStore, err=" + _e.Message);
            }
            return _retVal;
        }
        /// <summary>
        /// Launches UCManager hidden with a restart hook and stores it in
        /// m_UCZeroSessionManagerServerProc. Both Initialize, through StartUCManagerServers, and
        /// the UCManager exit handler rely on this field.
        /// </summary>
        private bool StartUcManager()
        {
            bool _retVal = true;
            try
            {
                string _AppPath = string.Empty;

                _AppPath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
                // For a variable value of "D:\R", the launch path is
                // "D:\R\CalraNia\UCManager\UCManager.exe".
                _AppPath += @"\CalraNia\UCManager\";
                _AppPath += UCMANAGER_APP_EXE;

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUCManagerServer", "Will try to start " + _AppPath);

                m_UCZeroSessionManagerServerProc = new Process();
                m_UCZeroSessionManagerServerProc.StartInfo.FileName = _AppPath;
                m_UCZeroSessionManagerServerProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                m_UCZeroSessionManagerServerProc.EnableRaisingEvents = true;
                // This handler is the one the UCManager dispose routine removes. Once it is
                // removed and events are off, UCManager is no longer relaunched.
                m_UCZeroSessionManagerServerProc.Exited += this.OnUCManagerServerExited;

                _retVal = true;
                m_UCZeroSessionManagerServerProc.Start();
                

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUCManagerServer",
                    "Started UCManager Server, iProcId=" + m_UCZeroSessionManagerServerProc.Id);
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "StartUcManager",
                    "Exception in StartUcManager, err=" + _e.Message);
            }
            return _retVal;
        }
        /// <summary>
        /// Runs on a thread-pool thread when the tracked CresStore process ends while exit events
        /// are on. It clears the field, then starts a fresh instance with its own handler. Each
        /// later exit repeats this, until Dispose switches events off or a launch fails.
        /// </summary>
        private void OnUCCresStoreManagerServerExited(object sender, EventArgs e)
        {
            try
            {
                m_UCCresStoreManagerServerProc = null;
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnUCCresStoreManagerServerExited", "UC CresStore Manager Server Exited");
                // StartUcCresStore catches its own exceptions, so a failed relaunch is only logged
                // there. This catch mainly covers the logging call.
                this.StartUcCresStore();
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnUCCresStoreManagerServerExited",
                    "Exception in OnUCCresStoreManagerServerExited, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Restarts the USB manager whenever the tracked instance ends with events enabled. The
        /// field is cleared first, then reassigned by StartUcUSBManager.
        /// </summary>
        private void OnUCUSBManagerServerExited(object sender, EventArgs e)
        {
            try
            {
                m_UCUSBManagerServerProc = null;
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnUCUSBManagerServerExited", "UC USB Manager Server Exited");
                // Relaunching goes through the same method as Initialize, so the new instance is
                // hooked to this handler again.
                this.StartUcUSBManager();
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnUCUSBManagerServerExited",
                    "Exception in OnUCUSBManagerServerExited, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Restarts UCManager when it ends. The relaunch arms a new Process with this same handler,
        /// so UCManager keeps coming back until its events are switched off.
        /// </summary>
        private void OnUCManagerServerExited(object sender, EventArgs e)
        {
            try
            {
                m_UCZeroSessionManagerServerProc = null;
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnUCManagerServerExited", "UCManager Server Exited");
                this.StartUcManager();
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnUCManagerServerExited",
                    "Exception in OnUCManagerServerExited, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Restarts the user session manager when the attached process ends. The relaunch goes back
        /// through ApplicationLauncher and attaches to the new process id.
        /// </summary>
        private void OnUCUserSessionManagerServerExited(object sender, EventArgs e)
        {
            try
            {
                m_UserSessionManagerServerProc = null;
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnUCUserSessionManagerServerExited", "UCUserSessionManager Server Exited");
                // If the launcher returns zero or the new process is already gone, the method
                // returns false. No new hook is installed, and the restart chain ends.
                this.StartUCUserSessionManagerServer();
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnUCUserSessionManagerServerExited",
                    "Exception in OnUCUserSessionManagerServerExited, err=" + _e.Message);
            }
        }
        /// <summary>
        /// Restarts the admin command manager when its tracked process ends with events enabled.
        /// The field is cleared, then reassigned by the relaunch.
        /// </summary>
        private void OnUCAdminCommandManagerServerExited(object sender, EventArgs e)
        {
            try
            {
                m_UCAdminCommandManagerServerProc = null;
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnUCAdminCommandManagerServerExited", "UCManager Server Exited");
                // A failed relaunch is caught and logged inside StartUCAdminCommandManagerServer.
                // No further Exited events follow from the object that never started.
                StartUCAdminCommandManagerServer();
            }
            catch (Exception _e)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnUCAdminCommandManagerServerExited",
                    "Exception in OnUCAdminCommandManagerServerExited, err=" + _e.Message);
            }
        }
    }
}
