// Stand-in for WaterTrans.TypeLoader (font tables, not served here): reads the face count of a font collection;
// vertical glyph forms are the glyphs themselves and proportional/half-width adjustments are zero.
using System.IO;

namespace WaterTrans.TypeLoader
{
    public class TypefaceInfo
    {
        public TypefaceInfo(Stream fontStream, int faceIndex)
        {
        }

        /// <summary>
        /// Number of faces in a font file: numFonts of a 'ttcf' collection header, 1 for a single font.
        /// </summary>
        public static int GetCollectionCount(Stream stream)
        {
            var header = new byte[12];
            int read = 0;
            while (read < header.Length)
            {
                int n = stream.Read(header, read, header.Length - read);
                if (n == 0) break;
                read += n;
            }
            if (read < header.Length || header[0] != 't' || header[1] != 't' || header[2] != 'c' || header[3] != 'f')
                return 1;
            // Big-endian uint32 after the tag and the version.
            return (header[8] << 24) | (header[9] << 16) | (header[10] << 8) | header[11];
        }

        public SingleGlyphConverter GetVerticalGlyphConverter() => new SingleGlyphConverter();

        public SingleGlyphConverter GetAdvancedVerticalGlyphConverter() => new SingleGlyphConverter();

        public SingleAdjustmentMetrics GetProportionalAdjustmentMetrics(bool gpos) => new SingleAdjustmentMetrics();

        public SingleAdjustmentMetrics GetHalfAdjustmentMetrics(bool gpos) => new SingleAdjustmentMetrics();
    }

    public class SingleGlyphConverter
    {
        public ushort Convert(ushort glyphIndex) => glyphIndex;
    }

    public class SingleAdjustmentMetrics
    {
        public PositionInfo GetAdjustment(ushort glyphIndex) => new PositionInfo();
    }

    /// <summary>
    /// A glyph's position adjustment in em units.
    /// </summary>
    public struct PositionInfo
    {
        public double XAdvance;
        public double YAdvance;
        public double YPlacement;
    }
}
