using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoDex.Common.ViewModels;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// NewLoginView.xaml の相互作用ロジック
    /// </summary>
    public partial class NewLoginView : UserControl
    {
        public NewLoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focus is set on Loaded because the text box cannot take keyboard focus before it is in
        /// the visual tree, so the candidate can type the ID at once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(userId);
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so each change is handed to the view model here.
        /// </summary>
        private void Password_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel) DataContext).ClearTextPassword.Value = password.Password;
        }
    }
}
