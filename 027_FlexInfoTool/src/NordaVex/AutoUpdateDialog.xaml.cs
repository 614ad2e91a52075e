/*
 * WPF window that presents the auto-update flow: it owns an AutoUpdate instance, reshapes itself
 * from each AuMessageBox state, shows download progress and passes button presses back as dialog
 * results. The host calls CheckForUpdateAuto or CheckForUpdateManual. When the user confirms a
 * finished, verified download, the window starts the installer and shuts the application down. UI
 * changes go through the Dispatcher because update events can arrive from WebClient callbacks.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace NordaVex
{
    /// <summary>
    /// Interaction logic for AutoUpdateDialog.xaml
    /// </summary>
    public partial class AutoUpdateDialog : Window
    {
        #region DLL Imports

        /// <summary>
        /// Win32 window-style index and the system-menu style bit, used by the Loaded handler.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        #endregion

        #region AutoUpdate

        private MiveLor.Helpers.AutoUpdate.IAutoUpdate AppUpdate;
        public MiveLor.Helpers.AutoUpdate.AuCheckMethod AutoUpdateCheckMethod { get; set; }

        public AutoUpdateDialog()
        {
            InitializeComponent();
            AppUpdate = new MiveLor.Helpers.AutoUpdate.AutoUpdate();
            AppUpdate.AuDialogStatus += AuDialogStatus;
            AppUpdate.AuDownloadProgress += AuDownloadProgress;
            AppUpdate.AuDownloadComplete += AuDownloadComplete;
        }
        /// <summary>
        /// Launches the installer only when the download was verified and the user pressed OK. An
        /// Abort completion, or OK after a failed download, leaves the app running.
        /// </summary>
        private void AuDownloadComplete(object sender, MiveLor.Helpers.AutoUpdate.AuCompleteEventHandle e)
        {
            if (e.FileDownloadState)
            {
                if (e.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    System.Diagnostics.Process.Start(AppUpdate.InstallerDownloadFile);
                    System.Windows.Application.Current.Shutdown();
                }
            }
        }
        public void CheckForUpdateAuto(Version RunningVersion, AppDomain Application, string AutoUpdateUrl)
        {
            AppUpdate.GetManifest(RunningVersion, MiveLor.Helpers.AutoUpdate.AuCheckMethod.Auto, Application, AutoUpdateUrl);
        }
        public void CheckForUpdateManual(Version RunningVer, AppDomain Application, string AutoUpdateUrl)
        {
            AppUpdate.GetManifest(RunningVer, MiveLor.Helpers.AutoUpdate.AuCheckMethod.Manual, Application, AutoUpdateUrl);
        }
        /// <summary>
        /// Progress can be reported off the UI thread, so the bar and its percent text are set
        /// through the Dispatcher.
        /// </summary>
        private void AuDownloadProgress(object sender, int progress)
        {
            Dispatcher.Invoke(() =>
            {
                progressBar.Value = progress;
                progressBarText.Text = string.Format("{0}%",progress);
            });
        }
        /// <summary>
        /// Applies the state first, then shows the window. Show keeps the flow running during the
        /// download, while ShowDialog makes the Yes/No or OK prompt modal. Any other MessageBoxShow
        /// value only updates the contents.
        /// </summary>
        private void AuDialogStatus(object sender, MiveLor.Helpers.AutoUpdate.AuMessageBox e)
        {
            // Set the available dialog's properties
            Dispatcher.Invoke(() =>
           {
               frmAuDialog.Height = e.Height;
               gridMaster.Height = e.Height;
               UpdateMessage.Text = e.Message;
               stackYesNo.Visibility = e.ButtonsYesNo;
               stackOK.Visibility = e.ButtonsOK;
               gridProgress.Visibility = e.GridProgress;
           });

            // Show or show as dialog the available dialog
            switch (e.MessageBoxShow)
            {
                case MiveLor.Helpers.AutoUpdate.AuShowMsgBox.Show:
                    Dispatcher.Invoke(() =>
                    {
                        Show();
                    });
                    break;
                case MiveLor.Helpers.AutoUpdate.AuShowMsgBox.ShowDialog:
                    Dispatcher.Invoke(() =>
                    {
                        ShowDialog();
                    });
                    break;
            }
        }
        /// <summary>
        /// Hides the window before forwarding Yes, because AuDialogResult at once shows the
        /// progress state in this same window.
        /// </summary>
        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                Hide();
            });
            AppUpdate.AuDialogResult(System.Windows.Forms.DialogResult.Yes);
        }
        /// <summary>
        /// AuDialogResult ignores No, so this only hides the dialog.
        /// </summary>
        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                Hide();
            });
            AppUpdate.AuDialogResult(System.Windows.Forms.DialogResult.No);
        }
        /// <summary>
        /// OK ends the flow; AuDownloadComplete then decides whether to start the installer.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                Hide();
            });
            AppUpdate.AuDialogResult(System.Windows.Forms.DialogResult.OK);
        }
        /// <summary>
        /// Clears the WS_SYSMENU style bit on the native window, removing the title-bar system menu
        /// and close button so the answer comes through the dialog's own buttons.
        /// </summary>
        private void FormAuDialog_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
        #endregion
    }
}
