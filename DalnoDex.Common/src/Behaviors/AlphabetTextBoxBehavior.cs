/*
 * Restricts a TextBox to ASCII letters by checking typed and pasted text against one whole-string
 * pattern. Rejected text input is blocked, and the box's current contents are then rewritten to
 * keep only matching characters, with the caret kept beside the same surviving text. The key
 * handler blocks Space and, while an IME is processing keys, keypad digits and operators. A paste
 * that fails the pattern is cancelled as a whole.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace DalnoDex.Common.Behaviors;

public class AlphabetTextBoxBehavior : Behavior<TextBox>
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
    /// Anchored at both ends with *, so it matches only strings made entirely of A-Z and a-z, and
    /// it also matches the empty string.
    /// </summary>
    private readonly Regex reg = new(@"^[a-zA-Z]*$");

    private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // e.Text is checked as a whole, so one bad character rejects all of it.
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

        // 文字列を１文字ずつ確認して，半角英字のみで構成される新しい文字列を作成する
        var str = "";
        foreach (var s in AssociatedObject.Text)
        {
            if (reg.IsMatch(s.ToString()))
            {
                str += s.ToString();
            }
        }

        // Counted against the old text before Text is assigned, because after the assignment the
        // characters that were before the caret are gone.
        var keptBeforeCaret = AssociatedObject.Text.Take(caret).Count(c => reg.IsMatch(c.ToString()));
        AssociatedObject.Text = str;
        // The caret moves back by the number of characters removed before it. Example: caret 5 in "ab1cd"
        // gives "abcd" with the caret at 4.
        AssociatedObject.CaretIndex = keptBeforeCaret;
    }
    
    private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Space)
        {
            e.Handled = true;
        }

        // With an IME active, the real key arrives as ImeProcessed and its identity is in
        // ImeProcessedKey, so keypad keys are caught here.
        if (e.Key == Key.ImeProcessed)
        {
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
        // the operation isn't a paste, so don't do anything
        if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
        {
            return;
        }

        // get the pasted text
        var text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;

        // One non-letter cancels the whole paste rather than filtering it.
        if (!reg.IsMatch(text))
        {
            e.CancelCommand();
            e.Handled = true;
        }
    }
}
