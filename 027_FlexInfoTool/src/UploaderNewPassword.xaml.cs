using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;


namespace FlexInfoTool
{
    /// <summary>
    /// Interaction logic for UploaderNewPassword.xaml
    /// </summary>
    public partial class UploaderNewPassword : Window
    {
        private GlobalVars GV = GlobalVars.Instance;
        public UploaderNewPassword()
        {
            InitializeComponent();
            PwdBox.Password = GV.UploaderPassword;
        }

        private async void OK_OnClick(object sender, RoutedEventArgs e) {
            InvalidPwdText.Visibility = Visibility.Hidden;
            GV.UploaderPassword = PwdBox.Password;
            var Result = await GV.UploaderCheckPassword();
            if (Result == false) {
                InvalidPwdText.Visibility = Visibility.Visible;
            }
            else {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (!this.DialogResult.HasValue) {
                this.DialogResult = false;
            }
        }

        private void PasswordOLH_OnClick(object sender, RequestNavigateEventArgs e) {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }
    }
}
