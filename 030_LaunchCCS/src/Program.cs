using System;
using System.Windows.Forms;

namespace LaunchCCS
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application. Form1 starts the programs from its
        /// constructor and ends the process with their exit code.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
