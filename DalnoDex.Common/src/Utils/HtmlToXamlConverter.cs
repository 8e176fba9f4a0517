using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace DalnoDex.Common.XamlConverter
{
    /// <summary>
    /// Converts the HTML of exam content (text formatting, line breaks, paragraphs, lists, tables
    /// and ruby) into a XAML FlowDocument or Section string for XamlReader. Elements it does not
    /// know keep their content; scripts, styles and images are dropped.
    /// </summary>
    public static class HtmlToXamlConverter
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Void tags are never pushed on the open-element stack, so their children are always
        /// empty.
        /// </summary>
        private static readonly HashSet<string> VoidTags = new() { "br", "img", "hr", "meta", "link", "input", "wbr", "col" };
        /// <summary>
        /// A dropped element loses its children too; rp is only read inside ruby.
        /// </summary>
        private static readonly HashSet<string> DroppedTags = new() { "script", "style", "head", "title", "img", "rp" };
        /// <summary>
        /// A block tag ends the pending paragraph at block level. Inside inline content it starts a
        /// new line instead.
        /// </summary>
        private static readonly HashSet<string> BlockTags = new()
        {
            "p", "div", "center", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "table", "tr", "td", "th",
            "thead", "tbody", "tfoot", "blockquote", "hr", "body", "html", "section", "article", "pre"
        };
        /// <summary>
        /// Sizes are in device-independent pixels.
        /// </summary>
        private static readonly Dictionary<string, double> HeadingSizes = new()
        {
            ["h1"] = 32, ["h2"] = 24, ["h3"] = 19, ["h4"] = 16, ["h5"] = 13, ["h6"] = 11
        };
        /// <summary>
        /// Indexed by font size minus 1 after clamping to 1..7. size="9" gives 48 and size="0"
        /// gives 10. int.TryParse reads "+2" as 2, so a relative size gives 13.
        /// </summary>
        private static readonly double[] FontTagSizes = { 10, 13, 16, 18, 24, 32, 48 };

        /// <summary>
        /// Comments, CDATA, doctypes and processing instructions match first and are skipped. A
        /// quoted attribute may hold "&gt;". A "&lt;" that starts no tag becomes text on its own,
        /// so "a &lt; b" keeps its "&lt;".
        /// </summary>
        private static readonly Regex TokenRegex = new(
            @"<!--.*?-->|<!\[CDATA\[.*?\]\]>|<![^>]*>|<\?[^>]*>|<(?<end>/)?(?<tag>[a-zA-Z][a-zA-Z0-9]*)(?<attrs>(?:[^>""']|""[^""]*""|'[^']*')*)>|(?<text>[^<]+|<)",
            RegexOptions.Singleline | RegexOptions.Compiled);
        /// <summary>
        /// An attribute without a value gets an empty string. An unquoted value stops at white
        /// space, a quote, "&gt;" or "/".
        /// </summary>
        private static readonly Regex AttributeRegex = new(
            @"(?<name>[a-zA-Z_:][-a-zA-Z0-9_:.]*)(?:\s*=\s*(?:""(?<value>[^""]*)""|'(?<value>[^']*)'|(?<value>[^\s""'>/]+)))?",
            RegexOptions.Compiled);

        public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
        {
            // Null input is treated as empty, giving an empty root element.
            var root = Parse(htmlString ?? string.Empty);
            var body = new StringBuilder();
            WriteBlocks(root.Children, body, preformatted: false);

            var rootTag = asFlowDocument ? "FlowDocument" : "Section";
            // Only FlowDocument has PagePadding, so a Section gets none.
            var padding = asFlowDocument ? " PagePadding=\"0\"" : string.Empty;
            return $"<{rootTag} xmlns=\"{XamlNamespace}\"{padding}>{body}</{rootTag}>";
        }

        #region Parsing

        private class Node
        {
            public string Tag;
            public string Text;
            public Dictionary<string, string> Attributes = new(StringComparer.OrdinalIgnoreCase);
            public List<Node> Children = new();

            /// <summary>
            /// Text nodes have no tag, and elements always have one.
            /// </summary>
            public bool IsText => Tag == null;

            public string Attr(string name) => Attributes.TryGetValue(name, out var v) ? v : null;
        }

        private static Node Parse(string html)
        {
            // The root stays at the bottom of the stack; no pop below index 1 ever happens.
            var root = new Node { Tag = "#root" };
            var stack = new List<Node> { root };

            foreach (Match m in TokenRegex.Matches(html))
            {
                var current = stack[^1];
                if (m.Groups["text"].Success)
                {
                    // Entities are decoded here once; Escape encodes again on output.
                    current.Children.Add(new Node { Text = WebUtility.HtmlDecode(m.Groups["text"].Value) });
                    continue;
                }
                if (!m.Groups["tag"].Success)
                    continue; // comment, doctype or processing instruction

                var tag = m.Groups["tag"].Value.ToLowerInvariant();
                if (m.Groups["end"].Success)
                {
                    // Closes the nearest open element of that name; a stray end tag is ignored.
                    var index = stack.FindLastIndex(n => n.Tag == tag);
                    // Closing an element also closes everything opened inside it, e.g.
                    // "<b><i>x</b>" ends the i too.
                    if (index > 0)
                        stack.RemoveRange(index, stack.Count - index);
                    continue;
                }

                // A new list item, row or cell closes the open one, as HTML's optional end tags do.
                if (tag is "li" or "tr" or "td" or "th" or "p")
                {
                    // Only open elements at the top of the stack are closed. "<ul><li>a<li>b</ul>"
                    // gives two items, but "<p>a<b>b<p>c" nests the second p inside the b.
                    var closes = tag switch
                    {
                        "li" => new[] { "li" },
                        "tr" => new[] { "tr", "td", "th" },
                        "td" or "th" => new[] { "td", "th" },
                        _ => new[] { "p" },
                    };
                    while (stack.Count > 1 && closes.Contains(stack[^1].Tag))
                        stack.RemoveAt(stack.Count - 1);
                    current = stack[^1];
                }

                var node = new Node { Tag = tag };
                var attrs = m.Groups["attrs"].Value;
                foreach (Match a in AttributeRegex.Matches(attrs))
                {
                    // Names are compared ignoring case, and a repeated attribute overwrites the
                    // earlier one.
                    node.Attributes[a.Groups["name"].Value] = WebUtility.HtmlDecode(a.Groups["value"].Value);
                }
                current.Children.Add(node);

                // "<div/>" is added but not opened, so what follows is not its child.
                var selfClosing = attrs.TrimEnd().EndsWith("/");
                if (!VoidTags.Contains(tag) && !selfClosing)
                    stack.Add(node);
            }
            return root;
        }

        #endregion

        #region Blocks

        private static void WriteBlocks(List<Node> nodes, StringBuilder sb, bool preformatted)
        {
            // Inline content between blocks is gathered into an unspaced paragraph.
            var pending = new List<Node>();
            foreach (var node in nodes)
            {
                // Dropped elements disappear at block level as well as inline.
                if (!node.IsText && DroppedTags.Contains(node.Tag))
                    continue;
                if (!node.IsText && BlockTags.Contains(node.Tag))
                {
                    WritePendingParagraph(pending, sb, preformatted);
                    WriteBlock(node, sb, preformatted);
                }
                else
                {
                    pending.Add(node);
                }
            }
            WritePendingParagraph(pending, sb, preformatted);
        }

        private static void WritePendingParagraph(List<Node> pending, StringBuilder sb, bool preformatted)
        {
            if (pending.Count == 0)
                return;
            var inlines = new StringBuilder();
            WriteInlines(pending, inlines, preformatted);
            pending.Clear();
            // Nothing is written when the gathered nodes produce no markup, e.g. only an rt. White
            // space between blocks still gives a paragraph holding a one-space run.
            if (inlines.Length == 0)
                return;
            sb.Append("<Paragraph Margin=\"0\">").Append(inlines).Append("</Paragraph>");
        }

        private static void WriteBlock(Node node, StringBuilder sb, bool preformatted)
        {
            // Heading and center defaults come first, so the element's own style can override
            // them.
            var defaults = new Dictionary<string, string>();
            if (HeadingSizes.TryGetValue(node.Tag, out var size))
            {
                defaults["FontSize"] = size.ToString(CultureInfo.InvariantCulture);
                defaults["FontWeight"] = "Bold";
            }
            if (node.Tag == "center")
                defaults["TextAlignment"] = "Center";
            var style = StyleOf(node, defaults: defaults);
            // Two style strings: the block one drops TextDecorations, and the paragraph one keeps
            // it.
            var paragraphStyle = StyleOf(node, paragraph: true, defaults: defaults);
            switch (node.Tag)
            {
                case "hr":
                    // hr becomes an empty paragraph with a bottom border; its children are
                    // ignored.
                    sb.Append("<Paragraph Margin=\"0,4\" BorderBrush=\"Gray\" BorderThickness=\"0,0,0,1\"/>");
                    return;
                case "ul":
                case "ol":
                    sb.Append("<List Margin=\"0\" MarkerStyle=\"").Append(node.Tag == "ol" ? "Decimal" : "Disc").Append('"').Append(style).Append('>');
                    // Text directly inside a list is dropped. An element other than li becomes an
                    // item of its own.
                    foreach (var item in node.Children.Where(c => !c.IsText))
                    {
                        sb.Append("<ListItem>");
                        WriteBlocks(item.Tag == "li" ? item.Children : new List<Node> { item }, sb, preformatted);
                        sb.Append("</ListItem>");
                    }
                    sb.Append("</List>");
                    return;
                case "table":
                    WriteTable(node, sb, style);
                    return;
                case "tr":
                case "td":
                case "th":
                case "thead":
                case "tbody":
                case "tfoot":
                case "li":
                    // Table or list parts outside their parent keep their content only.
                    WriteBlocks(node.Children, sb, preformatted);
                    return;
            }

            // Preformatting passes down to every descendant.
            var isPre = preformatted || node.Tag == "pre";
            // Any block child turns the element into a Section, which cannot carry
            // TextDecorations.
            if (node.Children.Any(c => !c.IsText && BlockTags.Contains(c.Tag)))
            {
                sb.Append("<Section").Append(style).Append('>');
                WriteBlocks(node.Children, sb, isPre);
                sb.Append("</Section>");
                return;
            }

            var inlines = new StringBuilder();
            WriteInlines(node.Children, inlines, isPre);
            // <p> keeps its paragraph spacing; the other blocks are unspaced.
            var margin = node.Tag == "p" ? string.Empty : " Margin=\"0\"";
            sb.Append("<Paragraph").Append(margin).Append(paragraphStyle).Append('>').Append(inlines).Append("</Paragraph>");
        }

        private static void WriteTable(Node table, StringBuilder sb, string style)
        {
            // Cell borders are drawn only when border is a whole number above 0.
            var border = int.TryParse(table.Attr("border"), out var b) && b > 0;
            var rows = new List<Node>();
            // Rows directly in the table and rows inside thead, tbody and tfoot all go, in
            // document order, into one row group.
            void CollectRows(Node n)
            {
                foreach (var c in n.Children.Where(c => !c.IsText))
                {
                    if (c.Tag == "tr") rows.Add(c);
                    else if (c.Tag is "thead" or "tbody" or "tfoot") CollectRows(c);
                }
            }
            CollectRows(table);

            sb.Append("<Table CellSpacing=\"0\"").Append(style).Append("><TableRowGroup>");
            foreach (var row in rows)
            {
                sb.Append("<TableRow>");
                // Text and other elements directly inside a row are skipped.
                foreach (var cell in row.Children.Where(c => c.Tag is "td" or "th"))
                {
                    sb.Append("<TableCell Padding=\"2\"");
                    if (border)
                        sb.Append(" BorderBrush=\"Black\" BorderThickness=\"1\"");
                    // A span of 1 or less, or one that is not a whole number, is left out.
                    if (int.TryParse(cell.Attr("colspan"), out var colSpan) && colSpan > 1)
                        sb.Append(" ColumnSpan=\"").Append(colSpan).Append('"');
                    if (int.TryParse(cell.Attr("rowspan"), out var rowSpan) && rowSpan > 1)
                        sb.Append(" RowSpan=\"").Append(rowSpan).Append('"');
                    // th is bold by default; its style can still set it back to normal.
                    var cellDefaults = cell.Tag == "th" ? new Dictionary<string, string> { ["FontWeight"] = "Bold" } : null;
                    sb.Append(StyleOf(cell, defaults: cellDefaults)).Append('>');
                    var content = new StringBuilder();
                    // Cell content starts unformatted even inside pre.
                    WriteBlocks(cell.Children, content, false);
                    // A TableCell needs a block; an empty cell gets an empty paragraph.
                    sb.Append(content.Length > 0 ? content.ToString() : "<Paragraph Margin=\"0\"/>");
                    sb.Append("</TableCell>");
                }
                sb.Append("</TableRow>");
            }
            sb.Append("</TableRowGroup></Table>");
        }

        #endregion

        #region Inlines

        private static void WriteInlines(List<Node> nodes, StringBuilder sb, bool preformatted)
        {
            foreach (var node in nodes)
            {
                WriteInline(node, sb, preformatted);
            }
        }

        private static void WriteInline(Node node, StringBuilder sb, bool preformatted)
        {
            if (node.IsText)
            {
                WriteText(node.Text, sb, preformatted);
                return;
            }
            if (DroppedTags.Contains(node.Tag))
                return;

            switch (node.Tag)
            {
                case "br":
                    sb.Append("<LineBreak/>");
                    return;
                case "ruby":
                    WriteRuby(node, sb);
                    return;
                case "rt":
                    // rt outside a ruby element is dropped.
                    return; // read by WriteRuby
            }

            string element;
            var extra = string.Empty;
            switch (node.Tag)
            {
                case "b":
                case "strong":
                    element = "Bold";
                    break;
                case "i":
                case "em":
                    element = "Italic";
                    break;
                case "u":
                case "ins":
                    element = "Underline";
                    break;
                case "s":
                case "strike":
                case "del":
                    element = "Span";
                    extra = " TextDecorations=\"Strikethrough\"";
                    break;
                case "sub":
                    element = "Span";
                    extra = " BaselineAlignment=\"Subscript\"";
                    break;
                case "sup":
                    element = "Span";
                    extra = " BaselineAlignment=\"Superscript\"";
                    break;
                default:
                    element = "Span";
                    break;
            }

            var inner = new StringBuilder();
            // A block inside inline content starts on a new line.
            var isBlock = BlockTags.Contains(node.Tag);
            // e.g. <b><p>x</p></b> becomes a Bold element that starts with a line break.
            if (isBlock)
                inner.Append("<LineBreak/>");
            WriteInlines(node.Children, inner, preformatted || node.Tag == "pre");

            // Unknown inline tags become a plain Span, so their content and style are kept.
            sb.Append('<').Append(element).Append(extra).Append(StyleOf(node, inline: true)).Append('>')
              .Append(inner)
              .Append("</").Append(element).Append('>');
        }

        /// <summary>
        /// Ruby text (rt) is drawn at half size above its base text.
        /// </summary>
        private static void WriteRuby(Node ruby, StringBuilder sb)
        {
            // Inner tags are flattened to text, so formatting inside ruby is lost.
            // "<ruby>漢<rt>かん</rt>字<rt>じ</rt></ruby>" gives base "漢字" and ruby "かんじ" in one stack.
            var baseText = new StringBuilder();
            var rubyText = new StringBuilder();
            foreach (var child in ruby.Children)
            {
                if (child.Tag == "rt")
                    rubyText.Append(PlainText(child));
                else if (child.Tag != "rp")
                    baseText.Append(PlainText(child));
            }
            var baseValue = Collapse(baseText.ToString()).Trim();
            var rubyValue = Collapse(rubyText.ToString()).Trim();

            // A LayoutTransform also halves the space the ruby text takes up.
            sb.Append("<InlineUIContainer BaselineAlignment=\"TextBottom\"><StackPanel>")
              .Append("<TextBlock HorizontalAlignment=\"Center\" Text=\"").Append(Escape(rubyValue)).Append("\">")
              .Append("<TextBlock.LayoutTransform><ScaleTransform ScaleX=\"0.5\" ScaleY=\"0.5\"/></TextBlock.LayoutTransform></TextBlock>")
              .Append("<TextBlock HorizontalAlignment=\"Center\" Text=\"").Append(Escape(baseValue)).Append("\"/>")
              .Append("</StackPanel></InlineUIContainer>");
        }

        private static string PlainText(Node node)
        {
            if (node.IsText)
                return node.Text;
            return string.Concat(node.Children.Select(PlainText));
        }

        private static void WriteText(string text, StringBuilder sb, bool preformatted)
        {
            if (preformatted)
            {
                // Only "\r\n" is turned into "\n", and Escape drops a lone "\r". "a\n\nb" gives a
                // run, two line breaks and a run.
                var lines = text.Replace("\r\n", "\n").Split('\n');
                for (var i = 0; i < lines.Length; i++)
                {
                    if (i > 0)
                        sb.Append("<LineBreak/>");
                    if (lines[i].Length > 0)
                        sb.Append("<Run Text=\"").Append(Escape(lines[i])).Append("\"/>");
                }
                return;
            }

            // HTML collapses runs of white space, line ends included, into one space.
            var collapsed = Collapse(text);
            if (collapsed.Length == 0)
                return;
            // A leading or trailing single space is kept, so neighbouring runs keep their word
            // gaps.
            sb.Append("<Run Text=\"").Append(Escape(collapsed)).Append("\"/>");
        }

        /// <summary>
        /// U+00A0 from &amp;nbsp; is not in the class and is kept.
        /// </summary>
        private static string Collapse(string text) => Regex.Replace(text, @"[ \t\r\n\f]+", " ");

        #endregion

        #region Attributes

        /// <summary>
        /// XAML attributes from the element's style attribute and its HTML presentation
        /// attributes (align, color, size, bgcolor).
        /// </summary>
        private static string StyleOf(Node node, bool inline = false, bool paragraph = false, Dictionary<string, string> defaults = null)
        {
            // Defaults come first, then the style attribute, then the HTML attributes, and later
            // writes win. style="text-align:left" align="center" gives Center.
            var props = defaults == null ? new Dictionary<string, string>() : new Dictionary<string, string>(defaults);

            var style = node.Attr("style");
            if (!string.IsNullOrEmpty(style))
            {
                foreach (var declaration in style.Split(';'))
                {
                    var colon = declaration.IndexOf(':');
                    if (colon < 0)
                        continue;
                    var name = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                    // Values are compared as written, so "BOLD" matches nothing.
                    var value = declaration.Substring(colon + 1).Trim();
                    switch (name)
                    {
                        case "color":
                            SetColor(props, "Foreground", value);
                            break;
                        case "background-color":
                        case "background":
                            SetColor(props, "Background", value);
                            break;
                        case "font-size":
                            var size = ParseLength(value);
                            if (size > 0)
                                props["FontSize"] = size.ToString(CultureInfo.InvariantCulture);
                            break;
                        case "font-weight":
                            // Numeric weights of 600 and above count as bold. Lower numbers leave
                            // the weight unchanged.
                            if (value == "bold" || value == "bolder" || (int.TryParse(value, out var weight) && weight >= 600))
                                props["FontWeight"] = "Bold";
                            else if (value == "normal")
                                props["FontWeight"] = "Normal";
                            break;
                        case "font-style":
                            if (value == "italic" || value == "normal")
                                props["FontStyle"] = value == "italic" ? "Italic" : "Normal";
                            break;
                        case "text-decoration":
                        case "text-decoration-line":
                            // When both are given, underline wins over line-through.
                            if (value.Contains("underline"))
                                props["TextDecorations"] = "Underline";
                            else if (value.Contains("line-through"))
                                props["TextDecorations"] = "Strikethrough";
                            break;
                        case "text-align":
                            SetAlignment(props, value);
                            break;
                    }
                }
            }

            var color = node.Attr("color");
            // color is read only on font, while bgcolor is read on any element.
            if (color != null && node.Tag == "font")
                SetColor(props, "Foreground", color);
            var bgColor = node.Attr("bgcolor");
            if (bgColor != null)
                SetColor(props, "Background", bgColor);
            if (node.Tag == "font" && int.TryParse(node.Attr("size")?.Trim(), out var fontSize))
                props["FontSize"] = FontTagSizes[Math.Clamp(fontSize, 1, 7) - 1].ToString(CultureInfo.InvariantCulture);
            var align = node.Attr("align");
            if (align != null)
                SetAlignment(props, align);

            // Inline elements have no TextAlignment, and of the blocks only Paragraph has
            // TextDecorations.
            if (inline)
                props.Remove("TextAlignment");
            else if (!paragraph)
                props.Remove("TextDecorations");

            // Attributes come out in the order they were first set, each value escaped.
            return string.Concat(props.Select(p => $" {p.Key}=\"{Escape(p.Value)}\""));
        }

        private static void SetAlignment(Dictionary<string, string> props, string value)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "left": props["TextAlignment"] = "Left"; break;
                case "center": props["TextAlignment"] = "Center"; break;
                case "right": props["TextAlignment"] = "Right"; break;
                case "justify": props["TextAlignment"] = "Justify"; break;
            }
        }

        /// <summary>
        /// Accepts #rgb, #rrggbb, rgb(r, g, b) and colour names; anything else is ignored, so a
        /// bad value never makes the XAML unreadable.
        /// </summary>
        private static void SetColor(Dictionary<string, string> props, string property, string value)
        {
            value = value.Trim();
            var rgb = Regex.Match(value, @"^rgba?\(\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(\d{1,3})\s*(?:,[^)]*)?\)$", RegexOptions.IgnoreCase);
            if (rgb.Success)
            {
                // Components above 255 are capped, e.g. rgb(300,0,0) gives #FF0000. Any alpha part
                // is ignored.
                var parts = Enumerable.Range(1, 3).Select(i => Math.Min(255, int.Parse(rgb.Groups[i].Value, CultureInfo.InvariantCulture)));
                props[property] = "#" + string.Concat(parts.Select(p => p.ToString("X2", CultureInfo.InvariantCulture)));
            }
            else if (Regex.IsMatch(value, @"^#([0-9a-fA-F]{3}|[0-9a-fA-F]{6}|[0-9a-fA-F]{8})$"))
            {
                // Three digits are doubled, e.g. #abc gives #aabbcc. Six and eight digits pass
                // unchanged.
                props[property] = value.Length == 4
                    ? "#" + string.Concat(value.Skip(1).Select(c => new string(c, 2)))
                    : value;
            }
            else if (Regex.IsMatch(value, @"^[a-zA-Z]+$") && !value.Equals("inherit", StringComparison.OrdinalIgnoreCase)
                     && !value.Equals("initial", StringComparison.OrdinalIgnoreCase) && !value.Equals("currentcolor", StringComparison.OrdinalIgnoreCase))
            {
                // inherit, initial and currentcolor are skipped; other names are passed as
                // written.
                props[property] = value;
            }
        }

        /// <summary>
        /// A CSS length in device-independent pixels: px as is, pt at 96/72; other units give 0.
        /// </summary>
        private static double ParseLength(string value)
        {
            // "12px" and "12" give 12, "9pt" gives 12, and "1.5em" gives 0.
            var m = Regex.Match(value.Trim(), @"^(\d+(?:\.\d+)?)\s*(px|pt)?$", RegexOptions.IgnoreCase);
            if (!m.Success)
                return 0;
            var number = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            // Points are rounded to two places, e.g. 10pt gives 13.33.
            return m.Groups[2].Value.Equals("pt", StringComparison.OrdinalIgnoreCase) ? Math.Round(number * 96 / 72, 2) : number;
        }

        private static string Escape(string text)
        {
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    // Line ends inside attribute values would be read back as spaces.
                    case '\n': sb.Append("&#10;"); break;
                    // Dropping "\r" makes "\r\n" a single "&#10;".
                    case '\r': break;
                    case '{':
                        // "{" at the start of an attribute would be read as a markup extension.
                        sb.Append(sb.Length == 0 ? "{}{" : "{");
                        break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
