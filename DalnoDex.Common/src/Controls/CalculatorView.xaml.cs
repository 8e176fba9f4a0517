using System.Windows.Controls;
using System.Windows.Input;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// CalculatorView.xaml の相互作用ロジック
    /// </summary>
    public partial class CalculatorView : UserControl
    {
        /// <summary>
        /// The view owns its calculator; the keypad binds to it and keyboard keys go to its
        /// PreviewKeyDownCommand.
        /// </summary>
        internal CalculatorViewModel ViewModel { get; } = new CalculatorViewModel();

        public CalculatorView()
        {
            InitializeComponent();
            DataContext = ViewModel;
            // The keys are not focusable, so the view keeps keyboard focus and receives every key.
            Loaded += (sender, e) => Focus();
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ViewModel.PreviewKeyDownCommand.Execute(e);
        }
    }
}
