/*
 * Shows a PDF page set as a zoomable, scrollable image with an ink layer on top, and wires this
 * control's XAML elements to the page logic in PdfBookControlBase. The constructor attaches
 * handlers for page navigation, hand-drag scrolling and wheel zoom. Each of these calls ShowPdf in
 * the base class or changes UserScale, and both paths end in the Render override here. Render
 * rasterizes the current page at the current zoom, resizes the image, ink layer and canvas to
 * match, and syncs the page text box and slider.
 */
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// PdfBookControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PdfBookControl : PdfBookControlBase
    {
        /// <summary>
        /// These overrides give the base class the named XAML elements it works through; its own
        /// versions of these properties throw NotSupportedException.
        /// </summary>
        protected override Slider PageSliderCtrl => PdfPageSlider;
        protected override Button NextButtonCtrl => PdfNextButton;
        protected override Button BackButtonCtrl => PdfBackButton;
        protected override InkCanvas InkCanvasCtrl => InkCanvas;
        protected override ScrollViewer ScrollViewerCtrl => ScrollViewer;
        protected override Grid ImageCanvasCtrl => ImageCanvas;
        protected override Grid TabsLeftBorderCtrl => TabsLeftBorder;
        protected override Border TabsBottomBorderCtrl => TabsBottomBorder;
        protected override ItemsControl TabsLeftCtrl => TabsLeft;
        protected override ItemsControl TabsBottomCtrl => TabsBottom;

        public PdfBookControl()
        {
            InitializeComponent();

            // スライダーでのページ移動
            PdfPageSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>((sender, args) =>
            {
                // The slider counts pages from 1 while _pageIndex counts from 0. This check also
                // stops Render's own slider update from calling ShowPdf again, because by then the
                // two already match.
                if (_pageIndex + 1 != (int)PdfPageSlider.Value)
                {
                    ShowPdf((int)PdfPageSlider.Value - 1);
                }
            });

            PdfNextButton.Click += new RoutedEventHandler((sender, args) =>
            {
                // The last entry of _pageCountList is the total page count. With 23 pages in
                // total, page index 22 is the last page, so Next does nothing there.
                if (_pageIndex + 1 < this._pageCountList.Last())
                {
                    ShowPdf(_pageIndex + 1);
                }
            });

            PdfBackButton.Click += new RoutedEventHandler((sender, args) =>
            {
                if (_pageIndex - 1 >= 0)
                {
                    ShowPdf(_pageIndex - 1);
                }
            });

            CurrentPageIndex.PreviewKeyDown += new KeyEventHandler((sender, args) =>
            {
                // The typed number is 1-based. ShowPdf ignores any value outside 1 to the total
                // page count.
                if (args.Key == Key.Return && int.TryParse(CurrentPageIndex.Text, out int pageIndex))
                {
                    ShowPdf(pageIndex - 1);
                }
            });

            // 手のひらボタン
            CursorButton.Click += new RoutedEventHandler((sender, args) =>
            {
                // 手のひらに切り替える
                InkCanvas.EditingMode = InkCanvasEditingMode.None;
            });
            // The control starts in hand mode, which is the only mode in which the drag-scroll
            // handlers below act.
            InkCanvas.EditingMode = InkCanvasEditingMode.None;

            // ドラックスクロール中
            Point mouseDownPoint = new Point();
            Point startPosition = new Point();
            // On press, this records the pointer position and the scroll offsets. MouseMove
            // measures the drag from these two points.
            ScrollViewer.PreviewMouseLeftButtonDown += new MouseButtonEventHandler((sender, args) =>
            {
                if (InkCanvas.EditingMode != InkCanvasEditingMode.None)
                {
                    return;
                }
                mouseDownPoint = args.GetPosition(ScrollViewer);
                startPosition = new Point(ScrollViewer.HorizontalOffset, ScrollViewer.VerticalOffset);
            });

            ImageCanvas.MouseMove += new MouseEventHandler((sender, e) =>
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                    return;
                if (InkCanvas.EditingMode != InkCanvasEditingMode.None)
                {
                    return;
                }
                ScrollViewer.Cursor = Cursors.ScrollAll;
                // スクロールする
                var diff = e.GetPosition(ScrollViewer);
                // The offset moves against the pointer. With a start offset of 200, a press at
                // x=100 and the pointer now at x=60, the new offset is 200 + 40 = 240.
                ScrollViewer.ScrollToHorizontalOffset(startPosition.X + (diff.X - mouseDownPoint.X) * -1);
                ScrollViewer.ScrollToVerticalOffset(startPosition.Y + (diff.Y - mouseDownPoint.Y) * -1);
            });

            // マウスホイールズーム
            int ScaleAmount = 20;
            ScrollViewer.PreviewMouseWheel += new MouseWheelEventHandler((sender, args) =>
            {
                double prevScale = UserScale;

                if (args.Delta > 0)
                {
                    // Each wheel notch changes the zoom by 20 percentage points. The UserScale
                    // setter keeps the result between 50 and 400.
                    UserScale += ScaleAmount;
                }
                else if (args.Delta < 0)
                {
                    UserScale -= ScaleAmount;
                }
                Point canvasPosition = args.GetPosition(ImageCanvas);
                Point viewportPosition = args.GetPosition(ScrollViewer);

                // This keeps the page point under the cursor in place. With a zoom from 100 to
                // 120, a canvas point at x=500 and a viewport point at x=200, the offset becomes
                // 500 * 1.2 - 200 = 400.
                this.ScrollViewer.ScrollToHorizontalOffset((canvasPosition.X) * UserScale / prevScale - viewportPosition.X);
                this.ScrollViewer.ScrollToVerticalOffset((canvasPosition.Y) * UserScale / prevScale - viewportPosition.Y);

                // Marking the event handled stops the ScrollViewer from also scrolling on the
                // wheel.
                args.Handled = true;
                Render();
            });

        }

        protected override void Render()
        {
            if (_pdfDocumentList == null || _pageIndex < 0)
            {
                return;
            }

            int imageIndex = _pageIndex;    // ユーザーがめくるたびにページが変わるため、タイミングによっては実際はそうではないページを
                                            // ImageSourceに設定してしまう事があるため、固定する。
            double scale = _resolutionScale * UserScale / 100.0f;
            System.Drawing.SizeF originalSizeA4 = PdfDocument(imageIndex).PageSizes[LocalPage(imageIndex)];

            // The bitmap is _resolutionScale times larger than the displayed size. With the
            // initial factor of 2 and a zoom of 150, scale is 3, so each page-size unit becomes 3
            // pixels and the DPI becomes 288.
            System.Drawing.Image backgroundPdfImage = PdfDocument(imageIndex).Render(LocalPage(imageIndex), (int)(originalSizeA4.Width * scale), (int)(originalSizeA4.Height * scale), (int)(96.0f * scale), (int)(96.0f * scale), false);

            BitmapSource bitmapSource = BitmapHelper.ToBitmapSource(backgroundPdfImage);

            // 一旦、画像をクリアしてから設定する
            Image.Source = null;
            Image.Source = bitmapSource;
            backgroundPdfImage.Dispose();

            // The Image is sized to the unscaled page and then enlarged by UserScale/100 through
            // the layout transform. The larger bitmap therefore only adds sharpness and does not
            // change the displayed size.
            ScaleTransform transform = new ScaleTransform(UserScale / 100, UserScale / 100);
            Image.Width = (double)originalSizeA4.Width;
            Image.Height = (double)originalSizeA4.Height;

            if (IsDisableImageScaling)
            {
                // When IsDisableImageScaling is set, the zoom is divided by WpfUtil.ViewBoxScale
                // for both the image and the canvas below.
                transform.ScaleX /= WpfUtil.ViewBoxScale.Value;
                transform.ScaleY /= WpfUtil.ViewBoxScale.Value;
            }

            Image.LayoutTransform = transform;
            // The ink layer gets the same transform, so strokes stay at the same page position at
            // every zoom.
            this.InkCanvas.LayoutTransform = transform;

            RenderOptions.SetEdgeMode(Image, EdgeMode.Aliased);
            RenderOptions.SetBitmapScalingMode(Image, BitmapScalingMode.HighQuality);

            // The canvas takes the zoomed size so the ScrollViewer's scroll extent matches the
            // visible page.
            ImageCanvas.Width = originalSizeA4.Width * UserScale / 100;
            ImageCanvas.Height = originalSizeA4.Height * UserScale / 100;

            if (IsDisableImageScaling)
            {
                ImageCanvas.Width /= WpfUtil.ViewBoxScale.Value;
                ImageCanvas.Height /= WpfUtil.ViewBoxScale.Value;
            }

            ScaleTextBlock.Text = $"{UserScale} %";
            GC.Collect();

            // テキストボックスに数値を入れる。
            CurrentPageIndex.Text = string.Format("{0}", imageIndex + 1);
            PdfPage.Text = string.Format("/ {0}", this._pageCountList.Last());
            // Setting the slider raises its ValueChanged event. The guard in that handler sees the
            // value already matching and does not navigate again.
            if ((int)PdfPageSlider.Value != imageIndex + 1)
            {
                PdfPageSlider.Value = (imageIndex + 1);
            }
            // ローディング文字
            LoadingTextBlock.Visibility = Visibility.Hidden;
        }
    }
}
