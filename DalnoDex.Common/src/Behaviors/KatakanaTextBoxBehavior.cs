/*
 * Restricts a TextBox to katakana and the long vowel mark. When text input fails the pattern, it
 * is blocked and the box is rewritten without the non-matching characters. The caret is moved to
 * the number of kept characters that were before it. Space and IME-processed keypad digits and
 * operators are blocked at the key level, and a paste whose text fails the pattern is cancelled
 * rather than filtered.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace DalnoDex.Common.Behaviors;

public class KatakanaTextBoxBehavior : Behavior<TextBox>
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
    /// The range runs by code point from ァ to ン, plus the long vowel mark ー; other characters fail
    /// the match.
    /// </summary>
    private readonly Regex reg = new Regex(@"^[ァ-ンー]*$");

    private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // The range ends at ン, so ヴ, which follows it, fails and rejects the whole input.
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
        // Read before Text is replaced, since the old text is needed. Example: caret 4 in "アaイb"
        // counts two kept characters, so "アイ" gets caret 2.
        var keptBeforeCaret = AssociatedObject.Text.Take(caret).Count(c => reg.IsMatch(c.ToString()));

        // 文字列を１文字ずつ確認して，カタカナのみで構成される新しい文字列を作成する
        var str = "";
        foreach (var s in AssociatedObject.Text)
        {
            if (reg.IsMatch(s.ToString()))
            {
                str += s.ToString();
            }
        }

        AssociatedObject.Text = str;
        // The caret shifts left by the number of characters removed before it, so it stays next to the same
        // kept text.
        AssociatedObject.CaretIndex = keptBeforeCaret;
    }

    private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Space is stopped at the key level, before it can become text input.
        if (e.Key == Key.Space)
        {
            e.Handled = true;
        }

        // While an IME handles keys, Key is ImeProcessed and the physical key is in
        // ImeProcessedKey; keypad digits and operators are swallowed.
        if (e.Key == Key.ImeProcessed)
        {
            if (new[]
                {
                    Key.NumPad0, Key.NumPad1, Key.NumPad2, Key.NumPad3, Key.NumPad4, Key.NumPad5, Key.NumPad6,
                    Key.NumPad7, Key.NumPad8, Key.NumPad9, Key.Add, Key.Subtract, Key.Multiply, Key.Divide, Key.Decimal
                }
                .Contains(e.ImeProcessedKey))
            {
                e.Handled = true;
            }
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

        // A paste must match entirely; one non-matching character cancels all of it.
        if (!reg.IsMatch(text))
        {
            e.CancelCommand();
            e.Handled = true;
        }
    }
}
