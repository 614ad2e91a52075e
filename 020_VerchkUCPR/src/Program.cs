/*
 * Reads a package's version string from the UCPR.dat settings file under CRESTRON_USER, logs it,
 * and writes it with the package name as JSON. With no argument it reads the Details/Version key
 * under the name UCPR; with one argument, that argument is both the key and the name. Logger's
 * type is set before the old log is deleted, so both calls name the same log file.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace VerchkUCPR
{
    class Program
    {
        private static string UpgradeType;

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(
           string section,
           string key, string def,
           System.Text.StringBuilder retVal,
           int size,
           string filePath);

        /// <summary>
        /// Reads Section/Key through the Win32 INI reader; a missing key yields an empty string,
        /// and longer values are cut to fit the 255-character buffer.
        /// </summary>
        public static string IniReadValue(string Section, string Key)
        {
            string User = Environment.GetEnvironmentVariable("CRESTRON_USER");
            User += "\\hwSettings\\UCPR.dat";
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            int i = GetPrivateProfileString(Section, Key, "", temp,
                                            255, User);
            return temp.ToString();
        }

        static void Main(string[] args)
        {

            Vitem vers = null;
       
            if (args.Length != 0)
            {
                UpgradeType = args[0];
            }

            string Version = string.Empty;


            string localfirmver = Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");

            if (args.Length == 0)
            {
                Version = IniReadValue("Details", "Version");
                UpgradeType = "UCPR";
            }
            else
            {
                Version = IniReadValue("Details", UpgradeType);
            }

            Logger.SetType(UpgradeType);
            Logger.DeleteLogFile();

            Logger.WriteToLog("Staring Version Checker");

            Logger.WriteToLog("Version details = [" + Version + "]");

            // A value containing "Not", or an empty value, becomes "0000"; for example "1.2" stays
            // "1.2".
            if (!Version.Contains("Not"))
            {
                if (Version.Length == 0)
                {
                    Version = "0000";
                }
                vers = new Vitem(UpgradeType, Version);
            }
            else
            {
                vers = new Vitem(UpgradeType, "0000");
            }

            // Only when the argument is VERSION (any case) does a Details/Name containing "MER"
            // force "0000", replacing the value chosen above.
            if (string.Compare("VERSION", UpgradeType, true) == 0)
            {
                string MName = string.Empty;
                MName = IniReadValue("Details", "Name");
                if (MName.Contains("MER"))
                {
                    vers = new Vitem(UpgradeType, "0000");
                }
            }

            // Gives JSON such as {"PkgName":"UCPR","Version":"0000"}, written to VerchkUCPR.json
            // without an argument, otherwise to Verchk plus the argument.
            string V = Newtonsoft.Json.JsonConvert.SerializeObject(vers);
            if (args.Length == 0)
            {
                File.WriteAllText("C:\\Program Files\\Crestron\\CCS400\\Packages\\UCPR\\VerchkUCPR.json", V);
            }
            else
            {
                File.WriteAllText("C:\\Program Files\\Crestron\\CCS400\\Packages\\UCPR\\Verchk" + UpgradeType +".json", V);
            }
            Logger.WriteToLog("Exiting Version Checker");
            Environment.Exit(0);
        }
    }
}
