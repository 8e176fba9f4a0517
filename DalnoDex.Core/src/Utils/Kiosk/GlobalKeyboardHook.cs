/*
 * Installs a system-wide low-level keyboard hook that, while kiosk mode is on, swallows most keys
 * and key combinations. It lets through letters, digits, keypad keys, punctuation, a small set of
 * editing and navigation keys and four shortcuts. Create builds the Current instance with the hook
 * installed but inactive; StartHooking and StopHooking only flip IsHooking, which CallNextHook
 * reads on every key event. Ctrl+Alt+F10 is watched even while inactive: it turns kiosk mode on,
 * or, if already on, asks for confirmation and shuts the application down. The hook stays
 * installed until the finalizer removes it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DalnoDex.Core.Utils.Kiosk
{
    public class GlobalKeyboardHook
    {
        /// <summary>
        /// 監視を有効にしているか
        /// </summary>
        public bool IsHooking = false;

        private delegate int KeyboardHookDelegate(int code, KeyboardMessage message, ref KeyboardState state);

        public const int WH_KEYBOARD_LL = 13;
        public const int VK_CONTROL = 0x12;

        private readonly string _appName;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int hookType, KeyboardHookDelegate hookDelegate, IntPtr hInstance, uint threadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int CallNextHookEx(IntPtr hook, int code, KeyboardMessage message, ref KeyboardState state);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hook);

        [DllImport("user32.dll")]
        public static extern int GetAsyncKeyState(long vKey);

        /// <summary>
        /// Ctrl+X/V/C/Zをブロックするならtrue
        /// </summary>
        public bool IsBlockCtrlXVCZ { get; set; } = true;

        /// <summary>
        /// Tabをブロックするならtrue
        /// </summary>
        public bool IsBlockTab { get; set; } = true;

        /// <summary>
        /// Handle from SetWindowsHookEx; it is passed to every CallNextHookEx and released in the
        /// finalizer.
        /// </summary>
        private IntPtr hHook;

        /// <summary>
        /// Keeps the hook delegate from being garbage-collected while native code holds a pointer
        /// to it; IsAllocated also tells the finalizer whether cleanup is still due.
        /// </summary>
        private GCHandle hookDelegate;

        /// <summary>
        /// 無効にするキー一覧
        /// </summary>
        System.Windows.Forms.Keys[] diableKeys = new System.Windows.Forms.Keys[] {
            System.Windows.Forms.Keys.F1,System.Windows.Forms.Keys.F2,System.Windows.Forms.Keys.F3,
            System.Windows.Forms.Keys.F4,System.Windows.Forms.Keys.F5,System.Windows.Forms.Keys.F6,
            System.Windows.Forms.Keys.F7,System.Windows.Forms.Keys.F8,System.Windows.Forms.Keys.F9,
            System.Windows.Forms.Keys.F10,System.Windows.Forms.Keys.F11,System.Windows.Forms.Keys.F12,
            System.Windows.Forms.Keys.LWin,System.Windows.Forms.Keys.RWin,
            System.Windows.Forms.Keys.Capital,System.Windows.Forms.Keys.NumLock,
            System.Windows.Forms.Keys.Scroll,System.Windows.Forms.Keys.Insert,
            System.Windows.Forms.Keys.Tab,
            System.Windows.Forms.Keys.LMenu,System.Windows.Forms.Keys.RMenu
        };

        /// <summary>
        /// USキーボードの有効キー
        /// </summary>
        private readonly System.Windows.Forms.Keys[] whiteKeys = new System.Windows.Forms.Keys[] {
            System.Windows.Forms.Keys.Back,System.Windows.Forms.Keys.Return,
            System.Windows.Forms.Keys.ShiftKey,System.Windows.Forms.Keys.Space,System.Windows.Forms.Keys.Prior,
            System.Windows.Forms.Keys.Next,System.Windows.Forms.Keys.Left,System.Windows.Forms.Keys.Up,
            System.Windows.Forms.Keys.Right,System.Windows.Forms.Keys.Down,System.Windows.Forms.Keys.Delete,
            System.Windows.Forms.Keys.LShiftKey,System.Windows.Forms.Keys.RShiftKey,System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.F17,
            System.Windows.Forms.Keys.F5 | System.Windows.Forms.Keys.F17
            ,System.Windows.Forms.Keys.IMEConvert
        };


        public GlobalKeyboardHook(Module m, string appName)
        {
            _appName = appName;
            var hook = new KeyboardHookDelegate(CallNextHook);
            // Without this handle the delegate could be collected after the constructor returns,
            // and the next key event would call into freed memory.
            hookDelegate = GCHandle.Alloc(hook);

            IntPtr hInstance = Marshal.GetHINSTANCE(m);
            // Thread id 0 with WH_KEYBOARD_LL makes the hook global rather than per-thread. A zero
            // handle means installation failed, and the Win32 error is thrown so no instance is
            // returned.
            hHook = SetWindowsHookEx(WH_KEYBOARD_LL, hook, hInstance, 0);
            if (hHook == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            IsHooking = true;
        }

        public static GlobalKeyboardHook Current { get; set; }

        public static void Create(Type type, string appName)
        {
            // The first module of the type's assembly supplies the instance handle. StopHooking
            // right after means the hook is live but passes every key until StartHooking or
            // Ctrl+Alt+F10 turns kiosk mode on.
            Current = new GlobalKeyboardHook(type.Assembly.GetModules().First(), appName);
            Current.StopHooking();
        }

        ~GlobalKeyboardHook()
        {
            // The hook is removed before the handle is freed, and the IsAllocated check prevents a
            // second cleanup.
            if (hookDelegate.IsAllocated)
            {
                UnhookWindowsHookEx(hHook);
                hHook = System.IntPtr.Zero;
                hookDelegate.Free();
            }
        }

        public void StartHooking()
        {
            IsHooking = true;
        }

        public void StopHooking()
        {
            IsHooking = false;
        }

        private bool IsPressed(System.Windows.Forms.Keys check)
        {
            // Reads the current Shift/Control/Alt flags and requires every bit of check to be set,
            // so IsPressed(Keys.Control) is true for Ctrl alone and also for Ctrl+Shift.
            return (System.Windows.Forms.Control.ModifierKeys & check) == check;
        }

        private int CallNextHook(int code, KeyboardMessage message, ref KeyboardState state)
        {
            // A negative code must go straight to the next hook without processing. Otherwise,
            // returning 1 swallows the event and CallNextHookEx lets it through. Key-down and
            // key-up events are judged alike, except for the F10 toggle.
            if (code >= 0)
            {
                // Ctrl+Alt+F10: キオスクモード開始または強制終了
                if (IsPressed(Keys.Control) && IsPressed(Keys.Alt) && state.KeyCode == Keys.F10 && message == KeyboardMessage.KeyUp && !IsShowMessageBox)
                {
                    // Fires on the F10 release, and only if no toggle dialog is already open. The
                    // dialog runs on a pool thread so this callback returns without waiting for
                    // the user, and the F10 release itself still goes through the checks below.
                    Task.Run(() =>
                    {
                        IsShowMessageBox = true;
                        if (!IsHooking)
                        {
                            System.Windows.Forms.MessageBox.Show(null, "Kiosk Mode is started.", _appName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);

                            // Set only after the info box is closed, so filtering starts once the
                            // user has acknowledged it.
                            IsHooking = true;
                        }
                        else
                        {
                            // 終了処理を行う

                            var dlg = System.Windows.Forms.MessageBox.Show(Localizer.Translate("App_ForceFinishDialog_Message"), _appName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                            if (dlg == System.Windows.Forms.DialogResult.OK)
                            {
                                Logger.Info("Exec Ctrl Alt F10 shutdown.");
                                AppUtil.Shutdown();
                            }
                        }
                        IsShowMessageBox = false;
                    });
                }
                // While inactive every key passes, which is why the F10 toggle is checked before
                // this line.
                if (!IsHooking)
                {
                    // キオスクモードでない
                    return CallNextHookEx(hHook, code, message, ref state);
                }

                // 以下のショートカットは常に有効
                if (IsPressed(Keys.Control) && IsPressed(Keys.Alt) && state.KeyCode == Keys.M)
                {
                    // These four shortcuts must be tested before the blanket Ctrl and Alt blocks
                    // further down, or they would be swallowed like any other combination.
                    return CallNextHookEx(hHook, code, message, ref state);
                }

                if (IsPressed(Keys.Control) && IsPressed(Keys.Alt) && state.KeyCode == Keys.P)
                {
                    return CallNextHookEx(hHook, code, message, ref state);
                }

                if (IsPressed(Keys.Control) && IsPressed(Keys.Alt) && state.KeyCode == Keys.S)
                {
                    return CallNextHookEx(hHook, code, message, ref state);
                }

                if (IsPressed(Keys.Control) && IsPressed(Keys.Shift) && state.KeyCode == Keys.S)
                {
                    return CallNextHookEx(hHook, code, message, ref state);
                }

                // CONTROL キー
                if (!IsBlockCtrlXVCZ)
                {
                    // Ctrl+X, V, C and Z pass only when IsBlockCtrlXVCZ is false; otherwise they
                    // reach the Ctrl block below and are swallowed.
                    if (IsPressed(Keys.Control))
                    {
                        if (state.KeyCode == Keys.X || state.KeyCode == Keys.V || state.KeyCode == Keys.C || state.KeyCode == Keys.Z)
                        {
                            return CallNextHookEx(hHook, code, message, ref state);
                        }
                    }
                }

                // 状態キー
                if (state.KeyCode == Keys.LControlKey || state.KeyCode == Keys.RControlKey)
                {
                    // The Ctrl, Alt and Shift key events themselves always pass, so only the keys
                    // pressed together with them are judged.
                    return CallNextHookEx(hHook, code, message, ref state);
                }
                // 状態キー
                if (state.KeyCode == Keys.LMenu || state.KeyCode == Keys.RMenu)
                {
                    return CallNextHookEx(hHook, code, message, ref state);
                }
                if (state.KeyCode == Keys.LShiftKey || state.KeyCode == Keys.RShiftKey)
                {
                    return CallNextHookEx(hHook, code, message, ref state);
                }
                // TABキー
                if (!IsBlockTab)
                { // ブロック解除
                    // With Tab unblocked, plain Tab passes but Alt+Tab and Ctrl+Tab are still
                    // swallowed. With Tab blocked, Tab (9) matches no list or range below and ends
                    // at return 1.
                    if (state.KeyCode == Keys.Tab)
                    {
                        if (IsPressed(Keys.Alt))
                        {
                            return 1;
                        }

                        if (IsPressed(Keys.Control))
                        {
                            return 1;
                        }

                        return CallNextHookEx(hHook, code, message, ref state);
                    }
                }
                // Ctrl
                if (IsPressed(Keys.Control))
                {
                    // Any remaining key with Ctrl or Alt held is swallowed: Ctrl+A stops here even
                    // though A alone would pass the 48–90 range.
                    return 1;
                }
                // ALT
                if (IsPressed(Keys.Alt))
                {
                    return 1;
                }

                // NUM LOCK
                if (state.KeyCode == Keys.NumLock)
                {
                    return CallNextHookEx(hHook, code, message, ref state);
                }

                {
                    // 許可キー
                    if (System.Array.IndexOf(whiteKeys, state.KeyCode) >= 0)
                    {
                        // The allow list is tested before the numeric ranges; a key missed by both
                        // is swallowed.
                        return CallNextHookEx(hHook, code, message, ref state);
                    }

                    // 英数キー
                    if (48 <= (int)state.KeyCode && (int)state.KeyCode <= 90)
                    {
                        // 48–90 covers the virtual-key codes for 0–9 (48–57) and A–Z (65–90).
                        return CallNextHookEx(hHook, code, message, ref state);
                    }

                    // テンキー
                    if (96 <= (int)state.KeyCode && (int)state.KeyCode <= 111)
                    {
                        // 96–111 spans NumPad0 through the keypad Divide key.
                        return CallNextHookEx(hHook, code, message, ref state);
                    }

                    // ; < = > ? @ の範囲
                    if (186 <= (int)state.KeyCode && (int)state.KeyCode <= 226)
                    {
                        // 186–226 spans the OEM punctuation keys, from OemSemicolon (186) to
                        // OemBackslash (226).
                        return CallNextHookEx(hHook, code, message, ref state);
                    }

                    // 無効キー
                }
                // Example: Escape (27) or F1 with no modifier is in no list or range and is
                // swallowed here.
                return 1;
            }
            else
            {
                return CallNextHookEx(hHook, code, message, ref state);
            }
        }

        /// <summary>
        /// MessageBoxを表示しているか
        /// </summary>
        public bool IsShowMessageBox { get; set; }
    }
}
