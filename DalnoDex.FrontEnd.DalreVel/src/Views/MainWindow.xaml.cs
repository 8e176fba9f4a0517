/*
 * Keeps the content's scale fitted to the window. Changes in the view's width or height and
 * resizes of the content grid each publish the grid size and recompute a uniform scale through
 * WpfUtil.
 */
#nullable enable

using System;
using System.Reactive.Linq;
using System.Windows;
using DalnoDex.Common.Utils;

namespace DalnoDex.FrontEnd.DalreVel.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            this.InitializeComponent();
            WpfUtil.ViewWidth.Subscribe(_ => UpdateViewBoxScale());
            WpfUtil.ViewHeight.Subscribe(_ => UpdateViewBoxScale());
        }

        private void UpdateViewBoxScale()
        {
            WpfUtil.MainGridWidth.Value = this.ContentGrid.ActualWidth;
            WpfUtil.MainGridHeight.Value = this.ContentGrid.ActualHeight;

            // 倍率を計算する
            var viewWidth = WpfUtil.ViewWidth.Value;
            var viewHeight = WpfUtil.ViewHeight.Value;
            double scale;
            // The tighter side decides the scale. A 1920x1080 view in a 1000x1000 grid is wider,
            // so the scale is 1000/1920, about 0.52, and the whole view fits.
            if (viewWidth / viewHeight > this.ContentGrid.ActualWidth / this.ContentGrid.ActualHeight)
            {
                scale = this.ContentGrid.ActualWidth / viewWidth;
            }
            else
            {
                scale = this.ContentGrid.ActualHeight / viewHeight;
            }
            WpfUtil.ViewBoxScale.Value = scale;
        }

        private void ContentGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateViewBoxScale();
        }
    }
}
