using System.Windows.Controls;

namespace DalnoDex.Common.Views
{
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            // Loads the XAML only; the view is defined in markup.
            InitializeComponent();
        }
    }
}
