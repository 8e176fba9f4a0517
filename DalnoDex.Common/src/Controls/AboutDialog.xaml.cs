using DalnoDex.Common.ViewModels;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// AboutDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutDialog : UserControl
    {
        public AboutDialog()
        {
            InitializeComponent();
            // The running program, not this library, is what the dialog describes.
            var name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            ProductText.Text = name.Name;
            VersionText.Text = "Version " + name.Version;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as LoginViewModel)?.HideAbout();
        }
    }
}
