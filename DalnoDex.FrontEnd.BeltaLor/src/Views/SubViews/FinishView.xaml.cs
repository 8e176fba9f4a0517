using System.Windows.Controls;

namespace DalnoDex.FrontEnd.BeltaLor.Views.SubViews
{
    /// <summary>
    /// Finish screen (FinishViewModel).
    /// </summary>
    public partial class FinishView : UserControl
    {
        public FinishView()
        {
            // InitializeComponent loads the XAML and must run before named elements are used.
            InitializeComponent();
        }
    }
}
