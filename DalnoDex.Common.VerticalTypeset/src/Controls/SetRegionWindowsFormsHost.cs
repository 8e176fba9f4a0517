/*
 * Clips the hosted native window to the part that is visible inside any ScrollViewer containing
 * it. While the host is loaded, a ScrollChanged handler on the root visual maps the scroll
 * viewer's viewport and the host's bounds into root coordinates, intersects them and maps the
 * result back into host coordinates. SetRegion then scales that rectangle by the layout scale
 * recorded in ScaleChild and by the device transform, and passes it to SetWindowRgn. An empty
 * intersection becomes a zero rectangle, which hides the whole window.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    public class SetRegionWindowsFormsHost : System.Windows.Forms.Integration.WindowsFormsHost
    {
        /// <summary>
        /// ウィンドウ領域を SetWindowRgn() を使って設定データ領域に設定する - 矩形
        /// </summary>
        /// <param name="hWnd">ウィンドウハンドル</param>
        /// <param name="hRgn">設定データ領域ハンドル</param>
        /// <param name="bRedraw">ウィンドウを再描画するか否か</param>
        [DllImport("User32.dll", SetLastError = true)]
        public static extern int SetWindowRgn(System.IntPtr hWnd, System.IntPtr hRgn, bool bRedraw);

        /// <summary>
        /// スケール
        /// </summary>
        private Vector Scale { get; set; } = new Vector(1, 1);

        /// <summary>
        /// スクロール通知を受け取るルート要素
        /// </summary>
        private UIElement scrollRoot;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SetRegionWindowsFormsHost()
        {
            // Scroll notifications bubble to this host's root while it is loaded; only the
            // ScrollViewers that contain this host are then used.
            Loaded += (s, e) =>
            {
                // Removing first keeps a repeated Loaded from adding a second handler;
                // RemoveHandler matches by delegate target and method, so a new delegate instance
                // still removes the old one.
                if (scrollRoot != null) scrollRoot.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
                var source = PresentationSource.FromVisual(this);
                // When the host is not connected to a presentation source, there is no root and no
                // scroll tracking.
                scrollRoot = source == null ? null : source.RootVisual as UIElement;
                if (scrollRoot != null) scrollRoot.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
            };
            Unloaded += (s, e) =>
            {
                if (scrollRoot != null) scrollRoot.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
                scrollRoot = null;
            };

        }

        /// <summary>
        /// スケールが変更されたときに、スケールを保存する
        /// </summary>
        /// <param name="newScale"></param>
        /// <returns></returns>
        protected override Vector ScaleChild(Vector newScale)
        {
            // The last scale given by layout is kept for SetRegion to convert host units.
            Scale = newScale;
            return base.ScaleChild(newScale);
        }


        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);

            System.Console.WriteLine(size);


            return size;
        }

        /// <summary>
        /// スクロール時に表示領域を変更する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var p = PresentationSource.FromVisual(this);
            if (p == null) return;
            var rootVisual = p.RootVisual;
            if (rootVisual == null) return;
            var scrollViewer = e.OriginalSource as ScrollViewer;
            // Scroll events from viewers that do not contain this host are ignored.
            if (scrollViewer == null || !scrollViewer.IsAncestorOf(this)) return;
            // ScrollViewerの表示領域の算出
            var r1 = scrollViewer.TransformToAncestor(rootVisual).TransformBounds(new Rect(new Size(scrollViewer.ViewportWidth, scrollViewer.ViewportHeight)));

            // SetRegionWindowsFormsHostの領域の算出
            var rSetRegion = this.TransformToAncestor(rootVisual)
                 .TransformBounds(new Rect(Padding.Left, Padding.Top, RenderSize.Width, RenderSize.Height));

            // Rect.Intersect returns Rect.Empty, which has infinite coordinates, when the
            // rectangles do not overlap; the else branch replaces it with a 0,0,0,0 rectangle so
            // the float conversion below gets finite values.
            var r2 = Rect.Intersect(r1, rSetRegion);
            if (!r2.IsEmpty)
            {
                // The overlap is mapped back from root coordinates into the host's own
                // coordinates, which is what the window region expects.
                r2 = rootVisual.TransformToDescendant(this).TransformBounds(r2);
            }
            else
            {
                r2 = new Rect();
            }
            SetRegion(r2);
        }

        /// <summary>
        /// SetRegionWindowsFormsHostの領域を設定
        /// </summary>
        /// <param name="intersect"></param>
        private void SetRegion(Rect intersect)
        {
            System.Console.WriteLine("{0},{1},{2},{3}", intersect.X, intersect.Y, intersect.Width, intersect.Height);

            // The clip is in the host's own units; the layout scale and the DPI map it to the
            // window's pixels.
            intersect.Scale(Scale.X, Scale.Y);
            var presentationSource = PresentationSource.FromVisual(this);
            if (presentationSource != null && presentationSource.CompositionTarget != null)
            {
                intersect.Transform(presentationSource.CompositionTarget.TransformToDevice);
            }

            // Example: a clip of 10,0,100,50 with layout scale 2 becomes 20,0,200,100, and at 144
            // DPI (device factor 1.5) it becomes 30,0,300,150 in pixels.
            System.Drawing.RectangleF rect = new System.Drawing.RectangleF(
                (float)intersect.X,
                (float)intersect.Y,
                (float)intersect.Width,
                (float)intersect.Height);

            // The Graphics from the host's window handle supplies the context that GetHrgn needs;
            // SetWindowRgn is called with redraw set to true.
            using (var graphics = System.Drawing.Graphics.FromHwnd(this.Handle))
            {
                // 設定
                SetWindowRgn(this.Handle, new System.Drawing.Region(rect).GetHrgn(graphics), true);
            }
        }
    }
}
