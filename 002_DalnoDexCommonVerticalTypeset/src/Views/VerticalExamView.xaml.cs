using System.Windows.Controls;

namespace DalnoDex.Common.VerticalTypeset.Views
{
    /// <summary>
    /// VerticalExamView.xaml の相互作用ロジック
    /// </summary>
    public partial class VerticalExamView : UserControl
    {
        /// <summary>
        /// Only builds the XAML tree; the named footers and dialog are filled from other code.
        /// </summary>
        public VerticalExamView()
        {
            InitializeComponent();
        }
    }
}
