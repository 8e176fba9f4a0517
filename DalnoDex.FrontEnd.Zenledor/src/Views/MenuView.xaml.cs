using System.Windows;
using System.Windows.Controls;
using DalnoDex.Core.Models.Menu;
using DalnoDex.FrontEnd.Zenledor.ViewModels;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// MenuView.xaml の相互作用ロジック
    /// </summary>
    public partial class MenuView : UserControl
    {
        public MenuView()
        {
            InitializeComponent();
        }

        private void ExaminationButton_OnClick(object sender, RoutedEventArgs e)
        {
            ((MenuViewModel) DataContext).ClickExamination((ExaminationListItem) ((FrameworkElement) sender).DataContext);
        }

        /// <summary>
        /// Marks the exams resettable; the items do not notify, so the list is redrawn to show
        /// their reset buttons.
        /// </summary>
        private void ShowReset_Click(object sender, RoutedEventArgs e)
        {
            ((MenuViewModel) DataContext).ShowReset();
            ExaminationList1.Items.Refresh();
        }
    }
}
