using System.Windows;
using System.Windows.Controls;

namespace FlexCare
{
    /// <summary>
    /// Interaction logic for FlexUpdateProgress.xaml
    /// </summary>
    public partial class FlexUpdateProgress : Window
    {
        /// <summary>
        /// The layout is an empty Grid, and the constructor adds nothing to it.
        /// </summary>
        public FlexUpdateProgress()
        {
            InitializeComponent();
        }
    }
}
