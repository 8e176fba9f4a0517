/*
 * Shows the rules text from the project resources as a wrapping, non-focusable text block inside
 * the ScrollViewer declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// ConsentView.xaml の相互作用ロジック
    /// </summary>
    public partial class ConsentView : UserControl
    {
        public ConsentView()
        {
            InitializeComponent();

            // Runs after InitializeComponent, which sets the ScrollViewer field this method fills.
            LoadConsent();
        }
        private void LoadConsent()
        {
            var rules = Properties.Resources.漢検受検規約;

            var textBlock = new TextBlock();
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Text = rules;
            textBlock.Padding = new Thickness(10);
            textBlock.Focusable = false;
            textBlock.Background = new System.Windows.Media.SolidColorBrush();
            textBlock.FontSize = 15;
            
            // Replaces whatever content the ScrollViewer had from XAML.
            ScrollViewer.Content = textBlock;
        }
    }
}
