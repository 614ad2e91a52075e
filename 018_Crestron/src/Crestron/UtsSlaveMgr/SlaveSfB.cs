/*
 * Bridges two named-pipe peers to the IPC server as digital and serial joins. On one hardware type
 * it also watches an ini file and requests restarts of the meeting app. The plugin pipe connects
 * at once and turns ShowPlugin and PluginHidden messages into show and hide joins, while
 * SendDigital turns show and hide joins back into RequestShowPlugin messages. The agent pipe
 * connects a minute later, handshakes and subscribes, then feeds state snapshots and single
 * property changes into a cached JSON copy, a shared state object on the main window and per-field
 * joins. The restart path runs from a watcher event through a 2 s check, an ini read and a restart
 * pulse to a 30 s re-arm, limited in count per five-minute window and refused during a meeting.
 */
namespace Crestron.UtsSlaveMgr
{
    using JabraSDK;
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.IO.Pipes;
    using System.Management;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Text;
    using System.Timers;
    using Crestron.Utilities.Models.ObjectComponents.MtrCurrentState;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Crestron.Net.Utils;
    using Crestron.Net.Utils.Win32;
    using Crestron.Net.Utils.Win32.Structures;
    using Crestron.Net.Utils.Http.Bson;

    /// <summary>
    /// Initialize must run before any pipe callback or SendDigital can work, because it creates the
    /// plugin listener, starts the delay for the agent listener and sets up the restart watcher.
    /// The System.Timers callbacks and the watcher events run on thread-pool threads, so the
    /// restart fields are touched from several threads.
    /// </summary>
    internal class SlaveSfB : SlaveServerBase
    {
        /// <summary>
        /// One-shot timer that defers creation of the agent listener; OnDelayedStartTimer disposes
        /// it and sets it to null once it has fired.
        /// </summary>
        private Timer m_DelayStartTimer;
        /// <summary>
        /// Plugin pipe listener, created and connected in Initialize.
        /// </summary>
        private StreamListener skypeStreamListener;
        /// <summary>
        /// Agent pipe listener; it stays null until the delay timer fires about a minute after
        /// Initialize.
        /// </summary>
        private StreamListener teamsAgentStreamListener;

        // MTR Restart
        private FileSystemWatcher m_MTRRestartWatcher;
        /// <summary>
        /// One-shot 2 s timer that rereads the ini after a watcher event; each new check replaces
        /// the previous timer.
        /// </summary>
        private Timer m_MTRRestartCheckTimer;
        /// <summary>
        /// One-shot 30 s cooldown started after each restart request; when it fires, checks are
        /// re-armed and the ini flag is cleared.
        /// </summary>
        private Timer m_ResetMTRRestartCheckTimer;
        /// <summary>
        /// Window timer started by the first restart of a burst; when it fires, ReStartCount
        /// returns to zero.
        /// </summary>
        private Timer m_MaxMTRRestartTimer;
        private string m_MTRRestartFlagStringFile = string.Empty;
        /// <summary>
        /// Gate for restart checks: true lets a watcher event start a check, and it is cleared
        /// while a check or a restart cooldown is pending. Only Initialize on matching hardware
        /// first sets it to true, so on other hardware no check ever starts.
        /// </summary>
        private bool m_AllowRestart;
        /// <summary>
        /// Lock object for m_AllowRestart, used by SetMTRRestartFlag and GetMTRRestartFlag.
        /// </summary>
        private object m_objSync = new object();
        /// <summary>
        /// Full ini path, CRESTRON_USER plus \hwSettings\MTRRestart.ini; it stays empty until
        /// InitMtRRestartWatcher runs.
        /// </summary>
        private string _MTRRestartFile = string.Empty;
        /// <summary>
        /// Restarts requested in the current window; once it reaches MaxRetryAllow,
        /// StartMTRRestartCheckTimer refuses new checks.
        /// </summary>
        private int ReStartCount = 0;
        private int MaxRetryAllow = 5;
        /// <summary>
        /// Window length in minutes: StartMaxMTRRestartTimer multiplies it by 60000, so 5 gives
        /// 300000 ms.
        /// </summary>
        private int MaxRetryTimeSpan = 5;
        /// <summary>
        /// Latest meeting state from the agent, true when appState contains "Meeting"; restart
        /// checks are refused while it is true.
        /// </summary>
        private bool m_bInMeeting = false;
        public bool AllowRestart
        {
            get { return m_AllowRestart; }
            set { m_AllowRestart = value; }
        }
        /// <summary>
        /// Cached JSON text of the agent's currentState object; it stays empty until the first
        /// currentState message, and property changes patch it only after that.
        /// </summary>
        private string m_strTeamsCurrentStateJSON = "";
        public SlaveSfB(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
        }

        /// <summary>
        /// Called when the teams agent connection has been delayed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDelayedStartTimer(object sender, ElapsedEventArgs e)
        {
            m_DelayStartTimer.Stop();

            // The agent listener exists only from this point on, so none of the OnTeamsAgent
            // handlers can run during the first 60 s.
            teamsAgentStreamListener = new TeamsAgentStreamListener("TeamsWindowsAgentPipe");
            teamsAgentStreamListener.OnPipeMessageHandler = OnTeamsAgentMessage;
            teamsAgentStreamListener.OnPipeConnectedHandler = OnTeamsAgentConnected;
            teamsAgentStreamListener.OnPipeDisconnectedHandler = OnTeamsAgentDisconnected;
            // Handlers are assigned before ConnectPipe, so the connect callback and the first
            // messages find them in place.
            teamsAgentStreamListener.ConnectPipe();

            m_DelayStartTimer.Dispose();
            m_DelayStartTimer = null;
        }

        /// <summary>
        /// Initialize the stream listener that is to be used to communicate with SfBSlave
        /// </summary>
        public override void Initialize()
        {
            // The plugin listener connects at once; CanConnectPipe is handed over as its
            // ConnectCheckHandler so the listener can ask whether a connection is allowed.
            skypeStreamListener = new StreamListener("SkypePluginServer");
            skypeStreamListener.OnPipeMessageHandler = OnSkypeMessage;
            skypeStreamListener.OnPipeConnectedHandler = OnSkypeConnected;
            skypeStreamListener.ConnectCheckHandler = CanConnectPipe;
            skypeStreamListener.ConnectPipe();


            // 60000 ms one-shot delay; OnDelayedStartTimer then builds and connects the agent
            // pipe.
            m_DelayStartTimer = new Timer(60000);
            m_DelayStartTimer.AutoReset = false;
            m_DelayStartTimer.Elapsed += OnDelayedStartTimer;
            m_DelayStartTimer.Start();
            DbgTrace.TraceAlways("[SlaveSfB][Initialize] Checking to see if this device is a DELL");
            // Only a matching hardware string turns on AllowRestart and the ini watcher; on other
            // hardware the restart code below is never reached.
            if (IsDellDevice() == true)
            {
                DbgTrace.TraceAlways("[SlaveSfB][Initialize] It's a Dell Device...");
                AllowRestart = true;
                InitMtRRestartWatcher();
            }
            else
            {
                DbgTrace.TraceAlways("[SlaveSfB][Initialize] Not a Dell Device....");
            }
        }
        
        /// <summary>
        /// Get the CRESTRON_PROJECT path
        /// </summary>
        /// <returns></returns>
        private static string GetProjectDir()
        {
            // Returns CRESTRON_PROJECT with a trailing backslash so callers can append a file
            // name, e.g. D:\Proj becomes D:\Proj\; when the variable is unset or empty, a fixed
            // install path that already ends in a backslash is used instead.
            string strPath = "";
            strPath = System.Environment.GetEnvironmentVariable("CRESTRON_PROJECT");
            if (!string.IsNullOrEmpty(strPath))
            {
                strPath += "\\";
                return strPath;
            }

            return "C:\\Program Files\\Crestron\\CCS400\\User\\Display\\";
        }

        /// <summary>
        /// Determine whether or not it is safe to connect PluginEngine <-> PluginSlave
        /// </summary>
        /// <returns></returns>
        private bool CanConnectPipe()
        {
            // Allows the connection when the dock is connected. Otherwise it allows it only when
            // the registry value PipeConnect is exactly "True" and the project directory holds
            // Xpanel.ini or index.html. Any exception is logged and leaves the result false.
            bool bRetro = false;
            try
            {
                if (m_mainWindow.IsRigelDockConnected())
                {
                    bRetro = true;
                }
                else
                {
                    // Registry.GetValue returns null when the key is missing and "" when the value
                    // is missing; either one fails this exact, case-sensitive "True" test.
                    string strConnect = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Crestron Electronics Inc.\\RigelSettings\\", "PipeConnect", "");
                    if (strConnect == "True")
                    {
                        string strPath = GetProjectDir();
                        if (File.Exists(strPath + "Xpanel.ini") || File.Exists(strPath + "index.html"))
                        {
                            bRetro = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on CanConnectPipe, err={0}", ex.Message);
            }

            return bRetro;
        }

        /// <summary>
        /// First step of the agent handshake: send the connect message, whose clientType reply
        /// reaches ProcessTeamsAgentConnectResult. It also raises MTR_MEETING_APP_CONNECTED to 1,
        /// which OnTeamsAgentDisconnected drops back to 0.
        /// </summary>
        private void OnTeamsAgentConnected()
        {
            teamsAgentStreamListener.SendMessage(BSonUtil.jsonSerialize(new TeamsAgentConnectMessage()));

            DbgTrace.TraceAlways("[TeamsWindowsAgentPipe] OnTeamsAgentConnected");
            m_ipcServer.OnDigitalSlave(Digital.MTR_MEETING_APP_CONNECTED, 1, SlaveType.SfB, null);
        }

        private void OnTeamsAgentDisconnected()
        {
            DbgTrace.TraceAlways("[TeamsWindowsAgentPipe] OnTeamsAgentDisconnected");
            m_ipcServer.OnDigitalSlave(Digital.MTR_MEETING_APP_CONNECTED, 0, SlaveType.SfB, null);
        }

        /// <summary>
        /// The reply's content is ignored; every clientType message is answered with one Subscribe
        /// request, and the later currentState and PropertyChanged messages go to the two methods
        /// below.
        /// </summary>
        private void ProcessTeamsAgentConnectResult(string strMessage)
        {
            teamsAgentStreamListener.SendMessage(BSonUtil.jsonSerialize(new TeamsAgentMessage("98765", "Subscribe")));
        }

        /// <summary>
        /// Expects response.data.currentState with status, systemInfo and devices objects, and a
        /// roomCamera and contentCamera token under devices. If one is missing, an indexer returns
        /// null and the next index throws; OnTeamsAgentMessage then logs the error and reconnects
        /// the pipe.
        /// </summary>
        private void ProcessTeamsAgentCurrentState(string strMessage)
        {
            JObject jObject = JObject.Parse(strMessage);
            string strTeamsCurrentState = jObject["response"]["data"]["currentState"].ToString();

            // The lock is shared with readers on the main window, so the details flag and the new
            // deserialized state change together.
            lock(m_mainWindow.m_TeamsAgentCurrentStateLock)
            {
                m_mainWindow.m_HaveteamsAgentDetails = true;
                m_mainWindow.m_teamsAgentState = JsonConvert.DeserializeObject<MtrCurrentState>(strTeamsCurrentState);
            }
            m_strTeamsCurrentStateJSON = strTeamsCurrentState;


            // Pulses 1 then 0 so each new snapshot produces one rising edge on the join.
            m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_VALUES_RECEIVED, 1, SlaveType.SfB, null);
            m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_VALUES_RECEIVED, 0, SlaveType.SfB, null);

            // Each status field is forwarded only when present; when a field is absent, no join is
            // sent for it.
            if (jObject["response"]["data"]["currentState"]["status"]["exchangeSignedIn"] != null)
            {
                m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_EXCHANGE_SIGNED_IN, ((bool)jObject["response"]["data"]["currentState"]["status"]["exchangeSignedIn"] ? (short)1 : (short)0), SlaveType.SfB, null);
            }

            if (jObject["response"]["data"]["currentState"]["status"]["sfbSignedIn"] != null)
            {
                m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_SFB_SIGNED_IN, ((bool)jObject["response"]["data"]["currentState"]["status"]["sfbSignedIn"] ? (short)1 : (short)0), SlaveType.SfB, null);
            }

            if (jObject["response"]["data"]["currentState"]["status"]["teamsSignedIn"] != null)
            {
                m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_TEAMS_SIGNED_IN, ((bool)jObject["response"]["data"]["currentState"]["status"]["teamsSignedIn"] ? (short)1 : (short)0), SlaveType.SfB, null);
            }

            if (jObject["response"]["data"]["currentState"]["status"]["appState"] != null)
            {
                string appState = (string)jObject["response"]["data"]["currentState"]["status"]["appState"];
                bool fInMeeting = false;
                DbgTrace.TraceVerbose("AppState: {0}", appState);
                // Case-sensitive substring test: any appState containing "Meeting" counts as in a
                // meeting, and m_bInMeeting is what StartMTRRestartCheckTimer checks before a
                // restart.
                if (appState.Contains("Meeting") == true)
                {
                    fInMeeting = true;
                }
                m_bInMeeting = fInMeeting;
                DbgTrace.TraceAlways("[SlaveSfB][ProcessTeamsAgentCurrentState] Meeting status = " + m_bInMeeting.ToString());
                m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_IN_MEETING, (fInMeeting ? (short)1 : (short)0), SlaveType.SfB, null);
                m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_APP_STATE, appState, SlaveType.SfB, null);
            }

            if (jObject["response"]["data"]["currentState"]["status"]["teamsVersionState"] != null)
            {
                m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_TEAMS_VERSION_STATE, (string)jObject["response"]["data"]["currentState"]["status"]["teamsVersionState"], SlaveType.SfB, null);
            }

            // The presence of appVersion only triggers the query. The version sent is what
            // PowerShell reports for the installed package, or N/A on failure, and the same string
            // goes to both serial joins. RunScript runs synchronously on the pipe callback.
            if (jObject["response"]["data"]["currentState"]["systemInfo"]["appVersion"] != null)
            {
                string strSfBAppVersion = "N/A";
                RunScript("(Get-AppxPackage -User 'Skype' -Name 'Microsoft.SkypeRoomSystem' -ErrorAction SilentlyContinue).Version", ref strSfBAppVersion);

                m_ipcServer.OnSerialSlave(Serial.RIGEL_SFB_APP_VERSION, strSfBAppVersion, SlaveType.SfB, null);
                m_ipcServer.OnSerialSlave(Serial.SOFTWARE_BUILD, strSfBAppVersion, SlaveType.SfB, null);
            }

            // A camera token with no values skips the camera entirely; an object without a name
            // sends an empty string.
            if (jObject["response"]["data"]["currentState"]["devices"]["roomCamera"].HasValues == true)
            {
                DbgTrace.TraceVerbose("roomCamera: {0}", (string)jObject["response"]["data"]["currentState"]["devices"]["roomCamera"]["name"]);
                if ((string)jObject["response"]["data"]["currentState"]["devices"]["roomCamera"]["name"] != null)
                {
                    m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_ROOM_CAMERA_NAME, (string)jObject["response"]["data"]["currentState"]["devices"]["roomCamera"]["name"], SlaveType.SfB, null);
                }
                else
                {
                    m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_ROOM_CAMERA_NAME, "", SlaveType.SfB, null);
                }
            }

            if (jObject["response"]["data"]["currentState"]["devices"]["contentCamera"].HasValues == true)
            {
                DbgTrace.TraceVerbose("contentCamera: {0}", (string)jObject["response"]["data"]["currentState"]["devices"]["contentCamera"]["name"]);
                if ((string)jObject["response"]["data"]["currentState"]["devices"]["contentCamera"]["name"] != null)
                {
                    m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_CONTENT_CAMERA_NAME, (string)jObject["response"]["data"]["currentState"]["devices"]["contentCamera"]["name"], SlaveType.SfB, null);
                }
                else
                {
                    m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_CONTENT_CAMERA_NAME, "", SlaveType.SfB, null);
                }
            }
        }

        /// <summary>
        /// A PropertyChanged message carries parameters.type, name and newValue; the cached
        /// snapshot is patched first and the value is forwarded after. For example, type status,
        /// name teamsSignedIn and newValue true set status.teamsSignedIn in the cache,
        /// re-deserialize the shared state, pulse VALUES_RECEIVED and set TEAMS_SIGNED_IN to 1.
        /// </summary>
        private void ProcessTeamsAgentPropertyChanged(string strMessage)
        {

            JObject jObject = JObject.Parse(strMessage);

            // With no snapshot yet there is nothing to patch, but the joins below are still sent.
            if (m_strTeamsCurrentStateJSON != "")
            {
                JObject jObject2 = JObject.Parse(m_strTeamsCurrentStateJSON);
                string sType = (string)jObject["parameters"]["type"];
                string sName = (string)jObject["parameters"]["name"];
                DbgTrace.TraceVerbose("OnTeamsAgentMessage - PropertyChanged - Replacing {0}.{1} with {2}", sType, sName, jObject["parameters"]["newValue"].ToString());
                if(jObject2[sType][sName] !=jObject["parameters"]["newValue"])
                {
                    // Replaces or adds the property under the type object; that type object must
                    // already exist in the cache, or the indexer returns null and the assignment
                    // throws.
                    jObject2[sType][sName] = jObject["parameters"]["newValue"];
                    // The whole patched snapshot is serialized again, so the cache and the shared
                    // state on the main window hold the same content.
                    string RetroValue = jObject2.ToString();
                    lock (m_mainWindow.m_TeamsAgentCurrentStateLock)
                    {
                        m_mainWindow.m_HaveteamsAgentDetails = true;
                        m_mainWindow.m_teamsAgentState = JsonConvert.DeserializeObject<MtrCurrentState>(RetroValue);
                    }
                    m_strTeamsCurrentStateJSON = RetroValue;

                    m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_VALUES_RECEIVED, 1, SlaveType.SfB, null);
                    m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_VALUES_RECEIVED, 0, SlaveType.SfB, null);
                }
            }

            // Only the listed status names are forwarded; other names under status update the
            // cache but send no join.
            if ((string)jObject["parameters"]["type"] == "status")
            {
                string name = (string)jObject["parameters"]["name"];
                if (name == "exchangeSignedIn")
                {
                    m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_EXCHANGE_SIGNED_IN, ((bool)jObject["parameters"]["newValue"] ? (short)1 : (short)0), SlaveType.SfB, null);
                }
                else if (name == "sfbSignedIn")
                {
                    m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_SFB_SIGNED_IN, ((bool)jObject["parameters"]["newValue"] ? (short)1 : (short)0), SlaveType.SfB, null);
                }
                else if (name == "teamsSignedIn")
                {
                    m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_TEAMS_SIGNED_IN, ((bool)jObject["parameters"]["newValue"] ? (short)1 : (short)0), SlaveType.SfB, null);
                }
                else if (name == "teamsVersionState")
                {
                    m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_TEAMS_VERSION_STATE, (string)jObject["parameters"]["newValue"], SlaveType.SfB, null);
                }
                else if (name == "appState")
                {
                    string appState = (string)jObject["parameters"]["newValue"];
                    bool fInMeeting = false;
                    DbgTrace.TraceVerbose("AppState: {0}", appState);
                    // Same substring rule as in ProcessTeamsAgentCurrentState, so both paths agree
                    // on what counts as being in a meeting.
                    if (appState.Contains("Meeting") == true)
                    {
                        fInMeeting = true;
                    }
                    m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_APP_STATE, appState, SlaveType.SfB, null);
                    m_ipcServer.OnDigitalSlave(Digital.RIGEL_MTR_APP_IN_MEETING, (fInMeeting ? (short)1 : (short)0), SlaveType.SfB, null);
                    m_bInMeeting = fInMeeting;
                    DbgTrace.TraceAlways("[SlaveSfB][ProcessTeamsAgentPropertyChanged] Meeting status = " + m_bInMeeting.ToString());
                }
            }

            // Unlike the snapshot path, the version comes straight from newValue and no PowerShell
            // query runs.
            if ((string)jObject["parameters"]["type"] == "systemInfo" && (string)jObject["parameters"]["name"] == "appVersion")
            {
                m_ipcServer.OnSerialSlave(Serial.RIGEL_SFB_APP_VERSION, (string)jObject["parameters"]["newValue"], SlaveType.SfB, null);
                m_ipcServer.OnSerialSlave(Serial.SOFTWARE_BUILD, (string)jObject["parameters"]["newValue"], SlaveType.SfB, null);
            }

            if ((string)jObject["parameters"]["type"] == "devices" && (string)jObject["parameters"]["name"] == "roomCamera")
            {
                // An empty object or a null newValue has no values, so the camera name join is
                // cleared to an empty string.
                if (jObject["parameters"]["newValue"].HasValues == true)
                {
                    m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_ROOM_CAMERA_NAME, (string)jObject["parameters"]["newValue"]["name"], SlaveType.SfB, null);
                    DbgTrace.TraceVerbose("Room Camera Name Found: {0}", (string)jObject["parameters"]["newValue"]["name"]);
                }
                else
                {
                    m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_ROOM_CAMERA_NAME, "", SlaveType.SfB, null);
                    DbgTrace.TraceVerbose("Room Camera Name Found (null object): {0}", "");
                }
            }

            if ((string)jObject["parameters"]["type"] == "devices" && (string)jObject["parameters"]["name"] == "contentCamera")
            {
                if (jObject["parameters"]["newValue"].HasValues == true)
                {
                    m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_CONTENT_CAMERA_NAME, (string)jObject["parameters"]["newValue"]["name"], SlaveType.SfB, null);
                    DbgTrace.TraceVerbose("Content Camera Name Found: {0}", (string)jObject["parameters"]["newValue"]["name"]);
                }
                else
                {
                    m_ipcServer.OnSerialSlave(Serial.RIGEL_MTR_APP_CONTENT_CAMERA_NAME, "", SlaveType.SfB, null);
                    DbgTrace.TraceVerbose("Content Camera Name Found (null object): {0}", "");
                }
            }
        }

        /// <summary>
        /// Dispatches on substrings of the raw text, and the first match wins: a message containing
        /// clientType is always treated as the handshake reply, even if it also contains
        /// currentState. Any exception from parsing or processing is logged, and the agent pipe is
        /// reconnected.
        /// </summary>
        private void OnTeamsAgentMessage(string strMessage)
        {
            try
            {
                if (strMessage.Contains("clientType"))
                {
                    DbgTrace.TraceAlways("OnTeamsAgentMessage - Found clientType in message.");
                    ProcessTeamsAgentConnectResult(strMessage);
                }
                else if (strMessage.Contains("currentState"))
                {
                    DbgTrace.TraceAlways("OnTeamsAgentMessage - Found currentState in message.");
                    ProcessTeamsAgentCurrentState(strMessage);
                }
                else if (strMessage.Contains("notification") && strMessage.Contains("PropertyChanged"))
                {
                    DbgTrace.TraceAlways("OnTeamsAgentMessage - Found PropertyChanged in message.");
                    ProcessTeamsAgentPropertyChanged(strMessage);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception in OnTeamsAgentMessage, err={0}", ex.Message);
                teamsAgentStreamListener.ReconnectPipe();
            }
        }

        /// <summary>
        /// Sends the connect message on every connection of the plugin pipe.
        /// </summary>
        private void OnSkypeConnected()
        {
            skypeStreamListener.SendMessage(BSonUtil.jsonSerialize(new SkypeConnectMessage()));
        }

        /// <summary>
        /// ShowPlugin is tested first, so a message containing both markers counts as a show;
        /// messages with neither marker are ignored.
        /// </summary>
        private void OnSkypeMessage(string strMessage)
        {
            if (strMessage.Contains("ShowPlugin"))
            {
                DbgTrace.TraceAlways("[SFB] SlaveSfB ShowPlugin Message.  Send Show to Engine. Joins 27726[1],18503[1],18503[0]");
                // MTR is connected - send a loadplugin to plugin engine
                m_ipcServer.OnDigitalSlave(Digital.CCS300_SHOW_PROJECT_INTERNAL, 1, SlaveType.SfB, null);

                // HD CS - show project
                m_ipcServer.OnDigitalSlave(Digital.HDCS_SHOW_PROJECT, 1, SlaveType.SfB, null); 
                m_ipcServer.OnDigitalSlave(Digital.HDCS_SHOW_PROJECT, 0, SlaveType.SfB, null);
            }
            else if (strMessage.Contains("PluginHidden"))
            {
                DbgTrace.TraceAlways("[SFB] SlaveSfB PluginHidden Message.  Send Hide to Engine. Joins 27726[1],18504[1],18504[0]");
                // MTR is disconnected - send an unloadplugin to plugin engine
                m_ipcServer.OnDigitalSlave(Digital.CCS300_SHOW_PROJECT_INTERNAL, 0, SlaveType.SfB, null);

                // HD CS - Hide project
                m_ipcServer.OnDigitalSlave(Digital.HDCS_HIDE_PROJECT, 1, SlaveType.SfB, null);
                m_ipcServer.OnDigitalSlave(Digital.HDCS_HIDE_PROJECT, 0, SlaveType.SfB, null);
            }
        }

        /// <summary>
        /// Only a value of 1 acts, so a press-and-release pair sends a single message; a value of 0
        /// and any other join are ignored. Send failures are logged and swallowed.
        /// </summary>
        public override void SendDigital(int iJoin, int iValue)
        {

            DbgTrace.TraceAlways("[SFB] Rec Digital for SFB Slave j={0} v={1} ", iJoin, iValue);
            try
            {
                if (iValue == 1)
                {
                    switch (iJoin)
                    {
                        // HD CS
                        case (int)Digital.HDCS_SHOW_PROJECT:
                            DbgTrace.TraceAlways("[SFB] send RequestShowPlugin - true");
                            skypeStreamListener.SendMessage(BSonUtil.jsonSerialize(new SkypeMessage("RequestShowPlugin", true)));
                            break;
                        case (int)Digital.HDCS_HIDE_PROJECT:
                            DbgTrace.TraceAlways("[SFB] send RequestShowPlugin - false");
                            skypeStreamListener.SendMessage(BSonUtil.jsonSerialize(new SkypeMessage("RequestShowPlugin", false)));
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("[SFB] Exception SlaveSfb-SendDigital, err={0}", e.Message);
            }
        }

        /// <summary>
        /// Sets up the file watcher
        /// </summary>
        private void InitMtRRestartWatcher()
        {
            try
            {
                // _MTRRestartFile is the file that the check and reset code read and write; the
                // watcher below watches the directory that holds it.
                _MTRRestartFile = System.Environment.GetEnvironmentVariable("CRESTRON_USER");
                _MTRRestartFile = _MTRRestartFile + @"\hwSettings\MTRRestart.ini";

                DbgTrace.TraceAlways("[SlaveSfB][InitMtRRestartWatcher] Starting File watcher for MTR Restart");
                m_MTRRestartWatcher = new FileSystemWatcher();
                m_MTRRestartFlagStringFile = string.Empty;
                m_MTRRestartFlagStringFile = System.Environment.GetEnvironmentVariable("CRESTRON_USER");
                m_MTRRestartFlagStringFile = m_MTRRestartFlagStringFile + @"\hwSettings";
                // The Path setter throws when the directory does not exist; the catch then logs
                // it, and no restart monitoring runs.
                m_MTRRestartWatcher.Path = m_MTRRestartFlagStringFile;

                m_MTRRestartWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                // The filter limits events to this one file name within the watched directory.
                m_MTRRestartWatcher.Filter = "MTRRestart.ini";
                m_MTRRestartWatcher.EnableRaisingEvents = true;

                m_MTRRestartWatcher.Changed += new FileSystemEventHandler(OnMTRRestartWatcher_Changed);
                m_MTRRestartWatcher.Created += new FileSystemEventHandler(OnMTRRestartWatcher_Created);
                m_MTRRestartWatcher.Deleted += new FileSystemEventHandler(OnMTRRestartWatcher_Deleted);
                m_MTRRestartWatcher.Error += new ErrorEventHandler(OnMTRRestartWatcher_Error);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[SlaveSfB][InitMtRRestartWatcher] Exception ERROR: " + e);
            }
        }

        /// <summary>
        /// Watcher errors are only logged; the watcher is neither recreated nor restarted here.
        /// </summary>
        private void OnMTRRestartWatcher_Error(object sender, ErrorEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways("[SlaveSfB][OnMTRRestartWatcher_Error] " + e.GetException());
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SlaveSfB][OnMTRRestartWatcher_Error] Exception ERROR: " + ex);
            }
        }

        /// <summary>
        /// A deletion is only logged; the restart count and the gate flag are left unchanged.
        /// </summary>
        private void OnMTRRestartWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            DbgTrace.TraceAlways("[SlaveSfB][OnMTRRestartWatcher_Deleted] ");
        }

        /// <summary>
        /// Created and Changed both lead to the same gated check. A watcher can raise several
        /// events for one write, and the cleared AllowRestart flag turns the repeats away.
        /// </summary>
        private void OnMTRRestartWatcher_Created(object sender, FileSystemEventArgs e)
        {

            DbgTrace.TraceAlways("[SlaveSfB][OnMTRRestartWatcher_Created] Detect create of the Restart MTR flag file ");
            StartMTRRestartCheckTimer();
        }

        private void OnMTRRestartWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            DbgTrace.TraceAlways("[SlaveSfB][OnMTRRestartWatcher_Changed] Detected change in Restart MTR flag file ");
            StartMTRRestartCheckTimer();
        }

        /// <summary>
        /// The gates run in order: restart count, then meeting state, then AllowRestart. For
        /// example, with ReStartCount at 5 the request is refused and the ini flag is written back
        /// to 0, so it is dropped rather than run later. A meeting also drops the request instead
        /// of deferring it.
        /// </summary>
        private void StartMTRRestartCheckTimer()
        {
            try
            {
                if (ReStartCount < MaxRetryAllow)
                {
                    DbgTrace.TraceAlways("[SlaveSfB][StartMTRRestartCheckTimer] First need to check if device is in meeting");
                    if (m_bInMeeting == false)
                    {
                        DbgTrace.TraceAlways("[SlaveSfB][StartMTRRestartCheckTimer] Not in meeting");
                        if (GetMTRRestartFlag() == true)
                        {
                            //Dont allow watcher to get fired again until MTREngine has started work
                            SetMTRRestartFlag(false);
                            DbgTrace.TraceAlways("[SlaveSfB][StartMTRRestartCheckTimer] AllowRestart == true. So setting timer to check status in file");
                            // The previous check timer is stopped and unhooked, so at most one
                            // pending check can fire.
                            if (m_MTRRestartCheckTimer != null)
                            {
                                m_MTRRestartCheckTimer.Stop();
                                m_MTRRestartCheckTimer.Elapsed -= OnMTRRestartCheckTimer_Elapsed;
                                m_MTRRestartCheckTimer = null;
                            }
                            // 2000 ms one-shot; the ini file is read only when it elapses, in
                            // CheckMTRRestartWatcherChanged.
                            m_MTRRestartCheckTimer = new Timer(2000);
                            m_MTRRestartCheckTimer.AutoReset = false;
                            m_MTRRestartCheckTimer.Elapsed += OnMTRRestartCheckTimer_Elapsed;
                            m_MTRRestartCheckTimer.Start();
                        }
                        else
                        {
                            DbgTrace.TraceAlways("[SlaveSfB][StartMTRRestartCheckTimer] AllowRestart == false, So must be Processing a existing event");
                        }
                    }
                    else
                    {
                        DbgTrace.TraceAlways("[SlaveSfB][StartMTRRestartCheckTimer] In meeting - Reset MTR restart ini value to false");
                        ResetRestartFlag();
                    }

                }
                else
                {
                    DbgTrace.TraceAlways("[SlaveSfB][StartMTRRestartCheckTimer] Hit max restart in a default Time span ");
                    ResetRestartFlag();
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[SlaveSfB][InitMtRRestartWatcher] Exception ERROR: " + e);
            }
        }

        /// <summary>
        /// Started after each restart request; AllowRestart stays false during these 30000 ms, so
        /// no further check can start in that time.
        /// </summary>
        private void ResetMTRRestartCheckTimer()
        {
            try
            {
                DbgTrace.TraceAlways("[SlaveSfB][ResetMTRRestartCheckTimer] Start a timer to reset the Flag that will allow restart of MTR app");
                if (m_ResetMTRRestartCheckTimer != null)
                {
                    m_ResetMTRRestartCheckTimer.Stop();
                    m_ResetMTRRestartCheckTimer.Elapsed -= OnResetMTRRestartCheckTimer_Elapsed;
                    m_ResetMTRRestartCheckTimer = null;
                }
                m_ResetMTRRestartCheckTimer = new Timer(30000);
                m_ResetMTRRestartCheckTimer.AutoReset = false;
                m_ResetMTRRestartCheckTimer.Elapsed += OnResetMTRRestartCheckTimer_Elapsed;
                m_ResetMTRRestartCheckTimer.Start();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[SlaveSfB][ResetMTRRestartCheckTimer] Exception ERROR: " + e);
            }
        }

        /// <summary>
        /// At the end of the cooldown, checks are re-armed and the ini flag is cleared again, so a
        /// restart=1 written during the cooldown is dropped.
        /// </summary>
        private void OnResetMTRRestartCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DbgTrace.TraceAlways("[SlaveSfB][OnResetMTRRestartCheckTimer_Elapsed] Reset the restart MTR App flag to true");
            SetMTRRestartFlag(true);
            DbgTrace.TraceAlways("[SlaveSfB][OnResetMTRRestartCheckTimer_Elapsed] Reset MTR restart ini value to false");
            ResetRestartFlag();
        }

        private void OnMTRRestartCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DbgTrace.TraceAlways("[SlaveSfB][OnMTRRestartCheckTimer_Elapsed] Timer hit");
            CheckMTRRestartWatcherChanged();

        }

        /// <summary>
        /// Reads the restart key from the MTR section into a 255-character buffer, with "" when it
        /// is missing; only the exact text "1" requests a restart. Any other value re-arms the gate
        /// at once, with no restart.
        /// </summary>
        private void CheckMTRRestartWatcherChanged()
        {
            try
            {
                string RetroValue = string.Empty;
                StringBuilder sb = new StringBuilder(255);
                PInvoke.GetPrivateProfileString("MTR", "restart", "", sb, 255, _MTRRestartFile);
                if (sb.ToString() == "1")
                {
                    DbgTrace.TraceAlways("[SlaveSfB][CheckMTRRestartWatcherChanged] Ini file Restart value == true(1), So going to send Restart Join");
                    // The restart is requested before the flag is cleared. The write in
                    // ResetRestartFlag can raise another Changed event, which meets AllowRestart
                    // still false and is turned away.
                    RequestMTRReStart();
                    DbgTrace.TraceAlways("[SlaveSfB][CheckMTRRestartWatcherChanged] Reset MTR restart ini value to false");
                    ResetRestartFlag();
                }
                else
                {
                    DbgTrace.TraceAlways("[SlaveSfB][CheckMTRRestartWatcherChanged] Restart value in ini file == " + sb.ToString() + ", So not going to call to send Restart Join, and going to reset the Allow check flag");
                    SetMTRRestartFlag(true);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[SlaveSfB][CheckMTRRestartWatcherChanged] Exception ERROR: " + e);
            }
        }

        /// <summary>
        /// Pulses TEAMS_APP_RESTART and counts the request. For example, the first request at count
        /// 0 starts the five-minute window and the count becomes 1, and the fifth makes it 5. A
        /// sixth request within the window is refused until OnMaxMTRRestartTimer_Elapsed zeroes the
        /// count; later restarts do not extend the window.
        /// </summary>
        private void RequestMTRReStart()
        {
            try
            {
                DbgTrace.TraceAlways("[SlaveSfB][RequestMTRReStart] Sending restart Join [TEAMS_APP_RESTART] to firmware");
                m_ipcServer.OnDigitalSlave(Digital.TEAMS_APP_RESTART, 1, SlaveType.SfB, null);
                m_ipcServer.OnDigitalSlave(Digital.TEAMS_APP_RESTART, 0, SlaveType.SfB, null);
                ResetMTRRestartCheckTimer();

                if (ReStartCount == 0)
                {
                    StartMaxMTRRestartTimer();
                }
                ReStartCount = ReStartCount + 1;
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[SlaveSfB][RequestMTRReStart] Exception ERROR: " + e);
            }
        }

        /// <summary>
        /// Writes the gate under m_objSync; the AllowRestart property reads and writes the same
        /// field without the lock.
        /// </summary>
        private void SetMTRRestartFlag(bool s)
        {
            DbgTrace.TraceAlways("[SlaveSfB][SetMTRRestartFlag] Resetting the allow MTR check flag to " + s.ToString());
            lock (m_objSync)
            {
                m_AllowRestart = s;
            }
        }

        /// <summary>
        /// Reads the gate under the same lock used by SetMTRRestartFlag.
        /// </summary>
        private bool GetMTRRestartFlag()
        {
            bool f = false;
            lock (m_objSync)
            {
                f = m_AllowRestart;
            }
            return f;
        }

        /// <summary>
        /// One-shot timer of 60000 * MaxRetryTimeSpan ms; any previous window timer is stopped and
        /// unhooked before the new one starts.
        /// </summary>
        private void StartMaxMTRRestartTimer()
        {
            try
            {
                DbgTrace.TraceAlways("[SlaveSfB][StartMaxMTRRestartTimer] Start a timer to reset the Flag that will allow restart of MTR app");
                if (m_MaxMTRRestartTimer != null)
                {
                    m_MaxMTRRestartTimer.Stop();
                    m_MaxMTRRestartTimer.Elapsed -= OnMaxMTRRestartTimer_Elapsed;
                    m_MaxMTRRestartTimer = null;
                }
                m_MaxMTRRestartTimer = new Timer(60000 * MaxRetryTimeSpan);
                m_MaxMTRRestartTimer.AutoReset = false;
                m_MaxMTRRestartTimer.Elapsed += OnMaxMTRRestartTimer_Elapsed;
                m_MaxMTRRestartTimer.Start();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[SlaveSfB][StartMaxMTRRestartTimer] Exception ERROR: " + e);
            }
        }

        private void OnMaxMTRRestartTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DbgTrace.TraceAlways("[SlaveSfB][OnMaxMTRRestartTimer_Elapsed] Reset ReStartCount back to Zero");
            ReStartCount = 0;
        }

        /// <summary>
        /// True only for the exact values D7 and d7 of the Hardware registry string; other casings,
        /// extra whitespace, an empty string or null all give false.
        /// </summary>
        private bool IsDellDevice()
        {
            bool fRetro = false;
            String HWStr = string.Empty;
   
            HWStr = RegHardwareString();
            if (HWStr == "D7" || HWStr == "d7")
            {
                return true;
            }
            return fRetro;
        }

        /// <summary>
        /// Reads Hardware under the ImageSettings key, giving "" when the value is missing and null
        /// when the key is missing; exceptions are logged and leave "".
        /// </summary>
        public string RegHardwareString()
        {
            string strHardware = string.Empty;
            try
            {
                string RegHardware = @"HKEY_LOCAL_MACHINE" + "\\SOFTWARE\\Crestron Electronics Inc.\\ImageSettings";
                strHardware = (string)Microsoft.Win32.Registry.GetValue(RegHardware, "Hardware", "");
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SlaveSfB][RegHardwareString] Exception on call RegHardwareString ex=" + ex.Message);
            }

            return strHardware;
        }

        /// <summary>
        /// Rewrites the ini only when restart is exactly "1", so any other value is left untouched.
        /// The write of "0" can itself raise a watcher Changed event.
        /// </summary>
        public void ResetRestartFlag()
        {
            DbgTrace.TraceAlways("[SlaveSfB][ResetRestartFlag] First check reset flag status");
            StringBuilder sb = new StringBuilder(255);
            PInvoke.GetPrivateProfileString("MTR", "restart", "", sb, 255, _MTRRestartFile);
            if (sb.ToString() == "1")
            {
                DbgTrace.TraceAlways("[SlaveSfB][ResetRestartFlag] Restart Flag Value == true(1), so reset to false(0)");
                PInvoke.WritePrivateProfileString("MTR", "restart", "0", _MTRRestartFile);
            }
            else
            {
                DbgTrace.TraceAlways("[SlaveSfB][ResetRestartFlag] Restart Flag Value  == False(0), so do nothing");
            }
        }

        /// <summary>
        /// Get app version
        /// </summary>
        /// <param name="psScript"></param>
        /// <param name="version"></param>
        public static void RunScript(string psScript, ref string version)
        {
            // Runs the script in a new runspace and returns its text output through version, or
            // N/A when any step throws.
            version = "N/A";
            try
            {
                // create Powershell runspace
                Runspace runspace = RunspaceFactory.CreateRunspace();

                // open it
                runspace.Open();

                // create a pipeline and feed it the script text
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.AddScript(psScript);
                // add an extra command to transform the script output objects into nicely formatted strings
                pipeline.Commands.Add("Out-String");

                // execute the script
                Collection<PSObject> results = pipeline.Invoke();

                // close the runspace
                runspace.Close();

                // The output objects are joined in order; an empty result set leaves "" here
                // rather than N/A.
                string WorkString = "";
                // convert the script result into a single string
                foreach (PSObject obj in results)
                {
                    WorkString += obj.ToString();
                }
                // An empty trim array makes TrimStart and TrimEnd remove white space, such as the
                // line breaks in Out-String output.
                WorkString = WorkString.TrimStart(new char[] { }).TrimEnd(new char[] { });
                DbgTrace.TraceVerbose("[SlaveSfB] MTR App version:" + WorkString.ToString());

                version = WorkString.ToString();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceVerbose(string.Format("[SlaveSfB] Error reading MTR App version: Exception: {0}", ex));
                version = "N/A";
            }
        }
    }
}
