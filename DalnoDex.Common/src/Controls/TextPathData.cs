/*
 * Holds one piece of text with its position, font size and colour string.
 */
namespace DalnoDex.Common.Controls
{
    public class TextPathData
    {
        public string Text { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double FontSize { get; set; }
        public string Color { get; set; }
    }
}
