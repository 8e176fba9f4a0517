/*
 * Paints one fixed rectangle with a given brush over an element. The drawing is clipped to the
 * element's render size. Owner refers back to the highlight info that created it.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using DalnoDex.Core.Models;

namespace DalnoDex.Common.Controls;

/// <summary>TextBox をオーバーレイするハイライト用 Adorner。</summary>
public class TextHighlightAdorner : Adorner
{
    private readonly Rect _rect;
    private readonly Brush _brush;

    /// <summary>作成元の <see cref="TextHighlightInfo"/>。</summary>
    public TextHighlightInfo? Owner { get; }

    public TextHighlightAdorner(UIElement adornedElement, Rect rect, Brush brush, TextHighlightInfo? owner = null)
        : base(adornedElement)
    {
        _rect = rect;
        _brush = brush;
        Owner = owner;
        // Hit testing is off so the overlay never takes input.
        IsHitTestVisible = false;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        drawingContext.PushClip(new RectangleGeometry(
            new Rect(new Point(0, 0), this.AdornedElement.RenderSize)));

        drawingContext.DrawRectangle(_brush, null, _rect);

        // Pops the clip pushed above so it does not affect later drawing.
        drawingContext.Pop();
    }
}
