/*
 * Keeps a list of colored text ranges (start, length) in step with a memo's text. AdjustHighlights
 * shifts, trims or drops ranges after an edit; ClearHighlightsInRange cuts a selection out of
 * ranges; ReplaceHighlight clears a selection and then appends a new range. The list is changed in
 * place and is never sorted.
 */
using DalnoDex.Core.Models;
using System.Collections.Generic;

namespace DalnoDex.Core.Services.ExamMemo
{
    public class ExamMemoService
    {
        /// <summary>
        /// テキスト変更（オフセット、追加長さ、削除長さ）に合わせてハイライト情報を調整する
        /// </summary>
        public void AdjustHighlights(List<TextHighlightInfo> highlights, int offset, int addedLength, int removedLength)
        {
            // Worked example for the branches below: an edit at offset 2 that removes 3 and adds 1
            // gives removalEnd 5 and lengthDiff -2.
            int lengthDiff = addedLength - removedLength;
            int removalEnd = offset + removedLength;

            // Walks backwards so that RemoveAt never shifts an entry still to be visited.
            for (int i = highlights.Count - 1; i >= 0; i--)
            {
                var hlt = highlights[i];
                int hltEnd = hlt.Start + hlt.Length;

                // 変更オフセット位置より後の場所は、単にオフセット位置を長さの差分だけスライド
                if (hlt.Start >= removalEnd)
                {
                    // Example: Start 10 becomes 8. A pure insertion (removedLength 0) at a range's
                    // start also lands here, so it shifts the range instead of extending it.
                    hlt.Start += lengthDiff;
                }
                // 完全に削除範囲内に収まっている場合はハイライトを削除
                else if (hlt.Start >= offset && hltEnd <= removalEnd)
                {
                    highlights.RemoveAt(i);
                    continue;
                }
                // 削除範囲に開始位置が重なっている場合
                else if (hlt.Start >= offset && hlt.Start < removalEnd)
                {
                    int overlap = removalEnd - hlt.Start;
                    // Example: range 4..10 loses its overlapping character 4 and then starts right
                    // after the inserted text, giving Start 3, Length 5.
                    hlt.Start = offset + addedLength;
                    hlt.Length -= overlap;
                }
                // 削除範囲を完全に含んでいる場合
                else if (hlt.Start < offset && hltEnd > removalEnd)
                {
                    // Example: range 0..10 becomes Length 8; an insertion strictly inside a range
                    // also lands here and grows the range.
                    hlt.Length += lengthDiff;
                }
                // ハイライトの後端が削除範囲に重なっている場合
                else if (hlt.Start < offset && hltEnd > offset && hltEnd <= removalEnd)
                {
                    hlt.Length = offset - hlt.Start;
                }

                // Ranges ending at or before offset match no branch and stay unchanged, so typing
                // right after a range doesn't extend it.
                if (hlt.Length <= 0)
                {
                    highlights.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// ハイライトを追加する
        /// </summary>
        public void AddHighlight(List<TextHighlightInfo> highlights, int start, int length, string colorHex)
        {
            if (length <= 0) return;
            highlights.Add(new TextHighlightInfo
            {
                Start = start,
                Length = length,
                ColorHex = colorHex
            });
        }

        /// <summary>
        /// ハイライトを Replace（既存部分をクリアして新しい色を追加）する
        /// </summary>
        public void ReplaceHighlight(List<TextHighlightInfo> highlights, int start, int length, string colorHex)
        {
            if (length <= 0) return;

            ClearHighlightsInRange(highlights, start, length);
            AddHighlight(highlights, start, length, colorHex);
        }

        /// <summary>
        /// 指定範囲のハイライトをクリアする
        /// </summary>
        public void ClearHighlightsInRange(List<TextHighlightInfo> highlights, int selStart, int selLength)
        {
            if (selLength == 0) return;

            int selEnd = selStart + selLength;

            for (int i = highlights.Count - 1; i >= 0; i--)
            {
                var hlt = highlights[i];
                int hltEnd = hlt.Start + hlt.Length;

                if (hltEnd <= selStart || hlt.Start >= selEnd) continue;

                // 完全に範囲内なら削除
                if (hlt.Start >= selStart && hltEnd <= selEnd)
                {
                    highlights.RemoveAt(i);
                }
                // ハイライト範囲が選択範囲を包含する場合（割り）
                else if (hlt.Start < selStart && hltEnd > selEnd)
                {
                    // Example: range 0..10 cleared over 3..5 keeps 0..3 and appends 5..10; the new
                    // entry goes to the end of the list, past i, so this backward loop never
                    // revisits it.
                    AddHighlight(highlights, selEnd, hltEnd - selEnd, hlt.ColorHex);
                    hlt.Length = selStart - hlt.Start;
                }
                // ハイライトの後端が選択範囲に食い込んでいる場合
                else if (hltEnd > selStart && hltEnd <= selEnd)
                {
                    hlt.Length = selStart - hlt.Start;
                }
                // ハイライトの開始が選択範囲に食い込んでいる場合
                else if (hlt.Start >= selStart && hlt.Start < selEnd)
                {
                    hlt.Start = selEnd;
                    hlt.Length = hltEnd - selEnd;
                }
            }
        }
    }
}
