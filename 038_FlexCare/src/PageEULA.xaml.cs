/*
 * License agreement page. Ticking the checkbox records agreement in the shared GlobalVars instance
 * and enables Next through ButtonNextEnabled. Continue acts only once agreement is recorded: it
 * clears the license-page flag and raises LicenseAgreeEvent with true. Links open in the system's
 * default handler.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics.SymbolStore;
using FlexCare.Helpers;

namespace FlexCare
{
    /// <summary>
    /// Interaction logic for PageEULA.xaml
    /// </summary>
    public partial class PageEULA : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared singleton, so the agreement and page flags set here are visible to any other code
        /// using GlobalVars.Instance.
        /// </summary>
        GlobalVars GV = GlobalVars.Instance;

        public event EventHandler<bool> LicenseAgreeEvent;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string PropertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        private bool _ButtonNextEnabled = false;
        public bool ButtonNextEnabled
        {
            get { return _ButtonNextEnabled; }
            set { _ButtonNextEnabled = value; RaisePropertyChanged("ButtonNextEnabled"); }
        }

        public PageEULA()
        {
            InitializeComponent();
        }

        private void LegalLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute true lets the system open the URL with its default handler. Setting
            // e.Handled stops the Hyperlink's own navigation inside the page.
            ProcessStartInfo sInfo = new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true };
            Process.Start(sInfo);
            e.Handled = true;
        }

        private void LegalCheckbox_OnChecked(object sender, RoutedEventArgs e)
        {
            // IsChecked is bool?, so comparing with true maps null (indeterminate) to false.
            GV.LicenseAgree = (LegalCheckbox.IsChecked == true);
            ButtonNextEnabled = GV.LicenseAgree;
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless agreement was recorded. The listener hears of it only through
            // the event.
            if (GV.LicenseAgree)
            {
                GV.LicensePageShow = false;
                LicenseAgreeEvent?.Invoke(this, true);
                return;
            }
        }
    }
}
