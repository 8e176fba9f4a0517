using System.Windows;
using System.Windows.Controls;
using DalnoDex.Common.Models;
using DalnoDex.Common.VerticalTypeset.Controls;
using DalnoDex.Common.VerticalTypeset.ViewModels;

namespace DalnoDex.Common.VerticalTypeset.Views
{
    /// <summary>
    /// VerticalExamView.xaml の相互作用ロジック
    /// </summary>
    public partial class VerticalExamView : UserControl
    {
        /// <summary>
        /// Builds the XAML tree; a tablet unplugged on the page reaches the view model as a tablet error.
        /// </summary>
        public VerticalExamView()
        {
            InitializeComponent();

            PageControl.AddHandler(TabletBox.ErrorEvent, new RoutedEventHandler((sender, args) => ViewModel.TabletError()));
        }

        private VerticalExamViewModel ViewModel => (VerticalExamViewModel) DataContext;

        /// <summary>
        /// The vertical logic initialises itself when it is built (start-up screen, or an exam that
        /// starts at once), so the view takes its state from the logic instead of initialising it again.
        /// </summary>
        private void VerticalExamView_OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.State = ViewModel.Logic.CurrentState;
        }

        private void PageControl_OnCompleted(object sender, RoutedEventArgs e)
        {
            ViewModel.PageCompleted();
        }

        private void IndexControl_OnClickIndex(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel;
            vm.ClickIndex((StatementItem) e.OriginalSource);
            vm.VisibilityIndex.Value = Visibility.Collapsed;
        }

        private void ProgressControl_OnClickIndex(object sender, RoutedEventArgs e)
        {
            ViewModel.ClickProgress((IndexItem) e.OriginalSource);
        }

        private void ToggleIndexButton_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ToggleIndex();
        }
    }
}
