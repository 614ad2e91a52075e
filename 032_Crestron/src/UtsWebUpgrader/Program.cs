/*
 * Entry point that starts the Windows Forms message loop on MainForm and passes the command-line
 * arguments through.
 */
#region

using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

#endregion

namespace UtsWebUpgrader
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // An IOException or TargetInvocationException escaping the form ends the process
                // with exit code 1000; other exceptions are not caught here.
                Application.Run(new MainForm(args));
            }
            catch (IOException)
            {
                Environment.Exit(1000);
            }
            catch (TargetInvocationException)
            {
                Environment.Exit(1000);
            }
        }
    }
}
