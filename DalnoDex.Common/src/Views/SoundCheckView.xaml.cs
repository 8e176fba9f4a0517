using System.Windows.Controls;

namespace DalnoDex.Common.Views
{
    public partial class SoundCheckView : UserControl
    {
        public SoundCheckView()
        {
            // Loads the XAML only; the view is defined in markup.
            InitializeComponent();
        }
    }
}
