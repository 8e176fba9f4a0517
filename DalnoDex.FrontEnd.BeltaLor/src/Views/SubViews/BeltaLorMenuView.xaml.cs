using System.Windows;
using System.Windows.Controls;
using DalnoDex.Core.Models.Menu;
using DalnoDex.FrontEnd.BeltaLor.ViewModels;

namespace DalnoDex.FrontEnd.BeltaLor.Views.SubViews
{
    /// <summary>
    /// Exam menu (BeltaLorMenuViewModel). The view model's actions that are methods rather than
    /// commands are called from these handlers.
    /// </summary>
    public partial class BeltaLorMenuView : UserControl
    {
        public BeltaLorMenuView()
        {
            InitializeComponent();
        }

        private BeltaLorMenuViewModel ViewModel => DataContext as BeltaLorMenuViewModel;

        private void StartExamination_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is ExaminationListItem item)
            {
                ViewModel?.ClickExamination(item);
            }
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.Logout();
        }

        /// <summary>
        /// Marks the exams resettable; the items do not notify, so the list is redrawn to show
        /// their reset buttons.
        /// </summary>
        private void ShowReset_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.ShowReset();
            SectionList.Items.Refresh();
        }

        private void FinishCertificate_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.DoFinishCertificate();
        }

        private void UserReport_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.DoUserReport();
        }
    }
}
