/*
 * Holds screen display settings as public fields, most of them integers where only exactly 1 means
 * on. It derives read-only bool, WPF Visibility and zoom-option properties from those fields. The
 * derived properties keep no state of their own and are recomputed on every read, so a change to a
 * field shows up at once in every property built on it.
 */
using Newtonsoft.Json;
using System.Windows;

namespace DalnoDex.Core.Models.Setting
{
    public class DisplaySetting
    {
        public int ButtonNext;
        public int ButtonBack;
        public int ButtonMark;
        public int ButtonMarkArea;
        public int ButtonExplain;
        public int MarkArea;
        public int AdjustCharacter;
        public int AdjustColor;

        public ButtonCalculatorType ButtonCalculator;
        /// <summary>
        /// Two-dimensional grid of calculator key types; like every reference field here, it stays
        /// null unless something assigns it.
        /// </summary>
        public CalculatorKeyType[,] ButtonCalculatorSetting;

        public int InnerOperation;
        public int OuterOperation;
        public int InnerQuestion;
        public int OuterQuestion;

        public string Progressbar;

        /// <summary>
        /// 選択肢および問題文の画像を伸縮しない設定
        /// </summary>
        public int KeepResolutionFlag;

        /// <summary>
        /// 選択肢の画像を伸縮しない設定
        /// </summary>
        public int KeepStatementResolutionFlag;
        public int Zoomable;

        //計算ツール右上に回答テキストコピーボタンを使用するかどうか
        public UseAnswerTextCopyButton UseAnswerTextCopyButton;

        public UsePdfMode UsePdf;
        public UseWideMode UseWide;
        public UseMode UseComment;
        public UseGuideMode UseGuide;
        public ShowGuideTiming GuideTiming;
        public PdfDirection PdfDirection;

        public ZoomImageSettingType ZoomImageSetting;
        /// <summary>
        /// Builds a new ZoomImageSettingOption from the ZoomImageSetting bit mask on each read; for
        /// example, a value combining ColorPen and GoTop yields only HasColorPen and IsGoTop as
        /// true.
        /// </summary>
        public ZoomImageSettingOption ZoomImageSettingOption => new ZoomImageSettingOption((int)ZoomImageSetting);

        /// <summary>
        /// Returns the same integer as ZoomImageScaleBarType, since no separate width field exists.
        /// </summary>
        public int ZoomImageScaleBarWidth => ZoomImageScaleBarType;
        public int ZoomImageScaleBarType;
        public int ZoomImagePenRatio;

        public int ZoomImageMax;
        public int ZoomImageMin;
        public int ZoomImageStep;
        public string ZoomImageLabel;

        public string MarkUsageSetting;

        /// <summary>
        /// IndexButtonの表示幅の設定。null 指定で自動伸縮の設定
        /// </summary>
        public float? IndexButtonWidth;

        /// <summary>
        /// UseTextArea and UseTextMemo read these modes and are true only when the mode equals 1;
        /// the layouts are held separately in TextAreaSetting and TextMemoSetting.
        /// </summary>
        public int TextAreaMode;
        public int TextMemoMode;
        public ModernTextAreaSetting TextAreaSetting;
        public ModernTextAreaSetting TextMemoSetting;


        /// <summary>
        /// This is the only field with an explicit JSON name, so Newtonsoft.Json reads and writes
        /// it under the key waiting_message rather than the field name.
        /// </summary>
        [JsonProperty("waiting_message")]
        public string WaitingMessage;

        public bool UseTextArea => IntToBool(TextAreaMode);
        public bool UseTextMemo => IntToBool(TextMemoMode);

        public RadioButtonMode RadioButtonMode;

        /// <summary>
        /// True only for the App, Os and CustomApp calculator types; any other enum value gives
        /// false.
        /// </summary>
        public bool HasButtonCalculator => ButtonCalculator == ButtonCalculatorType.App || ButtonCalculator == ButtonCalculatorType.Os || ButtonCalculator == ButtonCalculatorType.CustomApp;
        public bool HasInnerQuestion => IntToBool(InnerQuestion);
        public bool IsDisableImageScaling => IntToBool(KeepResolutionFlag);
        public bool IsDisableStatementImageScaling => IntToBool(KeepStatementResolutionFlag);
        public bool IsZoomable => IntToBool(Zoomable);
        public Visibility VisilityNextButton => IntToVisibility(ButtonNext);
        public Visibility VisilityBackButton => IntToVisibility(ButtonBack);
        public Visibility VisilityMarkButton => IntToVisibility(ButtonMark);
        /// <summary>
        /// Unlike VisilityMarkButton, any value other than 1 collapses the button, so it takes no
        /// layout space instead of leaving a blank gap.
        /// </summary>
        public Visibility VisilityMarkButtonOrCollapsed => IntToBool(ButtonMark) ? Visibility.Visible : Visibility.Collapsed;
        public Visibility VisilityIndexButton => IntToVisibility(ButtonMarkArea);
        public Visibility VisibleExplanationNextButton => IntToVisibility(ButtonExplain);
        /// <summary>
        /// Visible only when Progressbar is exactly the string "1"; null, empty, "0" or " 1" all
        /// give Hidden.
        /// </summary>
        public Visibility VisibleProgressBar => !string.IsNullOrEmpty(Progressbar) && Progressbar == "1" ? Visibility.Visible : Visibility.Hidden;
        public Visibility VisibleMarkArea => IntToVisibility(MarkArea);
        public Visibility VisibilityAdjustCharacter => IntToVisibility(AdjustCharacter);
        public Visibility VisibleAdjustColor => IntToVisibility(AdjustColor);
        public Visibility VisibleInnerOperation => IntToVisibility(InnerOperation);
        public Visibility VisibleOuterOperation => IntToVisibility(OuterOperation);
        public Visibility VisibleInnerQuestion => IntToVisibility(InnerQuestion);
        public Visibility VisibleOuterQuestion => IntToVisibility(OuterQuestion);

        /// <summary>
        /// Only exactly 1 maps to Visible; 0, 2 or negative values give Hidden, and the element
        /// still keeps its layout space.
        /// </summary>
        private Visibility IntToVisibility(int value)
        {
            return value == 1 ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Uses strict equality with 1, so 2 or -1 count as off rather than as non-zero true
        /// values.
        /// </summary>
        private bool IntToBool(int value)
        {
            return value == 1;
        }
    }

    /// <summary>
    /// Read-only view of the zoom bit mask with one bool per flag, all fixed once in the
    /// constructor.
    /// </summary>
    public class ZoomImageSettingOption
    {
        public bool HasScrollButton { get; }
        public bool HasColorPen { get; }
        public bool IsWheelExpand { get; }
        public bool IsContinuationScale { get; }
        public bool IsInitSetHeight { get; }
        public bool IsGoTop { get; }
        public bool HasColorPenEraser { get; }
        public bool HasColorPenSizeControl { get; }
        public bool HasColorPenText { get; }

        /// <summary>
        /// Each property tests its own bit with a bitwise AND, so any combination of flags can be
        /// set. A value of 0 makes every property false, and bits that match none of the nine flags
        /// are ignored.
        /// </summary>
        public ZoomImageSettingOption(int value)
        {
            HasScrollButton = (value & (int)ZoomImageSettingType.ScallButton) != 0;
            HasColorPen = (value & (int)ZoomImageSettingType.ColorPen) != 0;
            IsWheelExpand = (value & (int)ZoomImageSettingType.WheelExpandMode) != 0;
            IsInitSetHeight = (value & (int)ZoomImageSettingType.InitSetHeight) != 0;
            IsGoTop = (value & (int)ZoomImageSettingType.GoTop) != 0;
            IsContinuationScale = (value & (int)ZoomImageSettingType.ContinuationScale) != 0;

            // The three colour pen sub-options are decoded without checking HasColorPen, so they
            // can be true while the pen itself is off.
            HasColorPenEraser = (value & (int)ZoomImageSettingType.ColorPenEraser) != 0;
            HasColorPenSizeControl = (value & (int)ZoomImageSettingType.ColorPenSizeControl) != 0;
            HasColorPenText = (value & (int)ZoomImageSettingType.ColorPenText) != 0;
        }
    }
}
