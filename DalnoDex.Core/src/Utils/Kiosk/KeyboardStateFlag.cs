using System;

namespace DalnoDex.Core.Utils.Kiosk
{
    /// <summary>
    /// KBDLLHOOKSTRUCT flags
    /// </summary>
    [Flags]
    public enum KeyboardStateFlag : int
    {
        /// <summary>
        /// Bit values of the flags field reported by the low-level keyboard hook.
        /// </summary>
        Extended = 0x01,
        Injected = 0x10,
        AltDown = 0x20,
        Up = 0x80,
    }

    /// <summary>
    /// KeyboardHookedEventHandlerのイベント引数
    /// </summary>
    public class KeyboardHookedEventArgs : EventArgs
    {
    }
}
