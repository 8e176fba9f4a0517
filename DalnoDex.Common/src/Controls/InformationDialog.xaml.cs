using System.Windows.Controls;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// InformationDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class InformationDialog : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the dialog has no code of its own.
        /// </summary>
        public InformationDialog()
        {
            InitializeComponent();
        }
    }
}
