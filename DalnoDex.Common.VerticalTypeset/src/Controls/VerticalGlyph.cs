/*
 * Draws one character as a fixed-size WPF control for vertical text. The constructor maps the
 * character to a glyph index, swaps it for its vertical form through the GlyphRender, reads the
 * proportional adjustment and computes W and H once. ReDraw then pushes those values into the
 * named template parts, so it needs the template applied; OnApplyTemplate calls it. X and Y write
 * Canvas.Left and Canvas.Top, so the glyph is positioned only when hosted in a Canvas.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using DalnoDex.Common.VerticalTypeset.Utils;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    public class VerticalGlyph : Control
    {
        private readonly ushort _gid;
        private Glyphs _glyphs;

        private Line _line;

        private Border _border;

        private readonly GlyphRender _render;
        private readonly double _emSize;
        private readonly VerticalGlyphOption _option;

        private WaterTrans.TypeLoader.PositionInfo _pinfo;

        static VerticalGlyph()
        {
            // Makes the control look up a style keyed to its own type, which supplies the template
            // holding PART_Glyphs, PART_Line and PART_Border.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VerticalGlyph),
                new FrameworkPropertyMetadata(typeof(VerticalGlyph)));
        }

        public VerticalGlyph(GlyphRender render, char chr, double x, double y, double emSize, VerticalGlyphOption option)
        {
            _render = render;
            _emSize = emSize;
            _option = option;
            Chr = chr;
            X = x;
            Y = y;

            SetValue(IsTabStopProperty, false);
            // The map is a dictionary lookup, so a character the font lacks throws here instead of
            // producing a blank glyph.
            _gid = _render.GlyphTypeface.CharacterToGlyphMap[Chr];
            _gid = _render.VerticalGlyphConverter.Convert(_gid);
            _pinfo = _render.ProportionalAdjustmentMetrics.GetAdjustment(_gid);

            // Font metrics are in em units, so both scale by emSize; e.g. emSize 20, advance
            // height 1.0 and YAdvance -0.5 give H = 20 - 10 = 10.
            H = _render.GlyphTypeface.AdvanceHeights[_gid] * _emSize + _pinfo.YAdvance * _emSize;
            W = _render.GlyphTypeface.AdvanceWidths[_gid] * _emSize + _pinfo.XAdvance * _emSize;

            if (chr == ' ')
            {
                // A space takes half an em of column height whatever the font's metrics say.
                H = emSize / 2;
            }

            // Pinning min, max and nominal size stops the layout from stretching or shrinking the
            // glyph.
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

        public void ReDraw()
        {
            _glyphs = (Glyphs)this.Template.FindName("PART_Glyphs", this);
            _glyphs.FontUri = _render.GlyphTypeface.FontUri;
            _glyphs.StyleSimulations = _option.IsBold ? StyleSimulations.BoldSimulation : StyleSimulations.None;
            _glyphs.Fill = new SolidColorBrush(_option.Color);
            // Shifts the glyph up by the proportional YPlacement, in the same em scaling.
            _glyphs.SetValue(Canvas.TopProperty, 0.0 - _pinfo.YPlacement * _emSize);
            // The Indices string pairs the glyph index with its advance, here the unadjusted
            // vertical advance height.
            _glyphs.Indices = $"{_gid},{_render.GlyphTypeface.AdvanceHeights[_gid] * _emSize}";
            _glyphs.FontRenderingEmSize = _emSize;
            _glyphs.UnicodeString = Chr.ToString();
            _glyphs.Width = W;
            _glyphs.Height = H;

            _line = (Line)this.Template.FindName("PART_Line", this);
            _line.Visibility = _option.HasUnderline ? Visibility.Visible : Visibility.Collapsed;
            // The underline is a vertical line placed 4 units right of the glyph.
            _line.X1 = _line.X2 = W + 4;

            _border = (Border)this.Template.FindName("PART_Border", this);
            // One unit larger than the glyph on each axis, so a 1-unit guide border fits.
            _border.Height = H + 1;
            _border.Width = W + 1;
            // Guided glyphs show a 1-unit border; others show none.
            if (_option.IsGuided)
            {
                BorderThickness = new Thickness(1);
            }
            else
            {
                BorderThickness = new Thickness(0);
            }
        }

        private double _x;

        public double X
        {
            get { return _x; }
            set
            {
                _x = value;
                SetValue(Canvas.LeftProperty, _x);
            }
        }

        private double _y;

        public double Y
        {
            get { return _y; }
            set
            {
                _y = value;
                SetValue(Canvas.TopProperty, _y);
            }
        }

        public double W { get; set; }

        public double H { get; set; }

        public char Chr { get; }
    }
}
