/*
 * Limits a TextBox to unsigned digits with at most one decimal point and no grouping. Typed text
 * and pastes are checked in the preview handlers. Space is blocked. TextChanged swaps the listed
 * half-width kana for digits or '.', keeping the caret index.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace DalnoDex.Common.Behaviors;

public class NumberDecimalTextBoxBehavior : Behavior<TextBox>
{
    // 数字と小数点
    private Regex reg = new Regex(@"^[0-9.]*$");
    /// <summary>
    /// One character from this set; TextChanged maps each to a digit or '.'.
    /// </summary>
    private Regex reg2 = new Regex(@"^[ﾇﾌｱｳｴｵﾔﾕﾖﾜﾙ]$");

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
        AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
        AssociatedObject.TextChanged += AssociatedObjectOnTextChanged;

        DataObject.AddPastingHandler(AssociatedObject, PastingHandler);
        // Suspends the input method while attached; OnDetaching turns that off again.
        InputMethod.SetIsInputMethodSuspended(AssociatedObject, true);
    }

    private void AssociatedObjectOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
    {
        // The caret index is saved and put back after the assignment. Each mapping replaces one
        // character with one, so the index still points to the same place.
        var index = AssociatedObject.CaretIndex;
        AssociatedObject.Text = AssociatedObject.Text
            .Replace('ﾇ', '1').Replace('ﾌ', '2').Replace('ｱ', '3').Replace('ｳ', '4').Replace('ｴ', '5')
            .Replace('ｵ', '6').Replace('ﾔ', '7').Replace('ﾕ', '8').Replace('ﾖ', '9').Replace('ﾜ', '0')
            .Replace('ﾙ', '.');
        AssociatedObject.CaretIndex = index;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
        AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
        AssociatedObject.TextChanged -= AssociatedObjectOnTextChanged;
        DataObject.RemovePastingHandler(AssociatedObject, PastingHandler);
        InputMethod.SetIsInputMethodSuspended(AssociatedObject, false);
    }

    private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // A mapped kana is accepted here and returns before the checks below.
        if (reg2.IsMatch(e.Text))
        {
            // ２バイト文字のキーボード入力が半角の数字として認められる場合は有効
            e.Handled = false;
            return;
        }

        // Any minus sign, comma, space or letter fails, because reg has no sign or separators.
        if (!reg.IsMatch(e.Text))
        {
            e.Handled = true;
            return;
        }

        // Only digits or points reach this check; a '.' is refused when the box already has one.
        if (e.Text == "." && AssociatedObject.Text.Contains("."))
        {
            e.Handled = true;
        }
    }

    private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Space)
        {
            e.Handled = true;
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

        // Example: pasting "1.2.3", or pasting "0.5" into "1.2", is cancelled.
        if (text.Count(c => c == '.') > 1 ||
            text.Contains(".") && AssociatedObject.Text.Contains("."))
        {
            // 小数点は2個以上となる場合はキャンセル
            e.CancelCommand();
            e.Handled = true;
            return;
        }

        // The whole pasted string must be digits and points, so text with a sign, comma or space
        // is cancelled.
        if (!reg.IsMatch(text))
        {
            e.CancelCommand();
            e.Handled = true;
        }
    }
}
