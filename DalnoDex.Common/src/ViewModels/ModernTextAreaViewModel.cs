/*
 * Backs a text area with find, replace and highlight support. PerformSearch fills a list of match
 * start positions, and MoveNext and MovePrevious step a current-match cursor through that list.
 * ExecuteReplaceAll edits text using those stored positions, so it must be run against the same
 * text and query the last search used. Highlight edits are passed to an ExamMemoService together
 * with the CustomHighlights list. Settings holds flag values that Judge tests.
 */
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Services.ExamMemo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalnoDex.Common.ViewModels
{
    public class ModernTextAreaViewModel : ViewModelBase
    {
        /// <summary>
        /// Flag set tested by Judge.
        /// </summary>
        private ModernTextAreaSetting _settings;

        // マーカー機能の実装
        private readonly ExamMemoService _examMemoService = new ExamMemoService();

        // 検索・置換用
        private List<int> _matchIndices = new List<int>();
        /// <summary>
        /// 「見つかった箇所の開始位置(Index)」のリスト
        /// </summary>
        public List<int> MatchIndices => _matchIndices;
        // 強調表示リスト
        private List<TextHighlightInfo> _customHighlights = new List<TextHighlightInfo>();

        /// <summary>
        /// 見つかった箇所があるか
        /// </summary>
        public bool HasMatches => _matchIndices.Count > 0;

        /// <summary>
        /// The setter compares by reference, so PropertyChanged fires only when a different list
        /// instance is assigned, not when the highlight methods below pass the current list to the
        /// service.
        /// </summary>
        public List<TextHighlightInfo> CustomHighlights
        {
            get => _customHighlights;
            set
            {
                if (_customHighlights == value) return;
                _customHighlights = value;
                RaisePropertyChanged(nameof(CustomHighlights));
            }
        }

        /// <summary>
        /// -1 means no match is selected; MoveNext from -1 goes to 0, and MovePrevious from -1 goes
        /// to the last match.
        /// </summary>
        private int _currentMatchIndex = -1;

        public int CurrentMatchIndex
        {
            get => _currentMatchIndex;
            set
            {
                if (_currentMatchIndex == value) return;
                _currentMatchIndex = value;
                RaisePropertyChanged(nameof(CurrentMatchIndex));
            }
        }

        public ModernTextAreaSetting Settings
        {
            get => _settings;
            set
            {
                if (_settings == value) return;
                _settings = value;
                RaisePropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// [検索実行] 命令塔
        /// </summary>
        public void PerformSearch(string text, string query)
        {
            // The old matches are cleared first, so an empty query leaves no matches and
            // HasMatches becomes false.
            _matchIndices.Clear();

            if (string.IsNullOrEmpty(query))
            {
                CurrentMatchIndex = -1;
                return;
            }

            // Matching is ordinal and ignores case, and each next search starts after the whole
            // previous match, so matches never overlap: for "aaaa" with query "aa" the indices are
            // 0 and 2, not 0, 1 and 2.
            int index = text.IndexOf(query, StringComparison.OrdinalIgnoreCase);
            while (index != -1)
            {
                _matchIndices.Add(index);
                index = text.IndexOf(query, index + query.Length, StringComparison.OrdinalIgnoreCase);
            }
        }

        public void MoveNext()
        {
            if (_matchIndices.Count == 0) return;
            // Wraps to the first match: with 3 matches, index 2 becomes (2 + 1) % 3 = 0.
            CurrentMatchIndex = (CurrentMatchIndex + 1) % _matchIndices.Count;
        }

        public void MovePrevious()
        {
            if (_matchIndices.Count == 0) return;
            // At the first match or with nothing selected, it wraps to the last match, index Count
            // - 1.
            CurrentMatchIndex = _currentMatchIndex <= 0 ? _matchIndices.Count - 1 : _currentMatchIndex - 1;
        }

        public string ExecuteReplaceAll(string currentText, string query, string replaceWith)
        {
            // Returns the input unchanged when there is no query or the last search found nothing.
            if (string.IsNullOrEmpty(query) || !HasMatches) return currentText;

            string modifiedText = currentText;
            // インデックスが後ろからずれないよう降順で処理
            foreach (var index in MatchIndices.AsEnumerable().Reverse())
            {
                // Working from the end keeps the earlier stored indices valid: "abab" with query
                // "ab" and replacement "x" has indices 0 and 2, giving "abx" and then "xx".
                modifiedText = modifiedText.Remove(index, query.Length).Insert(index, replaceWith);
            }
            return modifiedText;
        }

        public bool Judge(ModernTextAreaSetting setting)
        {
            // True only when every bit set in the argument is also set in Settings.
            return Settings.HasFlag(setting);
        }

        /// <summary>
        /// ハイライトを追加
        /// </summary>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="hex"></param>
        public void AddHighlight(int start, int length, string hex)
        {
            _examMemoService.AddHighlight(CustomHighlights, start, length, hex);
        }

        /// <summary>
        /// ハイライトを上書き
        /// </summary>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="hex"></param>
        public void ReplaceHighlight(int start, int length, string hex)
        {
            _examMemoService.ReplaceHighlight(CustomHighlights, start, length, hex);
        }

        /// <summary>
        /// 選択部分のハイライトをクリア
        /// </summary>
        /// <param name="selStart"></param>
        /// <param name="selLength"></param>
        public void ClearHighlightsInRange(int selStart, int selLength)
        {
            _examMemoService.ClearHighlightsInRange(CustomHighlights, selStart, selLength);
        }

        /// <summary>
        /// ハイライトを調整
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="addedLength"></param>
        /// <param name="removedLength"></param>
        public void AdjustHighlights(int offset, int addedLength, int removedLength)
        {
            _examMemoService.AdjustHighlights(CustomHighlights, offset, addedLength, removedLength);
        }
    }
}
