using System.Windows.Controls;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// UserSettingView.xaml の相互作用ロジック
    /// </summary>
    public partial class UserSettingView : UserControl
    {
        public UserSettingView()
        {
            InitializeComponent();
        }
    }
}
