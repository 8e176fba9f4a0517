/*
 * Login view code-behind whose only logic sends keyboard focus to the userId control once the view
 * has loaded, so typing starts there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// LoginView.xaml の相互作用ロジック
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(userId); // フォーカスを移動したいコントロールを指定
        }
    }
}
