using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalnoDex.Core.Utils.Kiosk
{
    /// <summary>
    /// KeyboardHookイベントハンドラデリゲート
    /// </summary>
    /// <param name="sender">イベント送信者</param>
    /// <param name="e">イベント引数</param>
    public delegate void KeyboardHookedEventHandler(object sender, KeyboardHookedEventArgs e);

    /// <summary>
    /// キーボードメッセージの種類
    /// </summary>
    enum KeyboardMessage
    {
        /// <summary>
        /// WM_KEYDOWN
        /// </summary>
        KeyDown = 0x0100,

        /// <summary>
        /// WM_KEYUP
        /// </summary>
        KeyUp = 0x0101,

        /// <summary>
        /// WM_SYSKEYDOWN 
        /// </summary>
        SysKeyDown = 0x0104,

        /// <summary>
        /// WM_SYSKEYUP
        /// </summary>
        SysKeyUp = 0x0105,
    }

    /// <summary>
    /// KBDLLHOOKSTRUCT 構造体
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct KeyboardState
    {
        /// <summary>
        /// 仮想キーコード: fLowLevelKeyboardProc の アクションコードが HC_ACTION 場合にかぎり、1から254の値を使用できます。
        /// </summary>
        public Keys KeyCode;

        /// <summary>
        /// スキャンコード
        /// </summary>
        public int ScanCode;

        /// <summary>
        /// フラグ: {0, LLKHF_ALTDOWN(32) + LLKHF_UP(128), LLKHF_ALTDOWN(32), LLKHF_INJECTED(16) }
        /// </summary>
        public KeyboardStateFlag Flag;

        /// <summary>
        /// タイムスタンプ: システム時間をミリ秒単位で表します。
        /// </summary>
        public int Time;

        /// <summary>
        /// メッセージに関連付けられた任意の追加情報: 通常はこの要素は使用されません。
        /// </summary>
        public IntPtr ExtraInfo;
    }

    /// <summary>
    /// キーの押下状態
    /// </summary>
    public enum KeyboardUpDown
    {
        /// <summary>
        /// キーを押下した時
        /// </summary>
        Down,

        /// <summary>
        /// キーを離した時
        /// </summary>
        Up
    }
}
