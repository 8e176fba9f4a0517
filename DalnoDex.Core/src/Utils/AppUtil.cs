/*
 * Static helpers for the application's main window and the shell: resizing and restoring the
 * window held in Window, closing windows on the UI thread, writing Game Bar registry values, and
 * hiding or showing the taskbar through FindWindow and ShowWindow. SetWindowWidth saves the
 * window's position and size into the static Left, Top, Height and Width fields, and RestoreWindow
 * writes them back. RestoreWindow therefore restores sensible bounds only after SetWindowWidth has
 * run with a percent other than 0 or 100. Window must be assigned before either method is called.
 */
using DalnoDex.Core.Services.Application;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows.Threading;

namespace DalnoDex.Core.Utils
{
    public static class AppUtil
    {
        private static int SW_SHOW = 5;
        private static int SW_HIDE = 0;

        // タスクバーを表示したり、隠したりできるメソッドを作る
        [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
        public static extern IntPtr ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// SetWindowWidth and RestoreWindow use this directly, while Shutdown and ShutdownCore fall
        /// back to the current dispatcher and the application's MainWindow when it is null.
        /// </summary>
        public static System.Windows.Window Window = null;

        public static double Left = 0;
        public static double Top = 0;
        public static double Height = 0;
        public static double Width = 0;


        public static int AppCaptureEnabled = 0;
        public static int GameDVR_Enabled = 0;

        public static void SetWindowWidth(int percent)
        {
            // For 0 or 100 the window is maximized and then returned to Normal without saving its
            // bounds, so a later RestoreWindow uses whatever values were saved before.
            if (percent == 100 || percent == 0)
            {
                Window.WindowState = System.Windows.WindowState.Maximized;
                Window.WindowState = System.Windows.WindowState.Normal;
                return;
            }

            Window.WindowState = System.Windows.WindowState.Normal;
            Left = Window.Left;
            Top = Window.Top;
            Height = Window.ActualHeight;
            Width = Window.ActualWidth;

            // The window is maximized briefly to measure the usable area; for example, a 1920×1080
            // maximized size with percent 50 gives a window at (0,0) that is 960 wide and 1055
            // high.
            Window.WindowState = System.Windows.WindowState.Maximized;

            var maxWindowHeight = Window.ActualHeight - 25;
            var maxWindowWidth = Window.ActualWidth;

            Window.WindowState = System.Windows.WindowState.Normal;

            Window.Left = 0;
            Window.Top = 0;
            Window.Height = maxWindowHeight;
            Window.Width = maxWindowWidth * percent / 100;
        }

        public static void RestoreWindow()
        {
            Window.Left = Left;
            Window.Top = Top;
            Window.Height = Height;
            Window.Width = Width;
        }

        public static void Shutdown()
        {
            try
            {
                // The stored window's dispatcher is used when Window is set; otherwise the calling
                // thread's dispatcher is used, which makes CheckAccess true.
                var dispatcher = Window?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher;
                
                if (dispatcher.CheckAccess())
                {
                    ShutdownCore();
                }
                else
                {
                    // Invoke blocks until ShutdownCore has finished on the UI thread.
                    dispatcher.Invoke(new Action(ShutdownCore));
                }
            }
            catch (Exception e)
            {
                // Any exception is written to the console and not rethrown, so callers never see a
                // shutdown failure.
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);

            }
        }

        public static void ShutdownCore()
        {
            // ロード済みのウィンドウを取得
            var windows = System.Windows.Application.Current.Windows.OfType<System.Windows.Window>().ToList();

            // 逆順にクローズ（新しく開かれたもの→古いもの）
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                var window = windows[i];

                // メインウィンドウは除外
                if (window != System.Windows.Application.Current.MainWindow &&
                    window.IsLoaded)
                {
                    // The main window is skipped here so that it is closed last, after all loaded
                    // child windows.
                    window.Close();
                }
            }
            
            
            // The stored Window takes precedence over MainWindow; Application.Shutdown is called
            // only when neither exists.
            if (Window != null)
            {
                Window.Close(); 
            }
            else if (System.Windows.Application.Current.MainWindow != null)
            {
                System.Windows.Application.Current.MainWindow.Close();

            }
            else
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        public static void DisableGameBar()
        {
            // Both values are written as 0 under the current user's registry hive.
            Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\GameDVR",
                "AppCaptureEnabled", 0);
            Registry.SetValue("HKEY_CURRENT_USER\\System\\GameConfigStore", "GameDVR_Enabled", 0);
        }

        public static void RestoreGameBar()
        {
        }

        // タスクバーを隠す処理
        public static void HideTaskBar()
        {
            // Shell_TrayWnd is the window class of the Windows taskbar.
            var hwnd = FindWindow("Shell_TrayWnd", null);
            ShowWindow(hwnd, SW_HIDE);
        }


        public static bool RestartOnExit { get; private set; }

        public static void RestartApplication()
        {
            // The flag is set before Shutdown so that code running during application exit can
            // read it.
            RestartOnExit = true;
            System.Windows.Application.Current.Shutdown();
        }

        // タスクバーを表示する処理
        public static void ShowTaskBar()
        {
            var hwnd = FindWindow("Shell_TrayWnd", null);
            ShowWindow(hwnd, SW_SHOW);
        }
    }
}
