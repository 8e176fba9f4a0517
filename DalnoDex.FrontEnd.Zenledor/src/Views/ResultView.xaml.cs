/*
 * The result view's code-behind only builds its XAML, and an Image subclass renders its bitmap
 * with high-quality scaling.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// ResultView.xaml の相互作用ロジック
    /// </summary>
    public partial class ResultView : UserControl
    {
        public ResultView()
        {
            InitializeComponent();
        }
    }

    public class ImageResultFant : Image
    {
        protected override void OnRender(DrawingContext dc)
        {
            // The mode is set before the base render so that this draw already uses the smoother
            // scaling.
            this.VisualBitmapScalingMode = BitmapScalingMode.HighQuality;
            base.OnRender(dc);
        }
    }
}
