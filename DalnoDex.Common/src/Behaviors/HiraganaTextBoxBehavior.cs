/*
 * Restricts a TextBox to hiragana. Text input that fails the pattern is blocked and the existing
 * contents are stripped of non-matching characters, with the caret following the kept text. Space
 * is blocked, keypad digits and operators passed through an IME are blocked, and a non-matching
 * paste is cancelled whole.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace DalnoDex.Common.Behaviors;

public class HiraganaTextBoxBehavior : Behavior<TextBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown; ;
        AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
        DataObject.AddPastingHandler(AssociatedObject, PastingHandler);

    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;;
        AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
        DataObject.RemovePastingHandler(AssociatedObject, PastingHandler);
        InputMethod.SetIsInputMethodSuspended(AssociatedObject, false);
    }

    /// <summary>
    /// ぁ-ん is a code-point range, so the long vowel mark ー, which lies after ん, is rejected.
    /// </summary>
    private readonly Regex reg = new(@"^[ぁ-ん]*$");

    private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Any character outside the range, such as a digit or katakana, rejects the whole input.
        if (!reg.IsMatch(e.Text))
        {
            e.Handled = true;
            FilterText();
        }
    }

    private void FilterText()
    {
        var caret = AssociatedObject.CaretIndex;
        var oldLength = AssociatedObject.Text.Length;

        var str = "";
        foreach (var s in AssociatedObject.Text)
        {
            if (reg.IsMatch(s.ToString()))
            {
                str += s.ToString();
            }
        }

        // Taken from the old text before the assignment. Example: caret 3 in "あaい" counts two kept
        // characters, so "あい" gets caret 2.
        var newCaret = AssociatedObject.Text.Take(caret).Count(c => reg.IsMatch(c.ToString()));
        AssociatedObject.Text = str;
        AssociatedObject.CaretIndex = newCaret;
    }
    
    private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Space)
        {
            e.Handled = true;
        }

        if (e.Key == Key.ImeProcessed)
        {
            // Keypad digits and operators that arrive through an IME are swallowed before they can
            // be composed.
            if (new []{Key.NumPad0, Key.NumPad1, Key.NumPad2, Key.NumPad3, Key.NumPad4, Key.NumPad5, Key.NumPad6,
                    Key.NumPad7, Key.NumPad8, Key.NumPad9, Key.Add, Key.Subtract, Key.Multiply,Key.Divide, Key.Decimal}
                .Contains(e.ImeProcessedKey))
            {
                e.Handled = true;
            }
        }
    }
    private void PastingHandler(object sender, DataObjectPastingEventArgs e)
    {
        if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
        {
            return;
        }

        // get the pasted text
        var text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;

        // The whole pasted string must match; one non-hiragana character cancels the paste.
        if (!reg.IsMatch(text))
        {
            e.CancelCommand();
            e.Handled = true;
        }
    }
}
