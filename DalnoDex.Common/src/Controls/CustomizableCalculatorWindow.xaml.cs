/*
 * A calculator window like CalculatorWindow that also carries a key layout. The layout passed to
 * the constructor is kept in CalculatorSetting and handed to the embedded
 * CustomizableCalculatorView. Once the handle exists, it removes the system menu and captures the
 * base size. It rescales from that size whenever the calculator scale changes and clamps every
 * move with CalculatorWindow.SetLocation.
 */
using DalnoDex.Common.Services;
using DalnoDex.Core.Models.Setting;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// CustomizableCalculatorWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CustomizableCalculatorWindow : Window
    {
        public CalculatorKeyType[,] CalculatorSetting { get; set; } = default!;

        private double _width;
        private double _height;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        /// <summary>
        /// Leaves CalculatorSetting null and passes no layout to the embedded view.
        /// </summary>
        public CustomizableCalculatorWindow()
        {
            this.InitializeComponent();
        }

        public CustomizableCalculatorWindow(CalculatorKeyType[,] calculatorSetting)
        {
            CalculatorSetting = calculatorSetting;
            InitializeComponent();
            // The named view exists only after InitializeComponent, so the layout is handed over
            // afterwards.
            CustomizableCalculatorView.CalculatorSetting = calculatorSetting;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var hwnd = new WindowInteropHelper(this).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);
            value = value & (~WS_SYSMENU);
            SetWindowLong(hwnd, GWL_STYLE, value);

            ColorInverseService.Update();

            // Scaling multiplies this captured size, so repeated scale changes do not compound.
            _width = ActualWidth;
            _height = ActualHeight;
            CalculatorScaleService.Current.PropertyChanged += (sender, args) =>
            {
                Width = _width * CalculatorScaleService.Current.Scale;
                Height = _height * CalculatorScaleService.Current.Scale;
                CalculatorWindow.SetLocation(this);
            };

            this.LocationChanged += (s, _e) =>
            {
                CalculatorWindow.SetLocation(this);
            };
        }
    }
}
