/*
 * Each member after Default is a single bit, so settings combine with bitwise OR and are tested
 * with AND. GoTop sits at bit 5, and 1 << 4 has no member.
 */
namespace DalnoDex.Core.Models.Setting
{
    /// <summary>
    /// PDFワイドダイアログの挙動を制御するビットマスク
    /// </summary>
    public enum ZoomImageSettingType
    {
        // 使用する機能関係（拡大ﾎﾞﾀﾝのみ表示、ペンモード）
        Default = 0,           // デフォルト動作
        ScallButton = 1 << 0,  // 拡大ボタンのみの表示モード
        ColorPen = 1 << 1,     // 色ペンを使用（鉛筆・消しゴムが表示される）

        // その他設定
        WheelExpandMode = 1 << 2,       // マウスホイールで画像を拡大するモード
        InitSetHeight = 1 << 3,         // 高さが配信設定で可変
        GoTop = 1 << 5,                 // 全員をダイアログ最上位に固定するモード
        ContinuationScale = 1 << 6,     // ズームボタン変更時にスケールを維持する
        ColorPenEraser = 1 << 7,        // 消しゴムモードを使用
        ColorPenSizeControl = 1 << 8,   // ペン・消しゴムの太さ可変
        ColorPenText = 1 << 9,          // テキスト入力ペン
        PenModeMin = 1 << 10,           // ペンモード中の最小化
        /// <summary>
        /// All is 1 + 2 + 4 + 8 = 15, covering ScallButton through InitSetHeight, so GoTop and
        /// every bit above it stay off unless added.
        /// </summary>
        All = ScallButton | ColorPen | WheelExpandMode | InitSetHeight,
    }
}
