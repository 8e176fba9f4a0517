using DalnoDex.Common.Controls;
using DalnoDex.Core;
using DalnoDex.Core.Models.Window;
using System.Windows;
using System.Windows.Controls;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// CalculatorView.xaml の相互作用ロジック
    /// </summary>
    public partial class CalculatorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class holds no other logic.
        /// </summary>
        public CalculatorView()
        {
            InitializeComponent();
        }
    }
}
