/*
 * Code-behind that only loads the control's markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// CheckTable.xaml の相互作用ロジック
    /// </summary>
    public partial class CheckTable : UserControl
    {
        public CheckTable()
        {
            this.InitializeComponent();
        }
    }
}
