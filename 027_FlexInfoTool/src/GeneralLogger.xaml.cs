/*
 * A WPF window that writes the shared GlobalVars.GeneralLogger entries into a text box, one entry
 * per line. It does this when the window opens and again on each Refresh click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using FlexInfoTool;
using static FlexInfoTool.GlobalVars;

namespace FlexInfoTool
{
    /// <summary>
    /// Interaction logic for GeneralLogger.xaml
    /// </summary>
    public partial class GeneralLogger : Window
    {
        GlobalVars GV = GlobalVars.Instance;
        public GeneralLogger()
        {
            InitializeComponent();
            ShowLogs();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            ShowLogs();
        }

        /// <summary>
        /// Write the General Logs to the screen.
        /// </summary>
        private void ShowLogs()
        {
            // Clearing first makes each refresh a full rebuild, so earlier entries are not shown
            // twice.
            txtLogs.Clear();
            foreach (string Log in GV.GeneralLogger)
            {
                txtLogs.AppendText(Log + Environment.NewLine);
            }
        }
    }
}
