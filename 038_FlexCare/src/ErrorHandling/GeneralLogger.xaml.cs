/*
 * Window that shows the shared GlobalVars general log as text, one item per line; the text is
 * rebuilt from scratch when the window opens and on each Refresh click, so repeated refreshes do
 * not duplicate lines.
 */
using FlexCare.Helpers;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;

namespace FlexCare.ErrorHandling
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

        private void ShowLogs()
        {
            txtLogs.Text = string.Empty;
            foreach (var s in GV.GeneralLogger)
            {
                txtLogs.Text += s + System.Environment.NewLine;
            }
        }
    }
}
