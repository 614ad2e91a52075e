/*
 * Runs the upgrader's start-up from the command line; the form itself only hosts the logic in
 * Initialize. Initialize creates the IPC client and the upgrade manager, links them, logs the
 * arguments, and then picks a mode by argument count. One argument names an online device. Two
 * arguments fetch the packs file and end the process with an exit code. More than two are parsed
 * as flags into manager settings. Except in the two-argument mode, the IPC client is initialized
 * with the manager last, so it sees every setting.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using UtsWebUpgrader.IPC;
using UtsWebUpgrader.Manager;
using UtsWebUpgrader.Trace;


namespace UtsWebUpgrader
{
    public partial class MainForm : Form
    {
        UtsUpgradeManager _UtsUpgradeManager;
        IpcClient m_IpcClient; //manager to launched from intranet page to communicate

        public MainForm()
        {
            UpdateTrace.TraceAlways("MainForm");
            InitializeComponent();
        }
        
        /// <summary>
        /// Used when arguments are passed. The parameterless constructor skips Initialize and
        /// leaves both fields null.
        /// </summary>
        public MainForm(string[] args)
        {
            InitializeComponent();
            Initialize(args);
        }
        private void Initialize(string[] args)
        {
            UpdateTrace.TraceAlways("Initialize");
            m_IpcClient = new IpcClient();
            _UtsUpgradeManager = new UtsUpgradeManager();
            _UtsUpgradeManager.IpcClient = m_IpcClient;

            //Debug only
            foreach (string arg in args)
            {
                // An argument whose second character is 'p' is logged as a fixed masked string
                // instead of its text. The Length check keeps one-character arguments from
                // throwing here.
                if (arg.Length > 1 && arg[1] == 'p')
                    UpdateTrace.TraceAlways("-p=***");
                else
                    UpdateTrace.TraceAlways(arg);
            }

            UpdateTrace.TraceAlways("args count =" + args.Length);
            //A request come to us from Crestron on line update web site
            if (args.Length == 1)
            {
                _UtsUpgradeManager.CrestronOnlineDevice = args[0];

                UpdateTrace.TraceAlways("Crestron Online Update requested." + args[0]);
            }
            else if (args.Length == 2)
            {
                 UpdateTrace.TraceAlways("Founded 2 args");

                 _UtsUpgradeManager.CrestronOnlineDevice  = args[0];

                 // Only args[0] is used in this mode. A false result from GetPacksFile exits with
                 // 1000 and success exits with 0, so the process ends inside the constructor and
                 // the IPC client is never initialized.
                 _UtsUpgradeManager.GetUrl();
                 string strPacketsFile = "";
                 bool fRetVal = _UtsUpgradeManager.GetPacksFile(ref strPacketsFile);

                 if (fRetVal == false)
                 {
                     //return error code
                     Environment.Exit(1000);
                 }


                Environment.Exit(0);
            }
            //Called from crestron manager and we have some command line arguments
            else if (args.Length > 2)
            {
                UpdateTrace.TraceAlways("Founded more then 2 args");

                try
                {
                    string strType = string.Empty;
                    foreach (string arg in args)
                    {

                        // Each flag is picked by its second character only. An argument shorter
                        // than two characters throws IndexOutOfRangeException, which the catch
                        // turns into exit code 2000. Because the switch is the last statement of
                        // the loop, continue and break both just move on to the next argument.
                        switch (arg[1])
                        {
                            case 'e':
                                continue;
                            case 'q':
                                continue;
                            case 's':
                                continue;
                            case 't':
                                {
                                    /*Update type (MS for module series) */
                                    strType = arg.Replace("-t=", "");
                                }
                                break;
                            case 'f':
                                // Replace removes every '-f=' in the string, so '-f=packs.xml'
                                // becomes 'packs.xml'.
                                _UtsUpgradeManager.PacksFileName = arg.Replace("-f=", "");
                                continue;
                            case 'r':
                                _UtsUpgradeManager.UseRelease = true;
                                continue;
                            case 'u':
                                {
                                    string sTemp = arg.Replace("\"","");
                                    // Quotes are stripped first and then every '-u' is removed, so
                                    // -u"name" becomes name.
                                    _UtsUpgradeManager.ProxyUser = sTemp.Replace("-u", "");
                                }
                                break;
                            case 'p':
                                {
                                    string sTemp = arg.Replace("\"", "");
                                    string sPass = sTemp.Replace("-p", "");
                                    // The password arrives Base64 encoded. Invalid Base64 throws
                                    // FormatException, which ends the process with exit code 2000
                                    // through the catch below.
                                    _UtsUpgradeManager.ProxyPassword = MainForm.Base64Decode(sPass);
                                }
                                break;
                            case 'd':
                                {
                                    string sTemp = arg.Replace("\"", "");
                                    _UtsUpgradeManager.ProxyDomain = sTemp.Replace("-d", "");
                                }
                                break;
                            case 'v':
                                {
                                    UpdateTrace.TraceAlways("Founded -v arg");
                                    _UtsUpgradeManager.VerifyUpgrade = true;
                                    UpdateTrace.TraceAlways("Will check for verification flag at end of upgrade");
                                }
                                break;

                            default:
                                continue;
                        }
                
                        

                    }

                    UpdateTrace.TraceAlways("Finish reading command line");

                }
                catch (Exception)
                {
                    // Any parse failure ends the process before the IPC client is initialized.
                    Environment.Exit(2000);
                }
            }


            // Runs last so the manager passed in already carries every setting parsed above. It is
            // reached for zero, one, or more than two arguments.
            m_IpcClient.Initialize(_UtsUpgradeManager);
        }


        /// <summary>
        /// Disposes the IPC client and nulls the field, so later calls do nothing.
        /// </summary>
        public void DisposeUpdateSvr()
        {
            if (m_IpcClient != null)
            {
                m_IpcClient.Dispose();
                m_IpcClient = null;
            }
        }
        private void AppLoaded(object sender, EventArgs e)
        {
            UpdateTrace.TraceAlways("AppLoaded");
        }
        
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Inverse of Base64Encode: decodes Base64 to bytes and reads them as UTF-8. Throws
        /// FormatException on invalid Base64.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        protected override void Dispose(bool disposing)
        {
         
            // DisposeUpdateSvr runs only inside this check, so the IPC client is released here
            // only when components is non-null.
            if( disposing && components != null ) 
            {
                components.Dispose();
                DisposeUpdateSvr();
            }
            base.Dispose( disposing );
        }
    }
}
