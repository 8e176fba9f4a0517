/*
 * Shows the calculator in a window without a system menu, rescales it whenever the shared
 * calculator scale changes, and keeps it inside the working area of its screen. Width and height
 * are scaled from the size captured at source initialization. Every move or rescale runs
 * SetLocation, which CustomizableCalculatorWindow also calls.
 */
using DalnoDex.Common.Services;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// CalculatorWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CalculatorWindow : Window
    {
        /// <summary>
        /// The base size is captured once, so scaling multiplies the original size rather than
        /// compounding: a base of 300 at scale 2 gives 600, and scale 1 returns it to 300.
        /// </summary>
        private double _width;
        private double _height;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        public CalculatorWindow()
        {
            this.InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The window handle exists only from OnSourceInitialized on, so the style change is
            // made here.
            var hwnd = new WindowInteropHelper(this).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);
            // Clearing WS_SYSMENU removes the system menu, and with it the title bar buttons.
            value = value & (~WS_SYSMENU);
            SetWindowLong(hwnd, GWL_STYLE, value);

            ColorInverseService.Update();

            _width = ActualWidth;
            _height = ActualHeight;
            CalculatorScaleService.Current.PropertyChanged += (sender, args) =>
            {
                Width = _width * CalculatorScaleService.Current.Scale;
                Height = _height * CalculatorScaleService.Current.Scale;
                SetLocation(this);
            };

            LocationChanged += (s, _e) =>
            {
                SetLocation(this);
            };
        }

        internal static void SetLocation(Window window)
        {
            var screen = Screen.FromHandle(new WindowInteropHelper(window).Handle);
            var source = PresentationSource.FromVisual(window);
            // Screen.WorkingArea is in device pixels, and TransformFromDevice converts it to WPF
            // units: at 150% scaling a 1920-pixel edge becomes 1280. Without a presentation source
            // the identity matrix is used.
            var m = source?.CompositionTarget?.TransformFromDevice ?? System.Windows.Media.Matrix.Identity;
            var areaLeft = screen.WorkingArea.Left * m.M11;
            var areaTop = screen.WorkingArea.Top * m.M22;
            var areaRight = screen.WorkingArea.Right * m.M11;
            var areaBottom = screen.WorkingArea.Bottom * m.M22;
            if (window.Left < areaLeft)
                window.Left = areaLeft;
            if (window.Top < areaTop)
                window.Top = areaTop;
            // Right and bottom are checked last, so a window larger than the area ends up aligned
            // to the right or bottom edge.
            if (window.Left + window.Width > areaRight)
                window.Left = areaRight - window.Width;
            if (window.Top + window.Height > areaBottom)
                window.Top = areaBottom - window.Height;
        }
    }
}
