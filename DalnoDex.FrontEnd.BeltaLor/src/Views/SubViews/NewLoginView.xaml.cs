using System.Windows;
using System.Windows.Input;
using DalnoDex.Common.ViewModels;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace DalnoDex.FrontEnd.BeltaLor.Views.SubViews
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
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the keyboard cursor in the user ID box as soon as the login screen appears.
            Keyboard.Focus(userId);
        }

        /// <summary>
        /// A PasswordBox does not bind its Password, so each change is handed to the view model.
        /// </summary>
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)DataContext).ClearTextPassword.Value = password.Password;
        }
    }
}
