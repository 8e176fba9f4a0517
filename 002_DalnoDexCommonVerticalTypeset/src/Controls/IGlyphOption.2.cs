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
}
