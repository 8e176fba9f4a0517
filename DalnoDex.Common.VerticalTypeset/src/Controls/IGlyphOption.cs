/*
 * Holds the styling state for one glyph in horizontal or vertical typesetting: shared flags (guide
 * border, header, bold, underline, sans-serif, IsGenShin) and a color, plus ruby placement data
 * for each direction and Tcy placement for the vertical one. The two classes implement the same
 * interface but keep ruby coordinates in transposed form.
 */
using System.Windows.Media;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    public interface IGlyphOption
    {
        bool IsGuided { get; set; }
        bool IsHeader { get; set; }
        bool IsBold { get; set; }
        bool HasUnderline { get; set; }
        bool IsSansSerif { get; set; }
        bool IsGenShin { get; set; }
        Color Color { get; set; }
    }

    /// <summary>
    /// Ruby spans horizontally from RubyX1 to RubyX2 at a single RubyY.
    /// </summary>
    public class HorizontalGlyphOption : IGlyphOption
    {
        /// <summary>
        /// true: IsRuby, ルビモード
        /// </summary>
        public bool IsRuby;

        public double RubyX1;
        public double RubyX2;
        public double RubyY;

        /// <summary>
        /// 0: 上
        /// 1: 下
        /// </summary>
        public int RubyPosition;

        public int RubyCount;

        /// <summary>
        /// A shallow copy is fully independent here because every field and property is a value
        /// type (bool, int, double, Color struct).
        /// </summary>
        public HorizontalGlyphOption Clone()
        {
            return MemberwiseClone() as HorizontalGlyphOption;
        }

        public bool IsGuided { get; set; }

        public bool IsHeader { get; set; }
        public bool IsBold { get; set; }
        public bool HasUnderline { get; set; }
        public bool IsSansSerif { get; set; }
        public bool IsGenShin { get; set; }
        /// <summary>
        /// Color starts as black; every flag starts false.
        /// </summary>
        public Color Color { get; set; } = Colors.Black;
    }

    /// <summary>
    /// Vertical counterpart: the ruby span runs down the column from RubyY1 to RubyY2 at a single
    /// RubyX.
    /// </summary>
    public class VerticalGlyphOption : IGlyphOption
    {
        /// <summary>
        /// true: IsRuby, ルビモード
        /// </summary>
        public bool IsRuby;

        public double RubyX;
        public double RubyY1;
        public double RubyY2;

        /// <summary>
        /// 0: 左
        /// 1: 右
        /// </summary>
        public int RubyPosition;

        public int RubyCount;

        public bool IsTcy;
        public int TcyCount;

        /// <summary>
        /// 0: 上
        /// 1: 下
        /// </summary>
        public int TcyPosition;

        public double TcyX;
        public double TcyY;

        public VerticalGlyphOption Clone()
        {
            // Like the horizontal Clone, the copy shares nothing mutable, since all members are
            // value types.
            return MemberwiseClone() as VerticalGlyphOption;
        }

        public bool IsGuided { get; set; }

        public bool IsHeader { get; set; }
        public bool IsBold { get; set; }
        public bool HasUnderline { get; set; }
        public bool IsSansSerif { get; set; }
        public bool IsGenShin { get; set; }
        public Color Color { get; set; } = Colors.Black;
    }
}
