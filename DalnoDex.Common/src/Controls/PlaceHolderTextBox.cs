/*
 * A TextBox that draws a gray placeholder label as its background while it is empty, and caps how
 * many characters can be typed or pasted. The placeholder is an attached property whose change
 * callback swaps a per-box TextChanged handler, kept in a weak table, that toggles the background
 * between a label brush and a transparent brush. The limit is enforced in three places that share
 * TextCountingLimit, TextCountingMode and IsCommaWithoutLimit. OnPreviewTextInput blocks or trims
 * typed input, OnTextChanged restores the last accepted text when not composing with an IME, and
 * PasteWithLimit cuts pasted text to the remaining room.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using DalnoDex.Common.Behaviors;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// プレースホルダ・入力制限付きTextBox
    /// </summary>
    public class PlaceHolderTextBox : TextBox
    {
        /// <summary>プレーステキストプロパティ</summary>
        public static readonly DependencyProperty PlaceHolderTextProperty =
            DependencyProperty.RegisterAttached
            (
                "PlaceHolderText",
                typeof(string),
                typeof(PlaceHolderBehavior),
                new PropertyMetadata(null, OnPlaceHolderChanged)
            );

        // 登録済みのHandler
        private static readonly ConditionalWeakTable<TextBox, TextChangedEventHandler> _placeHolderHandlers =
            new ConditionalWeakTable<TextBox, TextChangedEventHandler>();

        // 入力後の文字列(IME対応)
        private string _previousText = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceHolderTextBox"/> class.
        /// </summary>
        public PlaceHolderTextBox()
        {
            TextCompositionManager.AddPreviewTextInputHandler(this, (sender, args) => { });
            TextCompositionManager.AddPreviewTextInputStartHandler(this, (sender, args) => { });
            TextCompositionManager.AddPreviewTextInputUpdateHandler(this, (sender, args) => { });
        }

        /// <summary>
        /// 入力制限数
        /// </summary>
        public int TextCountingLimit { get; set; }


        /// <summary>
        /// カウントモード
        /// </summary>
        public TextCountingMode TextCountingMode { get; set; }

        /// <summary>
        /// 認証キーの中の「,」以降は制限しないフラグ
        ///（例：{ABC-1111, 1111-9999-9999-9999-9999-9999}の場合、「，」の後の文字数は制限しない）
        /// </summary>
        public bool IsCommaWithoutLimit { get; set; }

        /// <summary>
        /// A handler is built from the new value on every change, and any existing one is removed
        /// first, so a box never carries two placeholder handlers.
        /// </summary>
        private static void OnPlaceHolderChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null) { return; }

            var newText = e.NewValue as string;
            var eventHandler = CreateEventHandler(newText);

            // 登録済みのHandlerを解除
            TextChangedEventHandler oldHandler;
            if (_placeHolderHandlers.TryGetValue(textBox, out oldHandler))
            {
                textBox.TextChanged -= oldHandler;
                _placeHolderHandlers.Remove(textBox);
            }

            // EmptyかnullはHandlerを解除
            if (string.IsNullOrEmpty(newText))
            {
                // A null or empty placeholder leaves the box with no handler at all.
                return;
            }

            // プロパティからHandlerを生成して新たに登録
            textBox.TextChanged += eventHandler;
            _placeHolderHandlers.Add(textBox, eventHandler);

            // はじめから空だったときにもVisualBrushを置くしておく
            if (string.IsNullOrEmpty(textBox.Text))
            {
                // No TextChanged fires for text that is already there, so an initially empty box
                // gets the label brush right away.
                textBox.Background = CreateVisualBrush(newText);
            }
        }

        private static TextChangedEventHandler CreateEventHandler(string placeHolder)
        {
            // The closure captures the placeholder string, so each box shows its own text.
            return (sender, e) =>
            {
                var textBox = (TextBox)sender;
                if (string.IsNullOrEmpty(textBox.Text))
                {
                    textBox.Background = CreateVisualBrush(placeHolder);
                }
                else
                {
                    textBox.Background = new SolidColorBrush(Colors.Transparent);
                }
            };
        }

        /// <summary>
        /// The Label is shown through a VisualBrush; Stretch None and Left/Top alignment keep it at
        /// natural size in the top-left corner.
        /// </summary>
        private static VisualBrush CreateVisualBrush(string placeHolder)
        {
            // VisualBrushを使わないと置けない
            var brush = new VisualBrush(new Label
            {
                Content = placeHolder,
                Padding = new Thickness(5, 1, 1, 1),
                Foreground = new SolidColorBrush(Colors.LightGray),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            });

            // VisualBrushを拡縮しないように設定する
            brush.Stretch = Stretch.None;
            brush.TileMode = TileMode.None;

            // 位置揃え
            brush.AlignmentX = AlignmentX.Left;
            brush.AlignmentY = AlignmentY.Top;

            return brush;
        }

        /// <summary>
        /// プレースホルダテキスト設定
        /// </summary>
        /// <param name="textBox">テキストボックス</param>
        /// <param name="placeHolder">プレースホルダ</param>
        public static void SetPlaceHolderText(TextBox textBox, string placeHolder)
        {
            // Setting the value raises OnPlaceHolderChanged, which attaches or detaches the
            // background handler.
            textBox.SetValue(PlaceHolderTextProperty, placeHolder);
        }

        /// <summary>
        /// プレーステキスト取得
        /// </summary>
        /// <param name="textBox">テキストボックス</param>
        /// <returns>プレースホルダテキスト</returns>
        public static string GetPlaceHolderText(TextBox textBox)
        {
            return textBox.GetValue(PlaceHolderTextProperty) as string;
        }

        /// <summary>
        /// IME ON or  OFF
        /// </summary>
        private bool IsImeOn => !InputMethod.GetIsInputMethodSuspended(this) && InputMethod.Current.ImeState == InputMethodState.On;

        /// <summary>
        /// OnPreviewTextInput
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // In comma mode commas are not counted. With a limit of 5, "AB,CD,E" already holds 5
            // non-comma characters, so every further character, a comma included, is rejected.
            if (this.IsCommaWithoutLimit)
            {
                if (this.Text.Replace(",", "").Length >= this.TextCountingLimit)
                {
                    e.Handled = true;
                }
            }
            else if (this.TextCountingMode == TextCountingMode.Letters)
            {
                // 任意入力エリアにスペースと改行が入ると入力数に含まれないので、入力数エリアを拡張。（スペース：無制限　改行：2文字制限）
                var changeLineCount = Regex.Matches(this.Text, "[\\r\\n]").Count;
                // Each \r and each \n raises the limit by one, so a Windows line break adds two: a
                // limit of 10 with one break allows 12 characters.
                var limit = this.TextCountingLimit + changeLineCount;
                // Under IME the code treats the composed text e.Text as sitting just before the
                // caret inside Text. With a limit of 5, a length of 7 and "xyz" just composed,
                // size = 3 - 2 = 1, so only "x" is kept. A negative size skips this step and
                // leaves the cut to Trim.
                if (this.IsImeOn)
                {
                    // IME 入力中、(Limit文字＋変換中の文字）を超えている場合
                    if (this.Text.Length > limit)
                    {
                        // 超えている箇所にある文を見分ける
                        var size = e.Text.Length - (this.Text.Length - limit);
                        string pre = this.Text.Substring(0, this.CaretIndex - e.Text.Length), change = this.Text.Substring(this.CaretIndex);

                        // 超えている箇所がある場合
                        if (size >= 0)
                        {
                            // 変換中文字数が入力数を超えた分削る
                            this.Text = pre + e.Text.Substring(0, size) + change;
                            this.Select(pre.Length + size, 0);
                        }
                    }
                }
                else if (this.Text.Length >= limit)
                {
                    // Outside IME, input is refused once the length reaches the limit.
                    e.Handled = true;
                }

                // Runs after either branch and cuts any remaining excess off the end.
                Trim();
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// 調整
        /// </summary>
        private void Trim()
        {
            if (this.TextCountingMode == TextCountingMode.Letters)
            {
                // 任意入力エリアにスペースと改行が入ると入力数に含まれないので、入力数エリアを拡張。（スペース：無制限　改行：2文字制限）
                var changeLineCount = Regex.Matches(this.Text, "[\\r\\n]").Count;
                var limit = this.TextCountingLimit + changeLineCount;
                if (this.Text.Length > limit)
                {
                    // With a limit of 4 and no line breaks, "abcdef" becomes "abcd" and the caret
                    // moves to 4.
                    this.Text = this.Text.Substring(0, limit);
                    this.CaretIndex = this.Text.Length;
                }
            }
        }

        /// <summary>
        /// OnTextChanged
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Skipped during IME composition so that conversion candidates are not rolled back
            // mid-conversion.
            if (!this.IsImeOn)
            {
                // 任意入力エリアにスペースと改行が入ると入力数に含まれないので、入力数エリアを拡張。（スペース：無制限　改行：2文字制限）
                var changeLineCount = Regex.Matches(this.Text, "[\\r\\n]").Count;
                var limit = this.TextCountingLimit + changeLineCount;
                // The caret is read before Text is replaced, because the new caret position is
                // worked out from it.
                var carretIndex = this.CaretIndex;
                // 入力文字数上限処理
                if ((this.IsCommaWithoutLimit ? this.Text.Replace(",", "").Length: this.Text.Length) > limit)
                {
                    this.Text = this._previousText;
                    this.CaretIndex = carretIndex - (this.Text.Length - limit);
                }
            }

            // Updated on every change, IME changes and the restored text included, so the next
            // overflow returns to this state.
            this._previousText = this.Text;
            base.OnTextChanged(e);
        }

        /// <summary>
        /// 入力制限付き貼り付けを行う
        /// </summary>
        /// <param name="text">貼り付けるテキスト</param>
        public void PasteWithLimit(string text)
        {
            // Null or empty text returns without touching the box.
            if (string.IsNullOrEmpty(text)) { return; }

            var start = this.SelectionStart;
            var len = this.SelectionLength;
            
            // 制限なしのときはそのまま挿入
            if (this.TextCountingLimit <= 0)
            {
                // A limit of zero or less means no limit. The selection is replaced and the caret
                // is placed after the insert.
                this.Text = this.Text.Remove(start, len).Insert(start, text);
                this.SelectionStart = start + text.Length;
                this.SelectionLength = 0;
                this.Focus();
                return;
            }

            // 現在のテキスト（選択部分を削除した状態）
            var currentText = this.Text.Remove(start, len);

            // 現在の文字数を取得（カンマモードの場合はカンマを除いた長さ）
            var currentLength = this.IsCommaWithoutLimit ? currentText.Replace(",", "").Length : currentText.Length;
            
            // 残り入力可能文字数を計算
            var remainingLength = this.TextCountingLimit - currentLength;
            
            // 残り文字数が0以下なら何もしない
            if (remainingLength <= 0) { return; }

            // 貼り付けるテキストを制限に合わせて切り詰める
            var textToInsert = text;
            // Here the check counts without commas while the cut counts with them. With room for
            // 3, "A,B,C,D" has 4 non-comma characters, so it is cut to "A,B", which holds only 2.
            if (this.IsCommaWithoutLimit)
            {
                // カンマを除いた文字数で判定
                var textToInsertWithoutComma = textToInsert.Replace(",", "");
                if (textToInsertWithoutComma.Length > remainingLength)
                {
                    // カンマも含めた文字数で切り詰める
                    textToInsert = textToInsert.Substring(0, Math.Min(textToInsert.Length, remainingLength));
                }
            }
            else
            {
                // 通常の文字数で判定
                if (textToInsert.Length > remainingLength)
                {
                    // With room for 3, "hello" is cut to "hel".
                    textToInsert = textToInsert.Substring(0, remainingLength);
                }
            }

            // テキストを貼り付け
            this.Text = currentText.Insert(start, textToInsert);
            // The caret goes right after the inserted text with no selection, and focus returns to
            // the box.
            this.SelectionStart = start + textToInsert.Length;
            this.SelectionLength = 0;
            this.Focus();
        }
    }
}
