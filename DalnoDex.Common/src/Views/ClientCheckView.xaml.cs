using System.Windows.Controls;

namespace DalnoDex.Common.Views
{
    public partial class ClientCheckView : UserControl
    {
        public ClientCheckView()
        {
            // Loads the XAML only; the view is defined in markup.
            InitializeComponent();
        }
    }
}
