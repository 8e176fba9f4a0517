using System.Windows;
using System.Windows.Controls;
using DalnoDex.FrontEnd.Zenledor.ViewModels;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// NavigationView.xaml の相互作用ロジック
    /// </summary>
    public partial class NavigationView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; NavigationControl fills Grid and sets the step colours after
        /// creation.
        /// </summary>
        public NavigationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The logout button shows on the menu step only (NavigationControl hides it elsewhere).
        /// </summary>
        private void LogoutButton_OnClick(object sender, RoutedEventArgs e)
        {
            (DataContext as MenuViewModel)?.Logout();
        }
    }
}
