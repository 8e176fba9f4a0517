using System.Linq;
using System.Xml.Linq;
using DalnoDex.Common.Utils;
using Xunit;

namespace DalnoDex.Tests.Common
{
    /// <summary>
    /// Exam HTML goes through XamlUtil.ConvertFromHTML into the FlowDocument XAML the controls
    /// load with XamlReader.
    /// </summary>
    public class HtmlContentTests
    {
        private static readonly XNamespace Wpf = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        [Fact]
        public void FormattingBreaksRubyAndBareAmpersandsBecomeFlowDocumentInlines()
        {
            // The bare & is not valid XML, yet it must come back as plain text in the first Run.
            var xaml = XamlUtil.ConvertFromHTML("A & B<br/><b>太字</b> <span style=\"color:#f00\">赤</span><ruby>解答<rt>かいとう</rt></ruby>");

            // Parsing as XML fails unless the converter's output is well-formed.
            var doc = XElement.Parse(xaml);
            Assert.Equal(Wpf + "FlowDocument", doc.Name);
            var paragraph = Assert.Single(doc.Elements());
            Assert.Equal(Wpf + "Paragraph", paragraph.Name);
            var inlines = paragraph.Elements().Select(e => e.Name.LocalName).ToArray();
            // The space between </b> and <span> gives the second Run, and the ruby becomes an
            // InlineUIContainer holding two TextBlocks.
            Assert.Equal(new[] { "Run", "LineBreak", "Bold", "Run", "Span", "InlineUIContainer" }, inlines);
            Assert.Equal("A & B", paragraph.Element(Wpf + "Run")!.Attribute("Text")!.Value);
            // The #f00 shorthand comes back expanded to six hex digits.
            Assert.Equal("#ff0000", paragraph.Element(Wpf + "Span")!.Attribute("Foreground")!.Value);
            var ruby = paragraph.Descendants(Wpf + "TextBlock").Select(t => t.Attribute("Text")!.Value);
            // The reading comes first and the base text second.
            Assert.Equal(new[] { "かいとう", "解答" }, ruby);
        }

        [Fact]
        public void BlocksNestAsXamlAllowsAndBrokenMarkupStillLoads()
        {
            // The <p>, <li>, <td> and <i> are never closed, and the second cell is empty.
            var xaml = XamlUtil.ConvertFromHTML("前文<p align=\"center\">段落<ul><li>一<li>二</ul><table border=\"1\"><tr><td>x<td></table><i>閉じない");

            var blocks = XElement.Parse(xaml).Elements().Select(e => e.Name.LocalName).ToArray();
            // The list and table inside the unclosed <p> make it a Section.
            Assert.Equal(new[] { "Paragraph", "Section" }, blocks);
            var section = XElement.Parse(xaml).Elements().Last();
            // align="center" on the unclosed <p> carries over to the Section.
            Assert.Equal("Center", section.Attribute("TextAlignment")!.Value);
            Assert.Equal(2, section.Descendants(Wpf + "ListItem").Count());
            var cells = section.Descendants(Wpf + "TableCell").ToList();
            Assert.Equal(2, cells.Count);
            // A TableCell holds only blocks, so even the empty cell needs a Paragraph.
            Assert.All(cells, c => Assert.NotEmpty(c.Elements(Wpf + "Paragraph")));
            Assert.Single(section.Descendants(Wpf + "Italic"));
        }
    }
}
