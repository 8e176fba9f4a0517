using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace DalnoDex.Common.Behaviors;

/// <summary>
/// Digits-only field (no sign, point or grouping); the input method is suspended while attached.
/// </summary>
public class NumberTextBoxBehavior : Behavior<TextBox>
{
    // 数字のみ
    private readonly Regex reg = new Regex(@"^[0-9]*$");

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
        AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
        DataObject.AddPastingHandler(AssociatedObject, PastingHandler);
        // While attached, the input method is switched off so text is typed directly; OnDetaching
        // switches it back on.
        InputMethod.SetIsInputMethodSuspended(AssociatedObject, true);
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
        AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
        DataObject.RemovePastingHandler(AssociatedObject, PastingHandler);
        InputMethod.SetIsInputMethodSuspended(AssociatedObject, false);
    }

    private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // The pattern also matches an empty text, so an empty input is let through.
        e.Handled = !reg.IsMatch(e.Text);
    }

    private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Space is blocked at the key stage as well as by the text filter.
        if (e.Key == Key.Space)
        {
            e.Handled = true;
        }
    }

    private void PastingHandler(object sender, DataObjectPastingEventArgs e)
    {
        // A paste that carries no Unicode text is not cancelled here.
        var text = e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true)
            ? e.SourceDataObject.GetData(DataFormats.UnicodeText) as string
            : null;
        // Only a paste made of digits is let through.
        if (text != null && !reg.IsMatch(text))
        {
            e.CancelCommand();
            e.Handled = true;
        }
    }
}
