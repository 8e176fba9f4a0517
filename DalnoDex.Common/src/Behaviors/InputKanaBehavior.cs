/*
 * Keeps a TextBox's Japanese input mode in line with a global setting. When a TextBox with this
 * behavior gets focus, the handler reads the IME conversion mode of the hosting window through
 * IMM32. If that mode does not match ForceRoman, it sends an Alt+Kana keystroke to toggle it.
 * PressKanaLock pauses the application's global keyboard hook while the keys are sent.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using System.Windows.Interop;
using System.Windows.Media;

namespace DalnoDex.Common.Behaviors
{

    public class InputKanaBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Static, so this and ForceRoman are shared by every attached instance; Enabled is read
        /// only when the behavior attaches and detaches.
        /// </summary>
        public static bool Enabled { get; set; } = true;
        public static bool ForceRoman { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (Enabled) { AssociatedObject.GotFocus += AssociatedObject_GotFocus; }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (Enabled) { AssociatedObject.GotFocus -= AssociatedObject_GotFocus; }
        }

        void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            // Gets the native handle of the window that hosts the TextBox; the cast requires an
            // HwndSource presentation source.
            var handle = ((HwndSource)PresentationSource.FromDependencyObject((Visual)sender)).Handle;
            var b = Native.IsRomanInput(handle);
            // Toggles only on a mismatch. Roman input with ForceRoman true returns here, and
            // non-roman input with ForceRoman false returns below. For example, roman input with
            // ForceRoman false falls through and presses Kana.
            if (b && ForceRoman) {
                return;
            }
            if (!b && !ForceRoman) {
                return;
            }
            Native.PressKanaLock();
        }
    }

    public static class Native
    {
        [DllImport("user32.dll")]
        public static extern uint keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        [DllImport("user32.dll")]
        public static extern ushort GetKeyState(int nVirtKey);

        [DllImport("Imm32.dll")]
        public static extern bool ImmSetOpenStatus(IntPtr hIMC, bool fOpen);

        [DllImport("imm32.dll", SetLastError = true)]
        public static extern IntPtr ImmGetContext(IntPtr hWnd);

        [DllImport("imm32.dll", SetLastError = true)]
        public static extern bool ImmReleaseContext(IntPtr hWnd, IntPtr hIMC);

        [DllImport("imm32.dll", SetLastError = true)]
        public static extern bool ImmGetConversionStatus(IntPtr hIMC, ref int fdwConversion, ref int fdwSentence);

        [DllImport("Imm32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ImmSetConversionStatus(IntPtr hIMC, int fdwConversion, int fdwSentence);

        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        public const int WM_IME_CONTROL = 0x283;
        public const int IMC_GETCONVERSIONMODE = 0x1;
        public const int IMC_SETCONVERSIONMODE = 0x2;
        public const int IME_CMODE_NATIVE = 0x1;
        public const int IME_CMODE_KATAKANA = 0x2;
        public const int IME_CMODE_ROMAN = 0x10;

        public static void PressKanaLock()
        {
            DalnoDex.Core.Utils.Logger.Info(nameof(PressKanaLock));
            // Remembers whether the hook was running, so it is restarted only in that case.
            var originalGlobalHook = Core.Utils.Kiosk.GlobalKeyboardHook.Current != null && Core.Utils.Kiosk.GlobalKeyboardHook.Current.IsHooking;
            if (originalGlobalHook)
            {
                // グローバルキーボードフックを一時停止する
                Core.Utils.Kiosk.GlobalKeyboardHook.Current.StopHooking();
            }

            const byte VK_MENU = 0x12;
            const byte KEYEVENTF_KEYUP = 0x02;
            const byte VK_KANA = 0x15;

            // Alt down, Kana down, Kana up, Alt up: keys are released in reverse order so that Alt
            // is not left pressed.
            Native.keybd_event(VK_MENU, 0, 0, UIntPtr.Zero);
            Native.keybd_event(VK_KANA, 0, 0, UIntPtr.Zero);
            Native.keybd_event(VK_KANA, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            Native.keybd_event(VK_MENU, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);

            if (originalGlobalHook)
            {
                // グローバルキーボードフックを再開する
                Core.Utils.Kiosk.GlobalKeyboardHook.Current.StartHooking();
            }
        }

        public static bool IsImeEnabled(IntPtr hWnd)
        {
            var imc = Native.ImmGetContext(hWnd);
            // Returns true whenever the window has an input context, and as a side effect opens
            // the IME before releasing the context.
            var value = (imc != IntPtr.Zero);
            if (value)
            {
                Native.ImmSetOpenStatus(imc, true);
                Native.ImmReleaseContext(hWnd, imc);
            }
            return value;
        }

        public static bool IsRomanInput(IntPtr hWnd)
        {
            var imc = Native.ImmGetContext(hWnd);
            // A window without an input context counts as roman, so the focus handler still
            // presses Kana when ForceRoman is false.
            if (imc == IntPtr.Zero)
            {
                return true;
            }

            int conversionMode = 0;
            int sentenceMode = 0;
            Native.ImmSetOpenStatus(imc, true);
            Native.ImmGetConversionStatus(imc, ref conversionMode, ref sentenceMode);
            // Sets the native bit and keeps the other bits and the sentence mode. The result still
            // comes from the mode read before that change: a mode of 0x10 becomes 0x11 and returns
            // true.
            Native.ImmSetConversionStatus(imc, (conversionMode | Native.IME_CMODE_NATIVE), sentenceMode);
            Native.ImmReleaseContext(hWnd, imc);
            return ((conversionMode & Native.IME_CMODE_ROMAN) == Native.IME_CMODE_ROMAN);
        }
    }
}
