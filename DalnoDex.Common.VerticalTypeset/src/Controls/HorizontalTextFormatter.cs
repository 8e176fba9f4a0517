/*
 * Lays out a small inline markup language as horizontal text on a WPF Canvas, adding one child
 * element per glyph, ruby glyph, image, line, circle or border. SetText resets the layout state,
 * turns line breaks into br elements, parses the text as XML and hands the first node to
 * ParseNode. ParseNode walks sibling nodes, derives a style option for each element and recurses
 * into children with it. It passes characters to AddChr, which wraps lines and places glyphs. The
 * shared cursor _x/_y and the running _maxWidth are then used to size the canvas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Linq;
using DalnoDex.Common.VerticalTypeset.Utils;
using DalnoDex.Core.Utils;
using Ellipse = System.Windows.Shapes.Ellipse;
using Image = System.Windows.Controls.Image;
using Line = System.Windows.Shapes.Line;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    class HorizontalTextFormatter
    {
        /// <summary>
        /// Applied only to options created for top-level nodes; nested nodes get their option by
        /// cloning the parent's.
        /// </summary>
        public bool IsGuide = false;
        private readonly Canvas _canvas;
        /// <summary>
        /// The three renderers are static, so they are built once in the static constructor and
        /// shared by every instance.
        /// </summary>
        private static readonly GlyphRender _sansSerifRender;
        private static readonly GlyphRender _serifRender;
        private static readonly GlyphRender _genshinRender;

        /// <summary>
        /// Maps data element ids to decoded images; recreated on each SetText, so an img can only
        /// refer to data that appeared earlier in the same text.
        /// </summary>
        private Dictionary<string, BitmapImage> _bitmapImageDictionary;

        /// <summary>
        /// Layout cursor: _x is the left edge of the next glyph on the current line and _y is the
        /// top of the current line.
        /// </summary>
        private double _x = 0;
        private double _y = 0;
        private double _maxWidth = 0;
        /// <summary>
        /// Wrap threshold in pixels, EmSize times CharacterMax; with CharacterMax 0 it is 0, so
        /// even the first ordinary character starts a new line.
        /// </summary>
        private double _xMax;

        public int CharacterMax { get; set; }

        /// <summary>
        /// With the default EmSize of 12 this gives about 9.33 px of gap between lines, 7.06 px
        /// ruby glyphs and 16 px header glyphs.
        /// </summary>
        public double LineSpace => EmSize / 9 * 7;
        public double RubyEmSize => EmSize / 1.7;
        public double HeaderEmSize => EmSize / 9 * 12;

        static HorizontalTextFormatter()
        {
            // Sans-serif and serif glyphs come from these named system fonts; the third renderer
            // uses GlyphRender's parameterless constructor.
            _sansSerifRender = new GlyphRender("ＭＳ ゴシック");
            _serifRender = new GlyphRender("ＭＳ 明朝");
            _genshinRender = new GlyphRender();
        }

        /// <summary>
        /// Public and mutable, so the derived sizes above follow any change made before the next
        /// SetText.
        /// </summary>
        public double EmSize = 12;

        public HorizontalTextFormatter(Canvas canvas)
        {
            _canvas = canvas;
        }

        public void SetText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                _canvas.Children.Clear();
                _canvas.Width = _canvas.Height = 0;
                return;
            }

            _canvas.Children.Clear();
            _bitmapImageDictionary = new Dictionary<string, BitmapImage>();
            _x = 0;
            // Starting _y at LineSpace leaves a top margin of one line gap above the first line.
            _y = LineSpace;
            _xMax = EmSize * CharacterMax;
            _maxWidth = 0;
            try
            {
                // Turning CR/LF and LF into br elements makes line breaks go through NewLine;
                // AddChr drops any raw CR or LF it receives.
                text = Regex.Replace(text, "(\n|\r\n)", "<br/>");
                // The ROOT wrapper lets the text hold several top-level nodes and bare text;
                // malformed markup throws here and is only logged.
                var xDocument = XDocument.Parse($"<ROOT>{text}</ROOT>");

                if (xDocument.Root != null)
                {
                    var node = xDocument.Root.FirstNode;

                    ParseNode(node);
                    _canvas.Width = _maxWidth;
                    // _y is the top of the last line, so one em plus one line gap gives room for
                    // that line and a bottom margin.
                    _canvas.Height = _y + EmSize + LineSpace;
                }

            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        private void ParseNode(XNode node, HorizontalGlyphOption parentOption = null)
        {
            while (node != null)
            {
                // Each sibling gets its own option, a clone of the parent's when nested, so styles
                // set by an element reach only its descendants.
                var option = new HorizontalGlyphOption();
                if (IsGuide)
                {
                    option.IsGuided = true;
                }
                if (parentOption != null)
                {
                    option = parentOption.Clone();
                }

                if (node.NodeType == XmlNodeType.Element)
                {
                    double divX = 0;
                    double divY = 0;
                    // Start positions recorded before the children are laid out, so the borders
                    // drawn after recursion can span them.
                    double boxY = 0;

                    var element = (XElement)node;

                    if (element.Name == "h")
                    {
                        option.IsHeader = true;
                    }

                    if (element.Name == "b")
                    {
                        option.IsBold = true;
                    }

                    if (element.Name == "u")
                    {
                        option.HasUnderline = true;
                    }

                    if (element.Name == "red")
                    {
                        option.Color = Colors.Red;
                    }

                    if (element.Name == "ss")
                    {
                        option.IsSansSerif = true;
                    }

                    if (element.Name == "gs")
                    {
                        option.IsGenShin = true;
                    }

                    if (element.Name == "g")
                    {
                        option.IsGuided = true;
                    }

                    if (element.Name == "t")
                    {
                        // Raises the current line by half an em for everything laid out after this
                        // element.
                        _y -= (EmSize / 2);
                    }

                    if (element.Name == "div")
                    {
                        divX = _x;
                        divY = _y;
                    }
                    if (element.Name =="br")
                    {
                        NewLine();
                    }

                    if (element.Name == "box")
                    {
                        boxY = _y;
                    }

                    if (element.Name == "circle")
                    {
                        // A 1.4 em circle moved up and left by 0.2 em so it surrounds the one-em
                        // glyph cell at the cursor; the cursor does not move.
                        var ellipse = new Ellipse();
                        ellipse.Width = EmSize * 1.4;
                        ellipse.Height = EmSize * 1.4;
                        ellipse.Stroke = new SolidColorBrush(Colors.Black);
                        ellipse.StrokeThickness = 1;
                        ellipse.SetValue(Canvas.TopProperty, _y - EmSize * 0.4 / 2);
                        ellipse.SetValue(Canvas.LeftProperty, _x - EmSize * 0.4/ 2);

                        _canvas.Children.Add(ellipse);
                    }

                    if (element.Name == "rt")
                    {
                        // The base text's length is taken from the previous node's serialized
                        // form, so the rt must directly follow that text; for example two
                        // characters at EmSize 12 put RubyX1 24 px left of _x.
                        var str = node.PreviousNode.ToString();

                        option.RubyX2 = _x;
                        option.RubyX1 = _x - (str.Length) * EmSize;
                        // Ruby sits one ruby em above the line top, and its span ends at the
                        // cursor, which is where the base text ended.
                        option.RubyY = _y - RubyEmSize;
                        option.IsRuby = true;
                    }

                    if (element.Name == "font")
                    {
                        var attr = element.Attribute("color");

                        // Any WPF color string works here; a missing color attribute or an unknown
                        // value throws and aborts the whole layout.
                        option.Color = (Color)ColorConverter.ConvertFromString(attr.Value);
                    }

                    if (element.Name == "data")
                    {
                        var key = element.Attribute("id").Value;

                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // The element's text is Base64 image data; it is decoded into a memory
                        // stream and stored under its id. The continue skips recursion, so nothing
                        // inside data is drawn.
                        bitmap.StreamSource = new MemoryStream(Convert.FromBase64String(element.Value));
                        bitmap.EndInit();

                        _bitmapImageDictionary[key] = bitmap;

                        node = node.NextNode;
                        continue;
                    }

                    if (element.Name == "img")
                    {
                        var width = EmSize;
                        if (element.Attribute("width") != null)
                        {
                            // TryParse writes 0 on failure, so an unparsable size gives a
                            // zero-sized image rather than the default.
                            double.TryParse(element.Attribute("width").Value, out width);
                        }

                        var height = EmSize;
                        if (element.Attribute("height") != null)
                        {
                            double.TryParse(element.Attribute("height").Value, out height);
                        }
                        var bitmap = _bitmapImageDictionary[element.Attribute("src").Value];
                        // With only one dimension given, the other keeps the bitmap's aspect
                        // ratio; for example width 24 on a 100x50 bitmap gives height 12.
                        if (element.Attribute("width") != null && element.Attribute("height") == null)
                        {
                            height = width / bitmap.Width * bitmap.Height;
                        }
                        else if (element.Attribute("width") == null && element.Attribute("height") != null)
                        {
                            width = height / bitmap.Height * bitmap.Width;
                        }

                        var image = new Image();
                        image.Source = bitmap;
                        image.SetValue(Canvas.TopProperty, _y);
                        // The image is centered on the one-em column at the cursor and pushes _y
                        // down by its height, not _x across.
                        image.SetValue(Canvas.LeftProperty, _x + EmSize/2 - width/2);
                        image.Width = width;
                        image.Height = height;
                        image.Stretch = Stretch.Fill;

                        _canvas.Children.Add(image);

                        _y += height;
                    }

                    if (element.Name == "line")
                    {
                        int width = 1;
                        var str = element.Attribute("width").Value;
                        // The width attribute is a count of cells; each cell is EmSize plus
                        // LineSpace long, and the line ends half a gap past the current em cell.
                        int.TryParse(str, out width);

                        var line = new Line();
                        line.X2 = _x + EmSize + LineSpace / 2;
                        line.X1 = line.X2 - width * EmSize - width * LineSpace;
                        line.Y1 = _y + EmSize / 2;
                        line.Y2 = _y + EmSize / 2;
                        line.Stroke = new SolidColorBrush(Colors.Black);
                        line.StrokeThickness = 1;

                        _y += EmSize;

                        _canvas.Children.Add(line);
                    }

                    // Children are laid out before the closing steps below, so div and box see the
                    // cursor position after their content.
                    ParseNode(element.FirstNode, option);

                    if (element.Name == "div")
                    {
                        var attr = element.Attribute("size");

                        var borderThickness = 2;

                        var x = _x;

                        var border = new Border();
                        border.SetValue(Canvas.TopProperty, divY + EmSize / 2 - borderThickness / 2);
                        border.SetValue(Canvas.LeftProperty, Math.Min(divX, x) + EmSize / 2);
                        // The border runs from the smaller to the larger of the start and end x,
                        // so it stays valid even if a line break moved the cursor left.
                        border.Width = Math.Abs(x - divX) + borderThickness;
                        // Height comes from the required integer size attribute, in ems; a missing
                        // or non-integer value throws.
                        border.Height = int.Parse(attr.Value) * EmSize;
                        border.BorderBrush = new SolidColorBrush(Colors.Black);
                        border.BorderThickness = new Thickness(borderThickness);

                        _canvas.Children.Add(border);
                    }
                    if (element.Name == "box")
                    {
                        var borderThickness = 2;

                        var border = new Border();
                        // borderThickness / 2 is integer division and gives 1; the box height
                        // below grows only if _y advanced inside it, for example through img, line
                        // or br.
                        border.SetValue(Canvas.TopProperty, boxY + EmSize / 8 - borderThickness / 2);
                        border.SetValue(Canvas.LeftProperty, _x - LineSpace / 4);
                        border.Width = EmSize + LineSpace / 2 + borderThickness / 2;
                        border.Height = _y - boxY - EmSize / 8;
                        border.BorderBrush = new SolidColorBrush(Colors.Black);
                        border.BorderThickness = new Thickness(borderThickness);

                        _canvas.Children.Add(border);
                    }


                }
                else if (node.NodeType == XmlNodeType.Text)
                {
                    var text = ((XText)node).Value;
                    if (option.IsRuby)
                    {
                        // RubyCount and RubyPosition let AddChr place each ruby character by its
                        // index in the ruby text.
                        option.RubyCount = text.Length;
                    }
                    foreach (var chr in text)
                    {

                        AddChr(chr, option);
                        if (option.IsRuby)
                        {
                            option.RubyPosition++;
                        }
                    }

                }
                node = node.NextNode;

            }

        }

        private bool IsHeadKinsoku(char chr)
        {
            // Characters in this set may hang past _xMax instead of starting a new line.
            return ",)]｝、〕〉》」』】〙〗〟’”｠»。、ゝゞーァィゥェォッャュョヮヵヶぁぃぅぇぉっゃゅょゎゕゖㇰㇱㇲㇳㇴㇵㇶㇷㇸㇹㇷ゚ㇺㇻㇼㇽㇾㇿ々〻‐゠–〜～ ?!‼⁇⁈⁉・:;/"
                .Contains(chr.ToString());
        }

        private bool IsTailKinsoku(char chr)
        {
            return "".Contains(chr.ToString());
        }

        private void AddChr(char chr, HorizontalGlyphOption option)
        {
            if (chr == '\r')
            {
                return;
            }
            if (chr == '\n')
            {
                return;
            }


            // Genshin wins over sans-serif, and serif is the fallback.
            var render = option.IsGenShin ?
                _genshinRender : (option.IsSansSerif
                ? _sansSerifRender
                : _serifRender);

            HorizontalGlyph glyph;
            if (!option.IsRuby)
            {
                // Wrapping happens before a glyph once the cursor has reached the limit, so a line
                // holds CharacterMax em-wide glyphs plus any hanging characters from the set
                // above.
                if (_x >= _xMax && !IsHeadKinsoku(chr))
                {
                    NewLine();
                }
                if (_x+EmSize >= _xMax && IsTailKinsoku(chr))
                {
                    NewLine();
                }
                var x = _x;
                if (option.IsHeader)
                {
                    // Moves a header glyph left by half of its extra width; at EmSize 12 that is
                    // (16 - 12) / 2 = 2 px, centering it on the em cell.
                    x -= (HeaderEmSize - EmSize) / 2;
                }
                glyph = new HorizontalGlyph(render, chr, x, _y, option.IsHeader ? HeaderEmSize : EmSize, option);

                _x += glyph.W;
            }
            else
            {
                var x = option.RubyX1;
                var adjast = 0.0;
                // If the ruby is wider than its base, it is centered over the base and clamped at
                // the left edge. With two base characters at 12 px (24 px) and four ruby
                // characters (28.24 px), it starts 2.12 px left of RubyX1.
                if (option.RubyX2 - option.RubyX1 < option.RubyCount * RubyEmSize)
                {
                    var indent = option.RubyCount * RubyEmSize - (option.RubyX2 - option.RubyX1);
                    x = option.RubyX1 - indent / 2;
                    if (x < 0)
                    {
                        x = 0;
                    }
                }
                else if (option.RubyX2 - option.RubyX1 > option.RubyCount * RubyEmSize)
                {
                    // If the ruby is narrower, the spare width is spread evenly. With three ruby
                    // characters (21.18 px) over 24 px, each gets 0.94 px extra and the first
                    // starts 0.47 px in.
                    adjast = (option.RubyX2 - option.RubyX1 - option.RubyCount * RubyEmSize) / option.RubyCount;
                    x = option.RubyX1 + (adjast / 2);
                }
                var y = option.RubyY - EmSize / 20;
                // Ruby glyphs never move _x, so the base text's layout is unaffected.
                glyph = new HorizontalGlyph(render, chr, x + option.RubyPosition * (RubyEmSize + adjast), y, RubyEmSize, option);
            }
            glyph.BorderThickness = new Thickness(1);
            glyph.BorderBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFFFAAAA"));

            // Tracks the rightmost glyph edge, using the glyph's Canvas.Left and width, so SetText
            // can set the canvas width.
            if (Canvas.GetLeft(glyph) + glyph.W > _maxWidth)
            {
                _maxWidth = Canvas.GetLeft(glyph) + glyph.W;
            }
            _canvas.Children.Add(glyph);
        }

        private void NewLine()
        {
            _x = 0;
            // At EmSize 12 each new line starts 21.33 px below the previous one.
            _y = _y + EmSize + LineSpace;
        }
    }
}
