/*
 * Describes a text span by start and length, paired with a color hex string.
 */
namespace DalnoDex.Core.Models {
    public class TextHighlightInfo {
        public int Start { get; set; }
        public int Length { get; set; }
        public string ColorHex { get; set; }
    }
}
