using System.Windows;

namespace FlexInfoTool
{
	public partial class GenericMessageBox : Window
	{
		public GenericMessageBox()
		{
			InitializeComponent();
			// Bindings read Message and Header once. Neither raises change notifications, so set
			// both before showing the window.
			this.DataContext = this;
		}

		public string Message { get; set; }
		public string Header { get; set; }

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult requires the window to be shown with ShowDialog. Every button
			// except No sets true; No and the window's own close button give false.
			DialogResult = true;
			this.Close();
		}

		private void btnYes_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			this.Close();
		}

		private void btnNo_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			this.Close();
		}
	}
}
