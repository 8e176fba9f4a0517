/*
 * Style classes for statements. StatementStyle holds position and size, and the text, image, input
 * and drag styles extend it with defaults such as font size 16 and border colour "default".
 * StickyHeaderStyle stands on its own and converts to a System.Drawing rectangle.
 */
using System.Drawing;
using DalnoDex.Core.Annotations;

namespace DalnoDex.Core.Models.Examination.Statements
{
    public class StatementStyle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class TextStatementStyle : StatementStyle
    {
        public double FontSize { get; set; } = 16;
        public string ColorBorder { get; set; } = "default";
        public double WidthBorder { get; set; }
        public string BackgroundColor { get; set; } = "default";
    }

    public class ImageStatementStyle : StatementStyle
    {
        [CanBeNull]
        public StickyHeaderStyle HorizontalStickyHeader { get; set; }
        [CanBeNull]
        public StickyHeaderStyle VerticalStickyHeader { get; set; }
        public UseAbsZoomType UseAbsZoom { get; set; }
    }

    /// <summary>
    /// Repeats the four coordinates of StatementStyle without inheriting from it, so it cannot be
    /// used where a StatementStyle is expected.
    /// </summary>
    public class StickyHeaderStyle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// The casts truncate toward zero: X 10.7, Y -2.5, Width 99.9 and Height 40 give
        /// Rectangle(10, -2, 99, 40).
        /// </summary>
        public Rectangle ToRectangle()
        {
            return new Rectangle((int)X, (int)Y, (int)Width, (int)Height);
        }
    }

    public class InputStatementStyle : StatementStyle
    {
        public double ItemsGap { get; set; } = 8;
        public double FontSize { get; set; } = 16;
        public string ColorBorder { get; set; } = "default";
        /// <summary>
        /// Defaults to 1, whereas TextStatementStyle's WidthBorder starts at 0.
        /// </summary>
        public double WidthBorder { get; set; } = 1;
    }

    public class DragStatementStyle : StatementStyle
    {
        public double FontSize { get; set; } = 16;
        public string ColorBorder { get; set; } = "default";
        public double WidthBorder { get; set; } = 1;
        public string BackgroundColor { get; set; } = "default";
    }
}
