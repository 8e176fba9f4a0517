/*
 * Keeps a TextBox holding an optionally negative whole number shown with comma thousands
 * separators. The preview handlers vet typed text, keys and pastes. They record in _caretAnchor
 * how many non-comma characters should sit before the caret once the edit lands. TextChanged maps
 * the listed half-width kana to digits, strips and re-adds commas, and walks the result to place
 * the caret at that anchor. Losing focus clears a lone minus sign.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace DalnoDex.Common.Behaviors;

public class NumberAndCommaTextBoxBehavior : Behavior<TextBox>
{
    /// <summary>
    /// An optional leading minus and then digits; the empty string also matches.
    /// </summary>
    private Regex reg = new Regex(@"^-?[0-9]*$");
    /// <summary>
    /// One character from this set; TextChanged replaces each with a digit.
    /// </summary>
    private Regex reg2 = new Regex(@"^[ﾇﾌｱｳｴｵﾔﾕﾖﾜ]$");

    private bool _isFormatting;
    /// <summary>
    /// -1 means no anchor is set, and TextChanged then only clamps the old caret index to the new
    /// length.
    /// </summary>
    private int _caretAnchor = -1;

    /// <summary>
    /// カンマ除去時のカーソル位置を計算する（1/2）
    /// カンマを除いたテキスト上の長さを returns する
    /// </summary>
    private int CountWithoutComma(int index)
    {
        // Example: text "1,234" with index 3 takes "1,2" and returns 2; Min guards an index past
        // the end.
        var target = AssociatedObject.Text.Substring(0, Math.Min(index, AssociatedObject.Text.Length));
        return target.Length - GetCommaCount(target);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
        AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
        AssociatedObject.TextChanged += AssociatedObjectOnTextChanged;
        AssociatedObject.LostFocus += AssociatedObject_LostFocus;
        DataObject.AddPastingHandler(AssociatedObject, PastingHandler);
        InputMethod.SetIsInputMethodSuspended(AssociatedObject, true);
    }

    private void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
    {
        if (AssociatedObject.Text == "-")
        {
            AssociatedObject.Text = "";
        }
    }

    private void AssociatedObjectOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
    {
        // Assigning Text below raises TextChanged again; this flag makes that nested call return
        // at once.
        if (_isFormatting)
        {
            return;
        }

        _isFormatting = true;
        var index = AssociatedObject.CaretIndex;
        var replaced = AssociatedObject.Text
            .Replace('ﾇ', '1').Replace('ﾌ', '2').Replace('ｱ', '3').Replace('ｳ', '4').Replace('ｴ', '5')
            .Replace('ｵ', '6').Replace('ﾔ', '7').Replace('ﾕ', '8').Replace('ﾖ', '9').Replace('ﾜ', '0');
        // AddComma returns text it cannot parse as a long unchanged, so "-", an empty box and
        // out-of-range numbers stay ungrouped; parsing drops leading zeros, turning "007" into
        // "7".
        var formatted = AddComma(RemoveComma(replaced));
        var newIndex = Math.Min(index, formatted.Length);

        if (_caretAnchor >= 0)
        {
            // 元のカーソル位置から「カンマを除いた長さがkaretAnchorに該当する位置」を探索する
            var proceeded = 0;
            newIndex = 0;
            // Example: "1,234" with the caret after "2", typing "5" gives anchor 3. The text
            // "1,2534" formats to "12,534", and the walk passes '1', '2', the comma and '5',
            // leaving the caret at 4, right after the "5".
            while (newIndex < formatted.Length && proceeded < _caretAnchor)
            {
                if (formatted[newIndex] != ',')
                {
                    proceeded++;
                }

                newIndex++;
            }
        }

        AssociatedObject.Text = formatted;
        AssociatedObject.CaretIndex = newIndex;
        // The anchor is used once, so a text change that no preview handler prepared falls back to
        // the clamped index.
        _caretAnchor = -1;
        _isFormatting = false;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
        AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
        AssociatedObject.TextChanged -= AssociatedObjectOnTextChanged;
        AssociatedObject.LostFocus -= AssociatedObject_LostFocus;
        DataObject.RemovePastingHandler(AssociatedObject, PastingHandler);
        InputMethod.SetIsInputMethodSuspended(AssociatedObject, false);
    }

    private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (reg2.IsMatch(e.Text))
        {
            // ２バイト文字のキーボード入力が半角の数字として認められる場合は有効
            e.Handled = false;
            // SelectionStart still refers to the text before insertion, so the anchor counts kept
            // characters left of the insertion point plus the new ones.
            _caretAnchor = CountWithoutComma(AssociatedObject.SelectionStart) + e.Text.Length;
            return;
        }

        if (e.Text == "-")
        {
            // 最初の文字じゃない、もしくは既に符合反転の記号が入力済みの場合は無視
            if (AssociatedObject.CaretIndex != 0 || AssociatedObject.Text.Contains("-"))
            {
                e.Handled = true;
                _caretAnchor = -1;
                return;
            }
        }

        // A minus that passed the check above also matches reg, so it gets through.
        if (!reg.IsMatch(e.Text))
        {
            e.Handled = true;
        }

        _caretAnchor = e.Handled ? -1 : CountWithoutComma(AssociatedObject.SelectionStart) + e.Text.Length;
    }

    private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Space)
        {
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Back)
        {
            // Without a selection, Backspace removes the character left of the caret, so the
            // anchor is one further back. Example: with the caret just after the comma in "1,234",
            // the anchor is 1; formatting restores the deleted comma and the caret lands before
            // it.
            var lengthMinus = AssociatedObject.SelectionLength == 0 ? 1 : 0;
            _caretAnchor = CountWithoutComma(Math.Max(0, AssociatedObject.SelectionStart - lengthMinus));
            return;
        }
        if (e.Key == Key.Delete)
        {
            // Delete removes text at or after the caret, so the count up to the selection start
            // stays valid.
            _caretAnchor = CountWithoutComma(AssociatedObject.SelectionStart);
            return;
        }
    }

    private void PastingHandler(object sender, DataObjectPastingEventArgs e)
    {
        // the operation isn't a paste, so don't do anything
        if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
        {
            return;
        }

        // get the pasted text
        if (e.SourceDataObject.GetData(DataFormats.UnicodeText) is not string pasted)
        {
            return;
        }

        // A pasted minus sign must come first, and the box must not already contain one. Apart
        // from commas and surrounding spaces, only digits are accepted.
        if (pasted.Contains("-"))
        {
            // 最初の文字じゃない、もしくは既に符合反転の記号が入力済みの場合は無視
            if (AssociatedObject.Text.Contains("-") || !pasted.StartsWith("-"))
            {
                e.CancelCommand();
                e.Handled = true;
                return;
            }
        }

        // Commas and surrounding whitespace are ignored only for this check; the pasted text goes
        // in as is, and TextChanged reformats it.
        if (!reg.IsMatch(pasted.Replace(",", "").Trim()))
        {
            e.CancelCommand();
            e.Handled = true;
            return;
        }

        _caretAnchor = CountWithoutComma(AssociatedObject.SelectionStart) + pasted.Replace(",", "").Length;
    }

    /// <summary>
    /// カンマを除去する
    /// </summary>
    private string RemoveComma(string text)
    {
        return text.Replace(",", "");
    }

    /// <summary>
    /// 3桁ごとにカンマを付与する
    /// 参照: https://stackoverflow.com/questions/32124624/wpf-textbox-enter-only-a-number-and-use-a-format-for-it
    /// </summary>
    private string AddComma(string text)
    {
        var number = 0L;
        if (!long.TryParse(text, out number))
        {
            return text;
        }

        // "N0" with the invariant culture gives comma groups of three and no decimals, e.g.
        // -1234567 becomes "-1,234,567".
        return number.ToString("N0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// カンマが何文字あるかを返す
    /// </summary>
    private int GetCommaCount(string text)
    {
        // The length lost by removing commas is the comma count: "1,234,567" gives 9 − 7 = 2.
        return text.Length - text.Replace(",", "").Length;
    }
}
