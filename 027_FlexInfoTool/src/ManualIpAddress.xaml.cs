using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using MiveLor.Helpers.AutoDiscover;

namespace FlexInfoTool {
    /// <summary>
    /// Interaction logic for ManualIpAddress.xaml
    /// </summary>
    public partial class ManualIpAddress : Window {
        private GlobalVars GV = GlobalVars.Instance;
        private static Regex IpRegex =
            new Regex(@"(\d{1,3})\.(\d{1,3})\.(\d{1,3})\.(\d{1,3})");

        private static Regex HostnameRegex =
            new Regex(@"^([a-zA-Z0-9][a-zA-Z0-9-]*[a-zA-Z0-9])(.[a-zA-Z0-9][a-zA-Z0-9-]*[a-zA-Z0-9])*$");

        private RoutedCommand EnterKey = new RoutedCommand();

        public ManualIpAddress() {
            InitializeComponent();
            EnterKey.InputGestures.Add(new KeyGesture(Key.Enter));
            this.CommandBindings.Add(new CommandBinding(EnterKey,
                EnterKey_OnClick));
        }

        private void EnterKey_OnClick(object sender, RoutedEventArgs e) {
            CheckAddress();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e) {
            CheckAddress();
        }

        private void CheckAddress() {
            if (System.Net.IPAddress.TryParse(txtAddress.Text, out var Ip)) {
                GV.ManualDevices.Add(Ip.ToString());
                txtAddress.Text = String.Empty;
                this.Close();
            }
            else if (StaticUtils.ValidateHostname(txtAddress.Text)) {
                GV.ManualDevices.Add(txtAddress.Text);
                txtAddress.Text = String.Empty;
                this.Close();
            }
            else {
                MessageBox.Show("You must enter a valid IP address or hostname",
                    "Invalid Input");
            }
        }

        private void AddIp_OnKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                if (System.Net.IPAddress.TryParse(txtAddress.Text, out var Ip)) {
                    if (GV.ManualDevices.Where(d => d == Ip.ToString())
                            .Count()
                        == 0) {
                        GV.ManualDevices.Add(Ip.ToString());
                        txtAddress.Text = String.Empty;
                    }
                }
                else if (StaticUtils.ValidateHostname(txtAddress.Text)) {
                    if (GV.ManualDevices.Where(d => String.Equals(d,
                                txtAddress.Text,
                                StringComparison.InvariantCultureIgnoreCase))
                            .Count()
                        == 0) {
                        GV.ManualDevices.Add(txtAddress.Text);
                        txtAddress.Text = String.Empty;
                    }
                }
                else {
                    MessageBox.Show(
                        "You must enter a valid IP address or hostname",
                        "Invalid Input");
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
