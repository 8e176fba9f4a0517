/*
 * Lays out marked-up text vertically on a WPF Canvas, with columns running right to left and
 * characters running top to bottom. SetText turns newlines into br tags and parses the text as XML
 * under one root. PreProcessNode then wraps digit runs in tcy elements, and ParseNode walks the
 * tree, turning tags into style options and shapes and each character into a glyph placed at the
 * shared _x/_y cursor. Columns are built at negative X, so after layout every child is shifted
 * right and the canvas is sized. All cursor and image state is reset by SetText, which the parse
 * methods need to have run first.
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

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    class VerticalTextFormatter
    {
        /// <summary>
        /// Number of glyph cells per column; SetText multiplies it by EmSize to get the column
        /// height _yMax, which is 23 × 12 = 276 by default.
        /// </summary>
        public int CharacterMax { get; set; }

        /// <summary>
        /// Gap between columns, 7/9 of EmSize; at EmSize 12 it is about 9.33, so each new column
        /// steps left by about 21.33.
        /// </summary>
        public double LineSpace => EmSize / 9 * 7;

        /// <summary>
        /// At EmSize 12 ruby glyphs are about 7.06 high.
        /// </summary>
        public double RubyEmSize => EmSize / 1.7;

        /// <summary>
        /// At EmSize 12 header glyphs are 16.
        /// </summary>
        public double HeaderEmSize => EmSize / 9 * 12;

        /// <summary>
        /// The derived sizes above read this field live, so it must be set before SetText to take
        /// effect consistently.
        /// </summary>
        public double EmSize = 12;

        /// <summary>
        /// Only top-level nodes get this flag directly; nested nodes inherit it through the cloned
        /// parent option.
        /// </summary>
        public bool IsGuide = false;

        private readonly Canvas _canvas;

        /// <summary>
        /// Static, so the renderers are shared by every formatter instance.
        /// </summary>
        private static readonly GlyphRender _sansSerifRender = new GlyphRender("ＭＳ ゴシック");

        private static readonly GlyphRender _serifRender = new GlyphRender("ＭＳ 明朝");

        /// <summary>
        /// Maps a data element's id to its decoded bitmap; it is rebuilt on each SetText, so an img
        /// src can only name a data element that appears earlier in the same text.
        /// </summary>
        private Dictionary<string, BitmapImage> _bitmapImageDictionary;

        /// <summary>
        /// Left edge of the current column; it starts negative and only decreases as columns are
        /// added.
        /// </summary>
        private double _x;

        private double _y;

        /// <summary>
        /// Top of each new column; a div raises it by one em for as long as its content is laid
        /// out.
        /// </summary>
        private double _yIndent;

        private double _yMax;

        /// <summary>
        /// Lowest glyph bottom seen so far, used as the canvas height.
        /// </summary>
        private double _maxHeight;

        public VerticalTextFormatter(Canvas canvas)
        {
            _canvas = canvas;
            CharacterMax = 23;
        }

        public void SetText(string text)
        {
            _canvas.Children.Clear();

            _bitmapImageDictionary = new Dictionary<string, BitmapImage>();
            // The first column sits one step left of zero; the final shift adds -_x + LineSpace,
            // which puts it at Left = LineSpace (21.33 + 9.33 − 21.33 = 9.33 at EmSize 12).
            _x = -EmSize - LineSpace;
            _y = 0;
            _yMax = EmSize * CharacterMax;
            _yIndent = 0;
            _maxHeight = 0;

            // Any exception from the markup, such as a missing attribute or an unknown image id,
            // ends layout here, and children already added stay on the canvas without the
            // alignment shift.
            try
            {
                // 改行を自動変換する
                text = Regex.Replace(text, "(\n|\r\n)", "<br/>");

                // タグの前処理
                var xDocument = XDocument.Parse("<ROOT>" + text + "</ROOT>");
                // Wrapping in ROOT lets mixed text and tags parse as one document; unbalanced tags
                // or a bare ampersand make Parse throw.
                if (xDocument.Root != null)
                {
                    var tnod = xDocument.Root.FirstNode;
                    PreProcessNode(tnod);

                    // タグを解析する
                    tnod = xDocument.Root.FirstNode;
                    // FirstNode is read again because preprocessing may have replaced the original
                    // first text node, leaving the old reference detached.
                    ParseNode(tnod);

                    // アラインメント調整
                    foreach (UIElement e in _canvas.Children)
                    {
                        // Shifts every element by the same amount so the leftmost column starts
                        // one LineSpace from the canvas edge.
                        Canvas.SetLeft(e, Canvas.GetLeft(e) - _x + LineSpace);
                    }
                    // One column gives a width of 21.33 + 9.33 = 30.67, leaving a LineSpace margin
                    // on both sides.
                    _canvas.Width = -_x + LineSpace;
                    _canvas.Height = _maxHeight;
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Walks siblings recursively and descends into elements. A text node outside tcy that
        /// contains digits is replaced by a ROOT element holding the same text, with each run
        /// wrapped in tcy; for example 第12章 becomes ROOT(第, tcy(12), 章). ParseNode ignores the
        /// unknown ROOT name, so its children simply inherit their parent's options.
        /// </summary>
        private void PreProcessNode(XNode node)
        {

            if (node == null)
                return;

            // node.RemoveまたはReplace前に次のノードを記憶しておく
            var nextNode = node.NextNode;

            if (node.NodeType == XmlNodeType.Element)
            {
                var e = (XElement)node;

                // ネストも処理するため、再帰的に呼び出す
                PreProcessNode(e.FirstNode);
            }
            else if (node.NodeType == XmlNodeType.Text)
            {
                // テキストノードの場合は正規表現でチェック
                var str = node.ToString();
                // Matches runs of digits and dots, so 3.14 becomes one tcy group and a lone dot
                // also counts as a run.
                var reg = new Regex("([0-9.]+)");
                var ancestors = node.Ancestors("tcy");
                // Text already inside a tcy element is left alone, so explicit groups are not
                // nested.
                var isTcyAncestor = ancestors.Any();
                if (reg.IsMatch(str) && !isTcyAncestor)
                {
                    str = reg.Replace(str, "<tcy>$1</tcy>");
                    // Reparsing works because ToString on a text node yields escaped text, so
                    // characters such as ampersands round-trip.
                    var nnod = XElement.Parse("<ROOT>" + str + "</ROOT>");
                    // Replaceした場合はReplaceしたノードの位置につくので、元のノードは削除しない。
                    node.ReplaceWith(nnod);
                }
            }

            // 兄弟ノードがいるなら再帰的に呼び出す
            PreProcessNode(nextNode);
        }

        /// <summary>
        /// Iterates the sibling chain; each element sets flags on a per-node option, draws shapes
        /// or moves the cursor, then recurses into its children with that option. Afterwards, div
        /// and box draw borders from positions recorded before the children. Text nodes emit one
        /// glyph per character.
        /// </summary>
        private void ParseNode(XNode node, VerticalGlyphOption parentOption = null)
        {
            for (;
                node != null;
                node = node.NextNode)
            {
                var option = new VerticalGlyphOption();
                if (IsGuide)
                {
                    option.IsGuided = true;
                }
                if (parentOption != null)
                {
                    // The clone replaces the fresh option, so each node's tag flags stay off its
                    // siblings.
                    option = parentOption.Clone();
                }

                if (node.NodeType == XmlNodeType.Element)
                {
                    // Start positions recorded before the children, for the borders drawn after
                    // them.
                    double divX = 0;
                    double divY = 0;
                    double boxY = 0;

                    var elm = (XElement)node;
                    if (elm.Name == "h")
                    {
                        option.IsHeader = true;
                    }
                    if (elm.Name == "b")
                    {
                        option.IsBold = true;
                    }
                    if (elm.Name == "u")
                    {
                        option.HasUnderline = true;
                    }
                    if (elm.Name == "red")
                    {
                        option.Color = Colors.Red;
                    }
                    if (elm.Name == "ss")
                    {
                        option.IsSansSerif = true;
                    }
                    if (elm.Name == "g")
                    {
                        option.IsGuided = true;
                    }
                    if (elm.Name == "t")
                    {
                        // Pulls the cursor up half a cell, so the content that follows overlaps
                        // the previous cell.
                        _y -= EmSize / 2;
                    }
                    if (elm.Name == "div")
                    {
                        divX = _x;
                        divY = _y;
                        // Raises the indent so that columns started inside the div begin one em
                        // lower.
                        _yIndent += EmSize;
                    }
                    if (elm.Name == "br")
                    {
                        NewLine();
                    }
                    if (elm.Name == "box")
                    {
                        boxY = _y;
                    }
                    if (elm.Name == "circle")
                    {
                        var ellipse = new Ellipse();
                        var d = 1.6;
                        ellipse.Width = EmSize * d;
                        ellipse.Height = EmSize * d;
                        ellipse.Stroke = new SolidColorBrush(Colors.Black);
                        ellipse.StrokeThickness = 1;
                        // The 1.6 em circle is centred on the current cell (offset 0.3 em, which
                        // is 3.6 at EmSize 12) and does not advance _y, so the next character is
                        // drawn inside it.
                        ellipse.SetValue(Canvas.TopProperty, _y - EmSize * (d - 1) / 2);
                        ellipse.SetValue(Canvas.LeftProperty, _x - EmSize * (d - 1) / 2);
                        _canvas.Children.Add(ellipse);
                    }
                    if (elm.Name == "rt")
                    {
                        // The ruby spans the previous sibling's length in cells, ending at the
                        // cursor; for example 漢字 followed by rt with _y = 48 gives RubyY1 24 and
                        // RubyY2 48, and RubyX to the right of the column.
                        var target = node.PreviousNode.ToString();

                        option.RubyY2 = _y;
                        option.RubyY1 = _y - target.Length * EmSize;
                        option.RubyX = _x + EmSize;
                        option.IsRuby = true;
                    }
                    if (elm.Name == "font")
                    {
                        var colorAttr = elm.Attribute("color");

                        // ColorConverter accepts named colours as well as hex strings.
                        option.Color = (Color)ColorConverter.ConvertFromString(colorAttr.Value);
                    }
                    // 画像要素
                    if (elm.Name == "data")
                    {
                        // Decodes the element's base64 text into a bitmap stored by id; continue
                        // skips the children, so the encoded text is never drawn.
                        var id = elm.Attribute("id").Value;

                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource =
                            new MemoryStream(Convert.FromBase64String(elm.Value));
                        bitmapImage.EndInit();

                        _bitmapImageDictionary[id] = bitmapImage;

                        // スキップ
                        continue;
                    }
                    if (elm.Name == "img")
                    {
                        double w = EmSize;
                        double h = EmSize;

                        if (elm.Attribute("width") != null)
                        {
                            // A failed parse leaves the value at 0.
                            double.TryParse(elm.Attribute("width").Value, out w);
                        }
                        if (elm.Attribute("height") != null)
                        {
                            double.TryParse(elm.Attribute("height").Value, out h);
                        }

                        var sourceImage = _bitmapImageDictionary[elm.Attribute("src").Value];

                        // With only a width, the height keeps the aspect ratio; width 24 on a
                        // 100×50 source gives a height of 12. With neither attribute, the bitmap's
                        // own size is used.
                        if (elm.Attribute("width") != null && elm.Attribute("height") == null)
                        {
                            h = w / sourceImage.Width * sourceImage.Height;
                        }
                        else if (elm.Attribute("width") == null && elm.Attribute("height") != null)
                        {
                            w = h / sourceImage.Height * sourceImage.Width;
                        }
                        else if (elm.Attribute("width") == null && elm.Attribute("height") == null)
                        {
                            w = sourceImage.Width;
                            h = sourceImage.Height;
                        }

                        var image = new Image();
                        image.Source = sourceImage;
                        image.SetValue(Canvas.TopProperty, _y);
                        // The image is centred on the column and pushes the cursor down by its
                        // height, with no column-end check.
                        image.SetValue(Canvas.LeftProperty, _x + EmSize / 2 - w / 2);
                        image.Width = w;
                        image.Height = h;
                        image.Stretch = Stretch.Fill;
                        _canvas.Children.Add(image);

                        _y += h;
                    }
                    // Draws a horizontal rule across numOfChr columns, ending midway into the gap
                    // right of the current column; width 2 at EmSize 12 gives 2 × 21.33 = 42.67.
                    // The rule takes one cell of height.
                    if (elm.Name == "line")
                    {
                        int numOfChr;
                        int.TryParse(elm.Attribute("width").Value, out numOfChr);

                        var line = new Line();
                        line.X2 = _x + EmSize + LineSpace / 2;
                        line.X1 = line.X2 - numOfChr * EmSize - numOfChr * LineSpace;
                        line.Y1 = _y + EmSize / 2;
                        line.Y2 = _y + EmSize / 2;
                        line.Stroke = new SolidColorBrush(Colors.Black);
                        line.StrokeThickness = 1;
                        line.SetValue(Canvas.LeftProperty, 0.0);

                        _y += EmSize;

                        _canvas.Children.Add(line);
                    }
                    if (elm.Name == "cl")
                    {
                        // The two-em vertical bar is kept whole by starting a new column when it
                        // would cross the column end.
                        if (_y + EmSize * 2 > _yMax)
                        {
                            NewLine();
                        }

                        var line = new Line();
                        line.X2 = 0;
                        line.X1 = 0;
                        line.Y1 = 0;
                        line.Y2 = EmSize * 2;
                        line.SetValue(Canvas.TopProperty, _y);
                        line.SetValue(Canvas.LeftProperty, _x + EmSize / 2);
                        line.Stroke = new SolidColorBrush(Colors.Black);
                        line.StrokeThickness = 2;

                        _y += EmSize * 2;

                        _canvas.Children.Add(line);
                    }
                    // The whole group occupies one cell, so the column wraps only if that one cell
                    // does not fit.
                    if (elm.Name == "tcy")
                    {
                        if (_y + EmSize > _yMax)
                        {
                            NewLine();
                        }
                        option.TcyY = _y;
                        option.TcyX = _x;
                        option.IsTcy = true;
                    }

                    ParseNode(elm.FirstNode, option);

                    if (elm.Name == "div")
                    {
                        var size = elm.Attribute("size");
                        // Thickness defaults to 2; size is required as an integer count of ems.
                        double tickness = double.Parse(elm.Attribute("thickness") != null ? elm.Attribute("thickness").Value : "2");
                        var divEndX = _x;
                        var divBorder = new Border();
                        divBorder.SetValue(Canvas.TopProperty, divY + EmSize / 2 - tickness / 2);
                        divBorder.SetValue(Canvas.LeftProperty, divEndX + EmSize / 2);
                        // The border runs from the centre of the column where the div ended to the
                        // centre of the column where it began; over 3 columns that is 64 wide at
                        // EmSize 12.
                        divBorder.Width = divX - divEndX;
                        divBorder.Height = int.Parse(size.Value) * EmSize;
                        divBorder.BorderBrush = new SolidColorBrush(Colors.Black);
                        divBorder.BorderThickness = new Thickness(tickness);
                        _canvas.Children.Add(divBorder);

                        // Restores the indent raised when the div opened.
                        _yIndent -= EmSize;
                    }
                    if (elm.Name == "box")
                    {
                        double tickness2 = 2;

                        var divBorder = new Border();
                        divBorder.SetValue(Canvas.TopProperty, boxY + EmSize / 8 - tickness2 / 2);
                        // The box is framed around whichever column holds the cursor after the
                        // children, from boxY down to _y.
                        divBorder.SetValue(Canvas.LeftProperty, _x - LineSpace / 4);
                        divBorder.Width = EmSize + LineSpace / 2 + tickness2 / 2;
                        divBorder.Height = _y - boxY - EmSize / 8;
                        divBorder.BorderBrush = new SolidColorBrush(Colors.Black);
                        divBorder.BorderThickness = new Thickness(tickness2);
                        _canvas.Children.Add(divBorder);
                    }
                }
                else if (node.NodeType == XmlNodeType.Text)
                {

                    // The counts come from this text node's length and are stored on this node's
                    // own clone, so they spread only its characters.
                    var chrs = ((XText)node).Value;

                    if (option.IsRuby)
                    {
                        option.RubyCount = chrs.Length;
                    }
                    if (option.IsTcy)
                    {
                        option.TcyCount = chrs.Length;
                    }
                    foreach (var chr in chrs)
                    {
                        if (option.IsTcy)
                        {
                            AddHorizontalChr(chr, option);
                            option.TcyPosition++;
                        }
                        else
                        {
                            AddChr(chr, option);
                        }
                        if (option.IsRuby)
                        {
                            option.RubyPosition++;
                        }
                    }

                    // The cursor moves by one cell once per text node, after all characters of the
                    // group are placed side by side.
                    if (option.IsTcy)
                    {
                        _y += EmSize;
                    }
                }
            }
        }

        private void AddChr(char chr, VerticalGlyphOption option)
        {
            // A lone carriage return survives the newline conversion and is dropped here.
            if (chr == '\r')
            {
                return;
            }
            if (chr == '\n')
            {
                return;
            }

            var render = option.IsSansSerif ? _sansSerifRender : _serifRender;

            VerticalGlyph glyph;

            // When the ruby is longer than its base span, it is centred by moving up half the
            // overflow, clamped at 0; when it is shorter, the spare space is spread between
            // glyphs. For example, a span of 24 with 3 ruby glyphs (21.18) gives a gap of 0.94 and
            // a first glyph at RubyY1 + 0.47.
            if (option.IsRuby)
            {
                var y = option.RubyY1;
                double lineSpace = 0;
                if ((option.RubyY2 - option.RubyY1) < (option.RubyCount * RubyEmSize))
                {
                    var over = option.RubyCount * RubyEmSize - (option.RubyY2 - option.RubyY1);
                    y = option.RubyY1 - over / 2;
                    if (y < 0)
                    {
                        y = 0;
                    }
                }
                else if ((option.RubyY2 - option.RubyY1) > (option.RubyCount * RubyEmSize))
                {
                    lineSpace = ((option.RubyY2 - option.RubyY1) - (option.RubyCount * RubyEmSize)) / option.RubyCount;
                    y = option.RubyY1 + lineSpace / 2;
                }

                // The ruby column starts one twentieth of a ruby em right of RubyX.
                var x = option.RubyX + RubyEmSize / 20;
                glyph = new VerticalGlyph(render, chr, x, y + option.RubyPosition * (RubyEmSize + lineSpace), RubyEmSize, option);
            }
            else
            {
                // A character that may not start a column hangs below the column end instead of
                // wrapping; the 24th character 。 stays in the current column.
                if (_y >= _yMax && !IsHeadKinsoku(chr))
                {
                    NewLine();
                }
                if (((_y + EmSize >= _yMax) && IsTailKinsoku(chr)))
                {
                    NewLine();
                }

                var x = _x;
                if (option.IsHeader)
                {
                    // Headers are wider than the column, so they are shifted left by half the
                    // excess, (16 − 12) / 2 = 2.
                    x -= (HeaderEmSize - EmSize) / 2;
                }
                glyph = new VerticalGlyph(render, chr, x, _y, option.IsHeader ? HeaderEmSize : EmSize, option);

                // Narrow glyphs are centred within the cell.
                if (glyph.W < EmSize)
                {
                    glyph.X += (EmSize - glyph.W) / 2;
                }

                // The cursor advances by the glyph's own height, so cells can vary.
                _y += glyph.H;
            }

            glyph.BorderThickness = new Thickness(1);
            glyph.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFAAAA"));

            if (Canvas.GetTop(glyph) + glyph.H > _maxHeight)
            {
                _maxHeight = Canvas.GetTop(glyph) + glyph.H;
            }

            _canvas.Children.Add(glyph);
        }

        /// <summary>
        /// Places one character of a horizontal-in-vertical group in a slice EmSize/TcyCount wide;
        /// 12 at EmSize 12 puts the digits at _x and _x + 6. The cursor is not moved here;
        /// ParseNode does that after the whole group.
        /// </summary>
        private void AddHorizontalChr(char chr, VerticalGlyphOption option)
        {
            if (chr == '\r' || chr == '\n')
            {
                return;
            }

            var render = option.IsSansSerif ? _sansSerifRender : _serifRender;

            var x = _x + option.TcyPosition * (EmSize / option.TcyCount);
            if (option.IsHeader)
            {
                x -= (HeaderEmSize - EmSize) / 2;
            }
            HorizontalGlyph glyph = new HorizontalGlyph(render, chr, x, _y, option.IsHeader ? HeaderEmSize : EmSize, option);
            glyph.BorderThickness = new Thickness(1);
            glyph.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFAAAA"));

            if ((EmSize / option.TcyCount) < glyph.W)
            {
                // Squeezes a glyph wider than its slice to exactly the slice width, slice / W.
                glyph.RenderTransform = new ScaleTransform((EmSize / glyph.W) / option.TcyCount, 1);
            }

            // A single-character group is centred in the full cell instead.
            if (option.TcyCount == 1 && glyph.W < EmSize)
            {
                glyph.X += (EmSize - glyph.W) / 2;
            }

            if (Canvas.GetTop(glyph) + glyph.H > _maxHeight)
            {
                _maxHeight = Canvas.GetTop(glyph) + glyph.H;
            }

            _canvas.Children.Add(glyph);
        }

        /// <summary>
        /// Characters that must not begin a column, used by AddChr to let them hang.
        /// </summary>
        private bool IsHeadKinsoku(char chr)
        {
            const string head =
                ",)]｝、〕〉》」』】〙〗〟’”｠»。、" +
                "ゝゞーァィゥェォッャュョヮヵヶぁぃぅぇぉっゃゅょゎ" +
                "ゕゖㇰㇱㇲㇳㇴㇵㇶㇷㇸㇹㇷ゚ㇺㇻㇼㇽㇾㇿ々〻‐゠–〜～ ?!" +
                "‼⁇⁈⁉・:;/";

            return head.Contains(chr);
        }

        private bool IsTailKinsoku(char chr)
        {
            const string tail = "";

            return tail.Contains(chr);
        }

        private void NewLine()
        {
            // Steps one column left and returns to the indent top.
            _x = _x - EmSize - LineSpace;
            _y = _yIndent;
        }
    }
}
