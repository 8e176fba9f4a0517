/*
 * Splits one character range into per-line segments for drawing highlights. Each line is given as
 * a start and a length. A linear scan over the lines finds the lines that hold the range's start
 * and its exclusive end. The range is then clipped to each line in between, and empty
 * intersections are dropped.
 */
using System;
using System.Collections.Generic;

namespace DalnoDex.Common.Controls
{
    internal static class HighlightSegmentCalculator
    {
        internal struct LineInfo
        {
            public int Start;
            public int Length;
        }

        internal struct HighlightSegment
        {
            public int Start;
            public int Length;
        }

        /// <summary>
        /// ハイライト範囲と行情報から、各行のハイライトセグメント境界を計算する。
        /// TextBox や WPF に依存しない純粋関数。
        /// </summary>
        internal static List<HighlightSegment> Calculate(
            int start, int length, IReadOnlyList<LineInfo> lines)
        {
            var result = new List<HighlightSegment>();
            // Without lines the index lookup would return -1, so the empty list is returned here.
            if (lines.Count == 0)
                return result;

            var firstLineIndex = GetLineIndexFromCharacterIndex(start, lines);
            // The end is exclusive; if it falls exactly on a line end, the next line is included
            // but yields an empty segment that is skipped below.
            var lastLineIndex = GetLineIndexFromCharacterIndex(start + length, lines);

            for (var lineIdx = firstLineIndex; lineIdx <= lastLineIndex; lineIdx++)
            {
                var lineStart = lines[lineIdx].Start;
                var lineLength = lines[lineIdx].Length;
                var lineEnd = lineStart + lineLength;

                // Example: lines {0,5} and {5,5}, start 3, length 4 give segments {3,2} and {5,2}.
                var segStart = Math.Max(start, lineStart);
                var segEnd = Math.Min(start + length, lineEnd);

                if (segStart < segEnd)
                    result.Add(new HighlightSegment { Start = segStart, Length = segEnd - segStart });
            }

            return result;
        }

        private static int GetLineIndexFromCharacterIndex(int charIndex, IReadOnlyList<LineInfo> lines)
        {
            for (var i = 0; i < lines.Count; i++)
            {
                var lineEnd = lines[i].Start + lines[i].Length;
                // Returns the first line whose end lies past the index; an index beyond all lines
                // clamps to the last line.
                if (charIndex < lineEnd)
                    return i;
            }
            return lines.Count - 1;
        }
    }
}
