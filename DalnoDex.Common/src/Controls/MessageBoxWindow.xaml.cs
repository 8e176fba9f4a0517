/*
 * Removes the system-menu style from the message box window once its native handle exists, so the
 * title bar shows no system menu or caption buttons.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// MessageBoxWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageBoxWindow
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public MessageBoxWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The HWND exists from this point on; the AND-NOT clears only WS_SYSMENU and keeps every
        /// other style bit.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var hwnd = new WindowInteropHelper(this).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);
            value = value & ~WS_SYSMENU;
            SetWindowLong(hwnd, GWL_STYLE, value);
        }
    }
}
