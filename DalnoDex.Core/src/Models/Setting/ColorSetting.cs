/*
 * Builds a set of WPF colors from a dynamic settings object whose string values are parsed once,
 * in the constructor. Some keys must be present, some fall back to fixed default strings, and the
 * three guide_* keys may stay unset as null. Each public color getter reads a readonly field
 * through ConvertInverse, so these colors never change after construction and raise no
 * notifications. Only the remaining-time foreground can change later: SetRemainTimeForeground
 * updates it and raises PropertyChanged, and until it is called the value follows the header
 * foreground.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using DalnoDex.Core.Annotations;

namespace DalnoDex.Core.Models.Setting
{
    /// <summary>
    /// 色の設定
    /// </summary>
    public class ColorSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// Parsed colors, assigned only in the constructor; the public getters hand them out
        /// through ConvertInverse.
        /// </summary>
        private  readonly Color _backgroundBackground;
        private readonly Color _mainBackground;
        private readonly Color _headerForeground;
        private readonly Color _headerBackground;
        private readonly Color _examForeground;
        private readonly Color _examBackground;
        private readonly Color _footerBackground;
        private readonly Color _guide;
        private readonly Color _comment;
        private readonly Color _zoomImageBackground;
        /// <summary>
        /// Null means the settings gave no value for that guide element, and the matching getter
        /// then returns null as well.
        /// </summary>
        private readonly Color? _guideFrame;
        private readonly Color? _guideButton;
        private readonly Color? _guideTab;
       
        /// <summary>
        /// 背景（背景）
        /// </summary>
        public Color BackgroundBackground => ConvertInverse(_backgroundBackground);

        /// <summary>
        /// 背景（メイン）
        /// </summary>
        public Color MainBackground => ConvertInverse(_mainBackground);

        /// <summary>
        /// 前景（ヘッダ）
        /// </summary>
        public Color HeaderForeground => ConvertInverse(_headerForeground);

        /// <summary>
        /// 背景（ヘッダ）
        /// </summary>
        public Color HeaderBackground => ConvertInverse(_headerBackground);

        /// <summary>
        /// 前景（試験）
        /// </summary>
        public Color ExamForeground => ConvertInverse(_examForeground);

        /// <summary>
        /// 背景（試験）
        /// </summary>
        public Color ExamBackground => ConvertInverse(_examBackground);

        /// <summary>
        /// 背景（フッタ）
        /// </summary>
        public Color FooterBackground => ConvertInverse(_footerBackground);

        /// <summary>
        /// ガイド
        /// </summary>
        public Color Guide => ConvertInverse(_guide);

        /// <summary>
        /// コメント
        /// </summary>
        public Color Comment => ConvertInverse(_comment);

        /// <summary>
        /// 拡大画像の背景
        /// </summary>
        public Color ZoomImageBackground => ConvertInverse(_zoomImageBackground);

        /// <summary>
        /// ガイドの枠
        /// </summary>
        public Color? GuideFrame => _guideFrame.HasValue ? ConvertInverse(_guideFrame.Value) : (Color?)null;

        /// <summary>
        /// ガイドのボタン
        /// </summary>
        public Color? GuideButton => _guideButton.HasValue ? ConvertInverse(_guideButton.Value) : (Color?)null;

        /// <summary>
        /// ガイドのタブ
        /// </summary>
        public Color? GuideTab => _guideTab.HasValue ? ConvertInverse(_guideTab.Value) : (Color?)null;
        /// <summary>
        /// 色の設定
        /// </summary>
        /// <param name="color"></param>
        public ColorSetting(dynamic color)
        {
            // These seven keys are read by member access with no default, so their values must be
            // strings that ColorConverter can parse.
            _backgroundBackground = ConvertFromString((string)color.bg_back);
            _mainBackground = ConvertFromString((string)color.bg_main);
            _headerForeground = ConvertFromString((string)color.fg_header);
            _headerBackground = ConvertFromString((string)color.bg_header);
            _examForeground = ConvertFromString((string)color.fg_exam);
            _examBackground = ConvertFromString((string)color.bg_exam);
            _footerBackground = ConvertFromString((string)color.bg_footer);
            // The key is looked up with the indexer and checked against null, so the settings
            // value is used only when present, otherwise the fixed string.
            _guide = color["guide"] != null ? ConvertFromString((string)color.guide) : ConvertFromString("#005731");
            _comment = color["comment"] != null
                ? ConvertFromString((string)color.comment)
                : ConvertFromString("#ff0000");
            _zoomImageBackground = color["bg_zoom_image"] != null
                ? ConvertFromString((string)color.bg_zoom_image)
                : ConvertFromString("#A9A9A9");
            // IsNullOrEmpty treats a missing key and an empty string alike; for example
            // "guide_frame": "" leaves _guideFrame null rather than trying to parse an empty
            // string.
            _guideFrame = string.IsNullOrEmpty((string)color["guide_frame"]) == false
                ? ConvertFromString((string)color["guide_frame"])
                : (Color?)null;
            _guideButton = string.IsNullOrEmpty((string)color["guide_button"]) == false
                ? ConvertFromString((string)color["guide_button"])
                : (Color?)null;
            _guideTab = string.IsNullOrEmpty((string)color["guide_tab"]) == false
                ? ConvertFromString((string)color["guide_tab"])
                : (Color?)null;
        }
        
        /// <summary>
        /// 残り時間の前景
        /// </summary>
        private Color? _remainTimeForeground;
        /// <summary>
        /// 残り時間の前景
        /// </summary>
        public Color RemainTimeForeground => _remainTimeForeground ?? _headerForeground;
        /// <summary>
        /// 残り時間の前景
        /// </summary>
        /// <param name="value"></param>
        public void SetRemainTimeForeground(string value)
        {
            // If the string cannot be parsed the conversion throws before the assignment, so the
            // previous value stays and no event is raised.
            _remainTimeForeground = ConvertFromString(value);
            // RemainTimeForeground is computed rather than stored, so bindings learn of the new
            // value only through this notification; before the first call they see
            // _headerForeground.
            OnPropertyChanged(nameof(RemainTimeForeground));
            
        }

        /// <summary>
        /// 文字列からカラーに変換
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private Color ConvertFromString(string value)
        {
            // ColorConverter returns object, hence the cast; it accepts the forms it supports,
            // such as "#RRGGBB", "#AARRGGBB" and named colors.
            return (Color)ColorConverter.ConvertFromString(value);
        }
        /// <summary>
        /// 反転
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private Color ConvertInverse(Color color)
        {
            return color;
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChangedイベント呼び出し
        /// </summary>
        /// <param name="propertyName">プロパティ名（省略可）</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
