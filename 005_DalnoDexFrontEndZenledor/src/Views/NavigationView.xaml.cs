using System.Windows;
using System.Windows.Controls;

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
    }
}
