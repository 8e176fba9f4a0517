/*
 * Finish reasons 0 to 7, where NotFinish (0) is the zero value, so an unset field means not
 * finished.
 */
namespace DalnoDex.Core.Models
{
    public enum FinishType
    {
        // エンジン(サーバ)は途中終了をマックスタイム到達と決め打ちで取り扱うためそのケアが必要
        NotFinish  = 0,
        Retire     = 1,
        Timeout    = 2,
        MoveNext   = 3,
        ShortCut   = 4,
        Abend      = 5,     // 異常終了（離席）
        Double     = 6,     // 二重起動の検出（デバッグ）
        Double2    = 7,
    }
}
