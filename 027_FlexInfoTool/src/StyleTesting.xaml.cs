using System.Windows;
using System.Windows.Controls;


namespace FlexInfoTool
{
    /// <summary>
    /// Interaction logic for StyleTesting.xaml
    /// </summary>
    public partial class StyleTesting : Window
    {
        public StyleTesting()
        {
            InitializeComponent();
        }
    }
}
