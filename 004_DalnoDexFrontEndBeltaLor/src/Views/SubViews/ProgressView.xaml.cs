using System.Windows.Controls;

namespace DalnoDex.FrontEnd.BeltaLor.Views.SubViews
{
    /// <summary>
    /// Progress screen (ProgressViewModel).
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
