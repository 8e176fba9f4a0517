/*
 * Shows the consent rules text from resources in a scroll viewer and forwards the consent and
 * cancel clicks to the ConsentViewModel in DataContext.
 */
using DalnoDex.Common.VerticalTypeset.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalnoDex.Common.ViewModels;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// NewConsentView.xaml の相互作用ロジック
    /// </summary>
    public partial class NewConsentView : UserControl
    {
        public NewConsentView()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the named ScrollViewer exists only once
            // the XAML has loaded.
            LoadConsent();
        }

        private void LoadConsent()
        {
            string rules = Properties.Resources.漢検受検規約;
            var textBlock = new HorizontalTextBlock()
            {
                Text = rules,
                Padding = new Thickness(10),
                Focusable = false,
                Background = new SolidColorBrush(),
                FontSize = 15,
                CharacterMax = 50,
                Margin = new Thickness(0, 10, 0, 10),
            };
            ScrollViewer.Content = textBlock;
        }

        /// <summary>
        /// The cast throws if DataContext is not a ConsentViewModel, and a null DataContext also
        /// throws.
        /// </summary>
        private void ConsentButton_OnClick(object sender, RoutedEventArgs e)
        {
            ((ConsentViewModel) DataContext).ClickConsent();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            ((ConsentViewModel) DataContext).ClickCancel();
        }
    }
}
