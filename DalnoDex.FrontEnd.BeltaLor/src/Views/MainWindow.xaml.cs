/*
 * Computes a uniform scale that fits a logical view of size ViewWidth × ViewHeight inside
 * ContentGrid while keeping the aspect ratio, and publishes it in WpfUtil.ViewBoxScale. The scale
 * is recomputed when either logical dimension changes or when the grid is resized, and the grid's
 * actual size is published alongside it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DalnoDex.Common.Utils;

namespace DalnoDex.FrontEnd.BeltaLor.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            WpfUtil.ViewWidth.Subscribe(_ => { this.UpdateViewBoxScale(); });
            WpfUtil.ViewHeight.Subscribe(_ => { this.UpdateViewBoxScale(); });
        }

        private void UpdateViewBoxScale()
        {
            WpfUtil.MainGridWidth.Value  = this.ContentGrid.ActualWidth;
            WpfUtil.MainGridHeight.Value = this.ContentGrid.ActualHeight;

            var vw    = WpfUtil.ViewWidth.Value;
            var vh    = WpfUtil.ViewHeight.Value;
            double ns;
            // With a 1920×1080 view (ratio about 1.78) in a 1600×1200 grid (about 1.33), the view
            // is wider, so the scale is 1600/1920 ≈ 0.833 and the height becomes 900, which fits
            // within 1200.
            if (((vw / vh) > (this.ContentGrid.ActualWidth / this.ContentGrid.ActualHeight)))
            {
                ns = this.ContentGrid.ActualWidth / vw;
            }
            else
            {
                ns = this.ContentGrid.ActualHeight / vh;
            }

            WpfUtil.ViewBoxScale.Value = ns;
        }

        private void ContentGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateViewBoxScale();
        }
    }
}
