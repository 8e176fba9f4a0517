/*
 * Keeps a TextBox holding an optionally negative decimal number whose integer part gets comma
 * thousands separators. The preview handlers block bad characters, misplaced minus signs and
 * second decimal points in typed and pasted text, and record in _caretAnchor how many non-comma
 * characters should precede the caret. TextChanged maps the listed half-width kana to digits or
 * '.', regroups the integer part and walks the result to that anchor. _isFormatting stops the
 * nested TextChanged raised by its own Text assignment. A lone minus is cleared on losing focus.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace DalnoDex.Common.Behaviors;

public class NumberDecimalAndCommaTextBoxBehavior : Behavior<TextBox>
{
    // 数字とカンマと小数点
    private Regex reg = new Regex(@"^-?[0-9.]*$");
    /// <summary>
    /// Includes ﾙ, which TextChanged turns into '.', alongside the kana mapped to digits.
    /// </summary>
    private Regex reg2 = new Regex(@"^[ﾇﾌｱｳｴｵﾔﾕﾖﾜﾙ]$");

    private bool _isFormatting;
    /// <summary>
    /// -1 means unset; TextChanged then only clamps the old caret index.
    /// </summary>
    private int _caretAnchor = -1;

    /// <summary>
    /// カンマ除去時のカーソル位置を計算する（1/2）
    /// カンマを除いたテキスト上の長さを returns する
    /// </summary>
    private int CountWithoutComma(int index)
    {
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

    private void AssociatedObjectOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
    {
        // The Text assignment below raises this event again; the flag ends that nested call at
        // once.
        if (_isFormatting)
        {
            return;
        }

        _isFormatting = true;
        var index = AssociatedObject.CaretIndex;
        var replaced = AssociatedObject.Text
            .Replace('ﾇ', '1').Replace('ﾌ', '2').Replace('ｱ', '3').Replace('ｳ', '4').Replace('ｴ', '5')
            .Replace('ｵ', '6').Replace('ﾔ', '7').Replace('ﾕ', '8').Replace('ﾖ', '9').Replace('ﾜ', '0')
            .Replace('ﾙ', '.');
        // Only the integer part is regrouped; digits after the point stay ungrouped, so
        // "1234.5678" becomes "1,234.5678".
        var formatted = AddComma(RemoveComma(replaced));
        var newIndex = Math.Min(index, formatted.Length);

        if (_caretAnchor >= 0)
        {
            // 元のカーソル位置から「カンマを除いた長さがkaretAnchorに該当する位置」を探索する
            var proceeded = 0;
            newIndex = 0;
            // The point counts as an ordinary character. Example: "1,234.5" with the caret after
            // "4", typing "6" gives anchor 5. The text "12,346.5" is walked past 1, 2, the comma,
            // 3, 4 and 6, putting the caret at 6.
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
        _caretAnchor = -1;
        _isFormatting = false;
    }

    private void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
    {
        if (AssociatedObject.Text == "-")
        {
            AssociatedObject.Text = "";
        }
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

        // A second point is refused. Otherwise the text must match reg, which accepts '.'
        // anywhere, including as the first character.
        if (e.Text == "." && AssociatedObject.Text.Contains("."))
        {
            e.Handled = true;
        }
        else if (!reg.IsMatch(e.Text))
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
            // With no selection, Backspace removes the character left of the caret, so the anchor
            // moves one back; with a selection, it is the selection start.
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
        var text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
        if (text == null)
        {
            return;
        }

        // For example, pasting "1.2.3", or pasting "0.5" into a box holding "1.2", is cancelled.
        if (text.Count(c => c == '.') > 1 ||
            text.Contains(".") && AssociatedObject.Text.Contains("."))
        {
            // 小数点は2個以上となる場合はキャンセル
            e.CancelCommand();
            e.Handled = true;
            return;
        }

        // This check does not return, so reg below still runs; either check alone cancels the
        // paste.
        if (text.Contains("-"))
        {
            // 最初の文字じゃない、もしくは既に符合反転の記号が入力済みの場合は無視
            if (AssociatedObject.Text.Contains("-") || !text.StartsWith("-"))
            {
                e.CancelCommand();
                e.Handled = true;
            }
        }

        // The untrimmed pasted string must match as a whole, so a space or comma in it cancels the
        // paste.
        if (!reg.IsMatch(text))
        {
            e.CancelCommand();
            e.Handled = true;
        }

        // Only an accepted paste sets the anchor, measured like a typed insertion.
        if (!e.Handled)
        {
            _caretAnchor = CountWithoutComma(AssociatedObject.SelectionStart) + text.Replace(",", "").Length;
        }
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
        if (text.Contains("."))
        {
            // Splits at every point; only the first part is grouped, and the rest are joined back
            // unchanged. "-0.5" keeps "-0". ".5" has an empty first part that fails to parse and
            // stays empty. "12." stays "12.". An integer part too large for a long is kept as is.
            var split = text.Split('.');

            split[0] = long.TryParse(split[0], out number)
                ? (number == 0 && split[0].StartsWith("-") ? "-" : "") + number.ToString("N0", CultureInfo.InvariantCulture)
                : split[0];

            return String.Join(".", split);
        }

        if (!long.TryParse(text, out number))
        {
            return text;
        }

        // "-0" keeps its sign so that a negative fraction such as "-0.5" can be typed.
        return (number == 0 && text.StartsWith("-") ? "-" : "") + number.ToString("N0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// カンマが何文字あるかを返す
    /// </summary>
    private int GetCommaCount(string text)
    {
        // Comma count from the length difference: "12,345.6" gives 8 − 7 = 1.
        return text.Length - text.Replace(",", "").Length;
    }
}
