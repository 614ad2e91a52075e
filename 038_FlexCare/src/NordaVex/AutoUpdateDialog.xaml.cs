/*
 * Wraps an auto-update engine in a WPF window. The constructor subscribes to the engine's status,
 * progress and completion events, and the two public check methods start a manifest lookup in
 * automatic or manual mode. Each status message resizes the window, sets its text and chooses
 * which button row or progress grid is visible, and it may also show the window modeless or modal.
 * Each button hides the window, raises AutoUpdateDialogEvent with the matching result and passes
 * the same result back to the engine. When a finished download is confirmed with OK, the
 * downloaded installer is started and the application shuts down.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MiveLor.Helpers.AutoUpdate;

using System.Windows.Threading;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;

namespace NordaVex
{
    public partial class AutoUpdateDialog : Window
    {
        /// <summary>
        /// Created once in the constructor. Every check request and every button answer goes
        /// through this one instance.
        /// </summary>
        private IAutoUpdate AppUpdate;
        public AuCheckMethod AutoUpdateCheckMethod { get; set; }

        /// <summary>
        /// GWL_STYLE is the window-style index for GetWindowLong and SetWindowLong. Clearing the
        /// WS_SYSMENU bit on load removes the title-bar icon and its buttons.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// AutoUpdate dialog EventHandler
        /// </summary>
        public event EventHandler<System.Windows.Forms.DialogResult> AutoUpdateDialogEvent;

        public AutoUpdateDialog()
        {
            InitializeComponent();

            // The handlers are attached before any GetManifest call can be made, so every status
            // event that a check raises reaches this window.
            AppUpdate = new AutoUpdate();
            AppUpdate.AuDialogStatus += AuDialogStatus;
            AppUpdate.AuDownloadProgress += AuDownloadProgress;
            AppUpdate.AuDownloadComplete += AuDownloadComplete; 
        }

        private void AuDownloadComplete(object sender, AuCompleteEventHandle e)
        {
            // If File Downloaded
            if (e.FileDownloadState)
            {
                // OK after a completed download starts the installer file by its path. Shutdown
                // follows at once, without waiting for the installer to finish.
                if(e.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // Start msi, using installer file name in AutoUpdate class - InstallerDownloadFile property
                    Process.Start(AppUpdate.InstallerDownloadFile);
                    Application.Current.Shutdown();
                }
            }
            else
            {
                // A download that did not finish reaches subscribers only when its result is
                // Abort. Any other result is ignored here.
                if (e.DialogResult == System.Windows.Forms.DialogResult.Abort)
                {
                    this.AutoUpdateDialogEvent?.Invoke(this, System.Windows.Forms.DialogResult.Abort);
                }
            }
        }

        // Public method. Checks manifest for newer version date
        // This will invoke the AutoUpdateDialog to show, if needed
        public void CheckForUpdateAuto(Version RunningVersion, AppDomain Application, string AutoUpdateUrl)
        {
            // Use GetManifest async method to retrieve Manifest.  Method will raise event
            // to AutoUpdate Dialog
            AppUpdate.GetManifest(RunningVersion, AuCheckMethod.Auto, Application, AutoUpdateUrl);
        }
        // Manual update request
        // User clicked Check for Update in Help Menu
        public void CheckForUpdateManual(Version RunningVer, AppDomain Application, string AutoUpdateUrl)
        {
            AppUpdate.GetManifest(RunningVer, AuCheckMethod.Manual, Application, AutoUpdateUrl);
        }

        /// <summary>
        /// The engine can raise this event off the UI thread, so the controls are updated through
        /// Dispatcher.Invoke. For example, a progress of 42 shows as "42%".
        /// </summary>
        private void AuDownloadProgress(object sender, int progress)
        {
            // Update the download progress
            this.Dispatcher.Invoke(() =>
            {
                progressBar.Value = progress;
                progressBarText.Text = String.Format("{0}%", progress) ;
            });
        }

        private void AuDialogStatus(object sender, AuMessageBox e)
        {
            // Form message was received. Populate the MsgBox text and button visibility
            this.Dispatcher.Invoke(() =>
            {
                // Content is updated before the show decision below, so the window never appears
                // with the previous message.
                frmAuDialog.Height = e.Height;
                UpdateMessage.Text = e.Message;
                stackYesNo.Visibility = e.ButtonsYesNo;
                stackOK.Visibility = e.ButtonsOK;
                gridProgress.Visibility = e.GridProgress;
            });

            // Show dialog, if flag is set
            switch (e.MessageBoxShow)
            {
                // None only refreshes the contents. Show opens the window modeless. ShowDialog
                // blocks the invoking call until the window closes.
                case AuShowMsgBox.None:
                    break;
                case AuShowMsgBox.Show:
                    this.Dispatcher.Invoke(() => this.Show());
                    break;
                case AuShowMsgBox.ShowDialog:
                    this.Dispatcher.Invoke(() => this.ShowDialog());
                    break;
            }
        }

        /// <summary>
        /// The window is hidden first, then subscribers are told, then the engine gets the same
        /// Yes. The No and OK handlers below follow this same order.
        /// </summary>
        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            // Hide dialog
            this.Dispatcher.Invoke(() => this.Hide());

            // Send DialogResult to calling application
            AutoUpdateDialogEvent?.Invoke(this, System.Windows.Forms.DialogResult.Yes);
            AppUpdate.AuDialogResult(System.Windows.Forms.DialogResult.Yes);
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() => this.Hide());
            AutoUpdateDialogEvent?.Invoke(this, System.Windows.Forms.DialogResult.No);
            AppUpdate.AuDialogResult(System.Windows.Forms.DialogResult.No);
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() => this.Hide());
            AutoUpdateDialogEvent?.Invoke(this, System.Windows.Forms.DialogResult.OK);
            AppUpdate.AuDialogResult(System.Windows.Forms.DialogResult.OK);
        }

        private void FormAuDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Hide icon in Window Titlebar
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                // Reads the current style, masks out the system-menu bit and writes the result
                // back. For example, a style of 0x16CF0000 becomes 0x16C70000.
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
           
        }
    }
}
