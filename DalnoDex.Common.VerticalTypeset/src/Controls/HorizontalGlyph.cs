/*
 * Draws one character as a fixed-size child of a Canvas. The constructor looks up the glyph index
 * in the render's typeface and sizes the control from the glyph's advance width and height plus a
 * proportional adjustment, all scaled by emSize. It places the control through the Canvas.Left and
 * Canvas.Top attached properties. Once the template exists, OnApplyTemplate calls ReDraw, which
 * fills the template parts PART_Glyphs, PART_Line and PART_Border from the option flags. The X and
 * Y setters keep the attached position in step with the stored coordinates.
 */
using DalnoDex.Common.VerticalTypeset.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using WaterTrans.TypeLoader;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    /// <summary>
    /// 横書きフォントコントロール
    /// </summary>
    public class HorizontalGlyph : Control
    {
        static HorizontalGlyph()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HorizontalGlyph), new FrameworkPropertyMetadata(typeof(HorizontalGlyph)));
        }

        public double W { get; set; }
        public double H { get; set; }
        private readonly ushort _gid;
        public char Chr { get; private set; }

        private Glyphs _glyphs;
        private Line _line;
        private Border _border;
        private readonly GlyphRender _render;
        private readonly double _emSize;
        private readonly IGlyphOption _option;
        private readonly double _yMinus;
        private PositionInfo _pinfo;
        private double _x;
        private double _y;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="render"></param>
        /// <param name="chr"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="option"></param>
        public HorizontalGlyph(GlyphRender render, char chr, double x, double y, double emSize, IGlyphOption option)
        {
            _render = render;
            _emSize = emSize;
            _option = option;
            // Shift in em units applied upward in ReDraw when IsGenShin is set; with emSize 20 the
            // glyph is raised by 0.2 × 20 = 4 units.
            _yMinus = option.IsGenShin ? 0.2 : 0;
            Chr = chr;
            X = x;
            Y = y;

            SetValue(Canvas.LeftProperty, x);
            SetValue(Canvas.TopProperty, y);
            SetValue(IsTabStopProperty, false);


            // The typeface's glyph map is a dictionary indexer, so a character the font lacks
            // throws here rather than yielding a default glyph.
            _gid = _render.GlyphTypeface.CharacterToGlyphMap[Chr];

            _pinfo = _render.ProportionalAdjustmentMetrics.GetAdjustment(_gid);
            // Advances are in em units, so both terms are multiplied by emSize; for example,
            // advance width 0.5, XAdvance −0.1 and emSize 20 give W = 10 − 2 = 8.
            H = _render.GlyphTypeface.AdvanceHeights[_gid] * _emSize + _pinfo.YAdvance * _emSize;
            W = _render.GlyphTypeface.AdvanceWidths[_gid] * _emSize + _pinfo.XAdvance * _emSize;

            // A space always takes half an em, whatever the font's advance is.
            if (chr == ' ')
            {
                W = emSize / 2;
            }


            // Width is pinned through Min and Max, and Height likewise, so the layout cannot
            // stretch or shrink the glyph cell.
            Width = W;
            MaxWidth = W;
            MinWidth = W;
            Height = H;
            MinHeight = H;
            MaxHeight = H;
        }

        public override string ToString()
        {
            return $"{base.ToString()}, X: {X}, Y: {Y}, W: {W}, H: {H}";
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ReDraw();
        }

        /// <summary>
        /// 再描画
        /// </summary>
        public void ReDraw()
        {
            // Reads parts from the applied template, so ReDraw must run after the template is
            // applied, as OnApplyTemplate does.
            _glyphs = (Glyphs)Template.FindName("PART_Glyphs", this);
            _glyphs.FontUri = _render.GlyphTypeface.FontUri;
            _glyphs.StyleSimulations = _option.IsBold ? StyleSimulations.BoldSimulation : StyleSimulations.None;
            _glyphs.Fill = new SolidColorBrush(_option.Color);

            // Both YPlacement and the extra shift are in em units and are subtracted, so positive
            // values move the glyph up inside the control.
            _glyphs.SetValue(Canvas.TopProperty, 0 - _pinfo.YPlacement * _emSize - _yMinus * _emSize);
            // Indices gives the glyph index and an advance explicitly, so the shape drawn is
            // chosen by glyph index rather than by mapping UnicodeString.
            _glyphs.Indices = string.Format("{0},{1}", _gid, _render.GlyphTypeface.AdvanceHeights[_gid] * _emSize);

            _glyphs.FontRenderingEmSize = _emSize;
            _glyphs.UnicodeString = Chr.ToString();
            // Anything drawn outside the W by 1.2×H box is clipped; the extra height leaves room
            // below the advance height.
            _glyphs.ClipToBounds = true;
            _glyphs.Width = W;
            _glyphs.Height = H * 1.2;

            _line = (Line)Template.FindName("PART_Line", this);

            _line.Visibility = _option.HasUnderline ? Visibility.Visible : Visibility.Collapsed;

            _border = (Border)Template.FindName("PART_Border", this);
            // The border part is one unit larger than the glyph in each direction, and its
            // thickness becomes 1 only when the guide option is on.
            _border.Height = H + 1;
            _border.Width = W + 1;
            if (_option.IsGuided)
            {
                BorderThickness = new Thickness(1);
            }
            else
            {
                BorderThickness = new Thickness(0);
            }
        }

        /// <summary>
        /// X座標の値
        /// </summary>
        public double X
        {
            get { return _x; }
            set
            {
                // Setting X or Y moves the control immediately, because the value is also written
                // to the Canvas attached property.
                _x = value;
                this.SetValue(Canvas.LeftProperty, _x);
            }
        }

        /// <summary>
        /// Y座標の値
        /// </summary>
        public double Y
        {
            get { return _y; }
            set
            {
                _y = value;
                this.SetValue(Canvas.TopProperty, _y);
            }
        }
    }
}
