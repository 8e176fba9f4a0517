/*
 * Code-behind for the exam view that only loads its XAML-defined layout and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// ExamView.xaml の相互作用ロジック
    /// </summary>
    public partial class ExamView : UserControl
    {
        public ExamView()
        {
            InitializeComponent();
        }
    }
}
