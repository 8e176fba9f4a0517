/*
 * Controls the Windows keyboard input mode by reading key toggle states with GetKeyState and
 * simulating key presses with keybd_event. Switching between kana and romaji input reads the low
 * bit of the VK_KANA state and presses the key only when the current mode differs from the
 * requested one. While the key is pressed, TypeKanaKey stops the global keyboard hook if it was
 * running and starts it again afterwards. NumLock follows the same read-then-toggle pattern, and a
 * shared static timer calls EnableNumLock every 200 ms until it is stopped.
 */
using System;
using System.Runtime.InteropServices;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Kiosk;

namespace DalnoDex.Common.Utils;

public class InputUtil
{
    /// <summary>
    /// Holds the running force-enable timer; null means none is running, and
    /// StartNumLockForceEnabling checks this so that it never creates a second timer.
    /// </summary>
    private static System.Timers.Timer? _numlockTimer;

    [DllImport("user32.dll")]
    public static extern uint keybd_event(
        byte bVk,   // 仮装キーコード
        byte bScan, // 0 (キーボードのスキャンコードがハードとソフトで
        // 違うが、おまじないで必ず 0 にしている）
        uint dwFlags, // オプションフラグ
        UIntPtr dwExtraInfo // 補足情報（呼び出し側と受取側で独自に規程）
    );

    /// <summary>
    /// 指定された仮装キーが押されているかどうかを取得する
    /// </summary>
    /// <param name="nVirtKey">調べたい仮装キーコード</param>
    /// <returns>キーの状態</returns>
    [DllImport("user32.dll")]
    private static extern ushort GetKeyState(int nVirtKey);
    
    [DllImport("msctf.dll", PreserveSig = false)]
    public static extern void SetInputScope(IntPtr hwnd, System.Windows.Input.InputScopeNameValue scope);


    public static InputMethodType GetInputMethod()
    {
        // The low-order bit of GetKeyState is the toggle state, so a result of 0x0001 means kana
        // input is on and gives Kana, while 0x0000 gives Roma.
        var isOn = (GetKeyState(0x15) & 1) == 1; // VK_KANA = 0x15

        return !isOn ? InputMethodType.Roma : InputMethodType.Kana;
    }

    /// <summary>
    /// Values other than Kana and Roma fall through both branches and change nothing.
    /// </summary>
    public static void SetInputMethod(InputMethodType inputMethodType)
    {
        if (inputMethodType == InputMethodType.Kana)
        {
            SetInputMethodKana();
        }
        else if (inputMethodType == InputMethodType.Roma)
        {
            SetInputMethodRoma();
        }
    }
    public static void SetInputMethodKana()
    {
        // VK_KANA toggles on each press, so it is pressed only when the mode differs; pressing it
        // unconditionally would flip away from a mode that is already correct.
        if (GetInputMethod() != InputMethodType.Kana)
        {
            TypeKanaKey();
        }
    }

    public static void SetInputMethodRoma()
    {
        if (GetInputMethod() != InputMethodType.Roma)
        {
            TypeKanaKey();
        }
    }

    private static void TypeKanaKey()
    {
        // The hook state is captured before stopping so the hook is restarted only if it was
        // running when this method began.
        var hooking = GlobalKeyboardHook.Current.IsHooking;
        if (hooking)
        {
            GlobalKeyboardHook.Current.StopHooking();
        }

        Logger.Info("TypeKanaKey");

        // A key-down followed by a key-up (flag 0x0002, KEYEVENTF_KEYUP) makes one complete press.
        keybd_event(0x15, 0, 0, (UIntPtr)0);
        keybd_event(0x15, 0, 0x0002, (UIntPtr)0);


        if (hooking)
        {
            GlobalKeyboardHook.Current.StartHooking();
        }
    }

    public static void Kana()
    {
        var isOn = GetKeyState(0x15) > 0;
        System.Windows.MessageBox.Show($"現在かなキーが{(isOn ? "オン" : "オフ")}です。");

        if (System.Windows.MessageBox.Show("ローマ字入力にしますか？（Noの場合はかな入力になります）", "確認",
                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question
            ) == System.Windows.MessageBoxResult.Yes)
        {
            // Yes means romaji, so the key is pressed only when kana is currently reported on; No
            // below presses it only when kana is off.
            if (isOn)
            {
                keybd_event(0x15, 0, 0, (UIntPtr)0);
                keybd_event(0x15, 0, 0x0002, (UIntPtr)0);
            }
        }
        else
        {
            if (!isOn)
            {
                keybd_event(0x15, 0, 0, (UIntPtr)0);
                keybd_event(0x15, 0, 0x0002, (UIntPtr)0);
            }
        }
    }

    public static void EnableNumLock()
    {
        // 0x90 is VK_NUMLOCK and the low bit is its toggle state; if it is already on, nothing is
        // pressed.
        var isOn = (GetKeyState(0x90) & 1) == 1;

        if (isOn)
        {
            return;
        }

        TypeNumLockKey();
    }

    public static void DisableNumLock()
    {
        var isOn = (GetKeyState(0x90) & 1) == 1;

        if (!isOn)
        {
            return;
        }

        TypeNumLockKey();
    }

    public static void TypeNumLockKey()
    {
        Logger.Info("TypeNumLockKey");
        keybd_event(0x90, 0, 0, (UIntPtr)0);
        keybd_event(0x90, 0, 0x0002, (UIntPtr)0);
    }
    
    /// <summary>
    /// Repeated calls return here while a timer exists, so only one timer ever ticks.
    /// </summary>
    public static void StartNumLockForceEnabling()
    {
        if (_numlockTimer != null)
        {
            return;
        }

        Logger.Info("StartNumLockForceEnabling");

        _numlockTimer = new System.Timers.Timer
        {
            Interval = 200
        };

        // Elapsed runs on a thread-pool thread every 200 ms; each tick presses NumLock only if it
        // has been turned off, so ticks while it is on do nothing.
        _numlockTimer.Elapsed += (sender, args) => { EnableNumLock(); };

        _numlockTimer.Start();
    }

    public static void StopNumLockForceEnabling()
    {
        Logger.Info("StopNumLockForceEnabling");

        _numlockTimer?.Stop();
        // Clearing the field lets a later StartNumLockForceEnabling call create a new timer.
        _numlockTimer = null;
    }
}
