/*
 * Moves keyboard focus from the attached TextBox to the next element in tab order when Enter is
 * pressed.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace DalnoDex.Common.Behaviors;

/// <summary>
/// Enterキーで次のコントロールへフォーカスを移動するビヘイビア
/// </summary>
public class MoveFocusByEnterBehavior : Behavior<TextBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        this.AssociatedObject.KeyDown += AssociatedObjectOnKeyDown;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        this.AssociatedObject.KeyDown -= AssociatedObjectOnKeyDown;
    }

    private void AssociatedObjectOnKeyDown(object sender, KeyEventArgs keyEventArgs)
    {
        if (sender is TextBox textBox)
        {
            if (keyEventArgs.Key == Key.Enter || keyEventArgs.Key == Key.Return)
            {
                // The key event is left unhandled, so other KeyDown handlers still see Enter after
                // focus has moved.
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
