using System.Windows.Controls;

namespace DalnoDex.FrontEnd.BeltaLor.Views.SubViews
{
    /// <summary>
    /// Machine validation screen (ClientCheckViewModel).
    /// </summary>
    public partial class ClientCheckView : UserControl
    {
        public ClientCheckView()
        {
            InitializeComponent();
        }
    }
}
