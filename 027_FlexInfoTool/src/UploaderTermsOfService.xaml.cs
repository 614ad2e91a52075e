/*
 * Window that displays the terms page at a given URL in an embedded browser. The agree and
 * disagree buttons set DialogResult to true or false and close the window, so ShowDialog returns
 * the user's choice.
 */
using System;
using System.Windows;

namespace FlexInfoTool
{
    /// <summary>
    /// Interaction logic for UploaderTermsOfService.xaml
    /// </summary>
    public partial class UploaderTermsOfService : Window
    {
        public UploaderTermsOfService(string URL)
        {
            InitializeComponent();
            GetTermsOfService(URL);
        }

        // Navigate to EULA
        public void GetTermsOfService(string URL)
        {
            GlobalVars GV = GlobalVars.Instance;
            // new Uri throws UriFormatException for a malformed or relative string, and this call
            // runs from the constructor.
            TermsBrowser.Navigate(new Uri(URL));
        }

        // Close EULA if not agreed
        private void TermsNotAgree_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void TermsAgree_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
