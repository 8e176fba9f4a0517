/*
 * Turns off the Windows accessibility shortcuts for sticky keys, filter keys and toggle keys
 * through SystemParametersInfo. For each feature it reads the current settings structure, clears
 * the feature-on and hotkey-active bits, and writes the structure back. The write saves the change
 * to the user profile and broadcasts it. Each step logs and returns on failure rather than
 * throwing, so DisableAccessibilityHotKeys always tries all three.
 */
using System.Runtime.InteropServices;
namespace DalnoDex.Core.Utils.Kiosk
{
    public class KeyUtil
    {

        [StructLayout(LayoutKind.Sequential)]
        private struct FILTERKEYS
        {
            public uint cbSize;
            public int dwFlags;
            public int iWaitMSec;//A受理までの猶予時間(ミリ秒)
            public int iDelayMSec;//B長押し検知までの時間(ミリ秒)
            public int iRepeatMSec;//Cキー入力間隔(ミリ秒)
            public int iBounceMSec;//Dはね返し抑止時間
        }

        /// <summary>
        /// Matches the two-field size-and-flags structure that both sticky keys and toggle keys
        /// use, which is why one helper serves both; filter keys needs the longer FILTERKEYS
        /// layout.
        /// </summary>
        private struct KeyParam
        {
            public uint cbSize;
            public int dwFlags;
        };

        private const int
            KEYSON = 1,
            HOTKEYACTIVE = 4,
            SPI_GETSTICKYKEYS = 58,
            SPI_SETSTICKYKEYS = 59,
            SPI_GETFILTERKEYS = 50,
            SPI_SETFILTERKEYS = 51,
            SPI_GETTOGGLEKEYS = 52,
            SPI_SETTOGGLEKEYS = 53,
            SPIF_UPDATEINIFILE = 0x01,
            SPIF_SENDCHANGE = 0x02;

        [DllImport("user32.dll")]
        private static extern int SystemParametersInfo(int uiAction, int uiParam, out KeyParam pvParam, int fWinIni);

        [DllImport("user32.dll")]
        private static extern int SystemParametersInfo(int uiAction, int uiParam, out FILTERKEYS pvParam, int fWinIni);

        public static void DisableAccessibilityHotKeys()
        {
            DisableStickyKey();
            DisableFilterKey();
            DisableToggleKey();
        }

        /// <summary>
        /// 固定キー(SHIFTを連続5回)を無効化
        /// </summary>
        protected static void DisableStickyKey()
        {
            _DisableHotKey("固定キー", SPI_GETSTICKYKEYS, SPI_SETSTICKYKEYS);
        }
        /// <summary>
        /// フィルタキー（右SHIFTを8秒間押しっぱなし）を無効化
        /// </summary>
        protected static void DisableFilterKey()
        {
            // cbSize must hold the structure size before the read, and the same size is passed as
            // uiParam.
            FILTERKEYS lpfk = new FILTERKEYS() { cbSize = (uint)Marshal.SizeOf(typeof(FILTERKEYS)) };
            var result = SystemParametersInfo(SPI_GETFILTERKEYS, (int)lpfk.cbSize, out lpfk, 0);
            // Zero means the read failed; nothing is written, so the current setting stays as it
            // is.
            if (result == 0)
            {
                Logger.Info($"{"フィルタキー"}のホットキーの取得に失敗しました。 {result}");
                return;
            }
            //ホットキーオフ
            lpfk.dwFlags &= ~HOTKEYACTIVE;
            //キー入力オフ
            lpfk.dwFlags &= ~KEYSON;
            
            // Example: flags 5 (feature on plus hotkey active) become 5 & ~4 = 1, then 1 & ~1 = 0,
            // turning off both the feature and its shortcut. UPDATEINIFILE | SENDCHANGE makes the
            // change persist and notifies running windows.
            result = SystemParametersInfo(SPI_SETFILTERKEYS, (int)lpfk.cbSize, out lpfk, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
            if (result == 0)
            {
                Logger.Info("フィルタキーのホットキーの無効化に失敗しました。");
                return;
            }
            Logger.Info($"フィルタキーのホットキーを無効化しました。");
        }
        /// <summary>
        /// トグルキー(NUMロック摘出時常に5秒間)を無効化
        /// </summary>
        protected static void DisableToggleKey()
        {
            _DisableHotKey("切り替えキー", SPI_GETTOGGLEKEYS, SPI_SETTOGGLEKEYS);
        }

        /// <summary>
        /// 指定したアクセシビリティ機能のホットキーを無効化
        /// </summary>
        public static void _DisableHotKey(string keyName, int getAction, int setAction)
        {
            // Follows the same read, clear and write sequence as DisableFilterKey, using the short
            // structure. getAction and setAction must belong to the same feature, for example
            // SPI_GETSTICKYKEYS with SPI_SETSTICKYKEYS, or the flags read from one feature would
            // be written to another.
            KeyParam lpfk = new KeyParam() { cbSize=(uint)Marshal.SizeOf(typeof(KeyParam)) };
            var result = SystemParametersInfo(getAction, (int)lpfk.cbSize, out lpfk,0);
            if (result == 0)
            {
                Logger.Info($"{keyName}のホットキーの取得に失敗しました。 {result}");
                return;
            }
            //ホットキーオフ
            lpfk.dwFlags &= ~HOTKEYACTIVE;
            //キー入力オフ
            lpfk.dwFlags &= ~KEYSON;

            result = SystemParametersInfo(setAction, (int)lpfk.cbSize, out lpfk, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
            if (result == 0)
            {
                Logger.Info(keyName + "のホットキーの無効化に失敗しました。");
                return;
            }
            Logger.Info(keyName + "のホットキーを無効化しました。");
        }
    }
}
