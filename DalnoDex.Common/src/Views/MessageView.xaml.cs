using System.Windows.Controls;

namespace DalnoDex.Common.Views
{
    public partial class MessageView : UserControl
    {
        public MessageView()
        {
            // Loads the XAML only; the view is defined in markup.
            InitializeComponent();
        }
    }
}
