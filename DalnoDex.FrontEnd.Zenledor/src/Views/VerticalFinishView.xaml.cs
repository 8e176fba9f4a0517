/*
 * Loads its XAML layout through InitializeComponent and adds no code-behind behavior of its own.
 */
using System.Windows.Controls;


namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// VerticalFinishView.xaml の相互作用ロジック
    /// </summary>
    public partial class VerticalFinishView : UserControl
    {
        public VerticalFinishView()
        {
            InitializeComponent();
        }
    }
}
