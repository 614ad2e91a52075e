/*
 * Stores the command-line arguments in the static Args field when startup receives any; with none,
 * Args stays null.
 */
using System.Windows;

namespace FlexInfoTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string[] Args;
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
                Args = e.Args;
        }
    }
}
