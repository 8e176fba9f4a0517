/*
 * Draws placeholder text in light gray over a TextBox, with the box's font family, style, weight,
 * stretch and size. The text is placed just inside the box's left and top padding. Nothing is
 * drawn when Text is null or empty, or when the adorned element is not a TextBox.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DalnoDex.Common.Controls;

/// <summary>テキストボックスの下に薄くテキストを表示する adorner。</summary>
public class PlaceHolderAdorner : Adorner
{
    /// <summary>placeholder テキスト。</summary>
    public string? Text { get; set; }

    /// <summary>PlaceHolderAdorner を構築する。<paramref name="adornedElement"/> が TextBox でない場合は何も描画しない。</summary>
    public PlaceHolderAdorner(UIElement adornedElement) : base(adornedElement)
    {
        // Hit testing is off so clicks reach the TextBox underneath.
        this.IsHitTestVisible = false;
    }

    /// <inheritdoc />
    protected override void OnRender(DrawingContext drawingContext)
    {
        if (string.IsNullOrEmpty(this.Text) || this.AdornedElement is not TextBox textBox)
            return;

        var typeface = new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontStretch);

        // The text is always laid out left to right in the current culture, whatever the TextBox's
        // own flow direction.
        var formattedText = new FormattedText(
            this.Text,
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            typeface,
            textBox.FontSize,
            Brushes.LightGray);

        // テキストの配置はTextBoxのプロパティに合わせて調整
        double xPos = textBox.Padding.Left + 2.0; // 微調整
        double yPos = textBox.Padding.Top + 1.0;  // 微調整

        drawingContext.DrawText(formattedText, new Point(xPos, yPos));
    }
}
