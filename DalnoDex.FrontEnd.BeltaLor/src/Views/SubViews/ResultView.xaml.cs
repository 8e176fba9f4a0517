using System.Windows.Controls;

namespace DalnoDex.FrontEnd.BeltaLor.Views.SubViews
{
    /// <summary>
    /// Result, finish-certificate and user-report screen (ResultViewModel): the rendered pages,
    /// with print and close.
    /// </summary>
    public partial class ResultView : UserControl
    {
        public ResultView()
        {
            InitializeComponent();
        }
    }
}
