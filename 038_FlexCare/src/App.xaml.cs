using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using FlexCare.Helpers;

namespace FlexCare {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        private GlobalVars GV = GlobalVars.Instance;
        private string CurrentUser = String.Empty;
        public static String[] Args;
        bool isAdmin = false;
        /// <summary>
        /// The mutex is named, so all instances in this session share it. The first process owns
        /// it, and any other instance fails the zero-timeout WaitOne and shuts down.
        /// </summary>
        Mutex mutex = new Mutex(true, "{8F6F0AC4-B9A1-45fd-A8CF-72F04E6BDE8F}");

        [STAThread]
        private void Application_Startup(object sender, StartupEventArgs e) {
            //Allows One Instance
            if (mutex.WaitOne(TimeSpan.Zero, true)) {
                GV.LicenseAgree = FlexCareRegistry.GetEulaAgreement(); 
                if (e.Args.Length > 0) {
                    Args = e.Args;
                    // /silent is honoured only when the EULA was already accepted. Otherwise the
                    // arguments are stored, but RunSilent stays false.
                    if (Args.Any(a => a == "/silent") && GV.LicenseAgree) { //only do autorun of silent if EULA has been aggreed
                        GV.RunSilent = true;
                    }
                }
                Claim ret;
                isAdmin = IsAdmin(out ret);
                // Without administrator rights no MainWindow is created and the application shuts down.
                if (isAdmin) {
                    MainWindow mainWindow = new MainWindow();
                } else {
                    App.Current.Shutdown();
                }

                mutex.ReleaseMutex();
            } else {
                Console.WriteLine("app running ++++++++++++++++++++++++++++");
                App.Current.Shutdown();
            }
        }


        private bool IsAdmin(out Claim C) {
            WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            if (identity != null) {
                CurrentUser = identity.Name;
                WindowsPrincipal principal = new WindowsPrincipal(identity);


                List<Claim> list = new List<Claim>(principal.UserClaims);

                // S-1-5-32-544 is the well-known SID of the built-in Administrators group. A claim
                // of type GroupSid holding it marks the user as an administrator.
                Claim admin = list.Find(p => p.Type == ClaimTypes.GroupSid && p.Value.Contains("S-1-5-32-544"));
                C = admin;
                return admin != null;
            } else {
                C = null;
                return false;
            }
        }

    }
}
