/*
 * Implements a text-editing control with a character counter, find and replace, colored highlight
 * ranges, a placeholder, clipboard buttons and a drag handle for resizing. The view model holds
 * settings, search matches and the highlight list. Highlights are drawn as adorners over the
 * TextBox, one rectangle per visible display line. Text edits shift highlight offsets, rerun the
 * search and queue one adorner redraw at Render priority. The text is also pushed to the bound
 * Logic object, and that object's highlights are reloaded each time the control becomes visible.
 */
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Models;
using DalnoDex.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Models.Setting;

namespace DalnoDex.Common.Controls
{
    public partial class ModernTextArea
    {
        /// <summary>
        /// The bound logic object is read when the control becomes visible, to take its highlight
        /// list, and written on every text change, to receive the memo text.
        /// </summary>
        public static readonly DependencyProperty LogicProperty =
            DependencyProperty.Register(
                "Logic",
                typeof(IExaminationLogic),
                typeof(ModernTextArea),
                new PropertyMetadata(null));

        public IExaminationLogic Logic
        {
            get { return (IExaminationLogic)GetValue(LogicProperty); }
            set
            {
                SetValue(LogicProperty, value);
            }
        }

        /// <summary>
        /// Setting this re-runs ApplySettingsUI, so toolbar visibility always follows the latest
        /// flags.
        /// </summary>
        public ModernTextAreaSetting SettingInfo
        {
            get => _vm.Settings;
            set
            {
                _vm.Settings = value;
                ApplySettingsUI();
            }
        }
        /// <summary>
        /// Write-only: changes the counting limit, then refreshes the "count / limit" label
        /// straight away.
        /// </summary>
        public int SetTextLimit
        {
            set
            {
                MainTextBox.TextCountingLimit = value;
                SetCharCount();
            }
        }
        /// <summary>
        /// The placeholder adorner is created on first assignment; until then the getter returns
        /// null and UpdatePlaceholderVisibility does nothing.
        /// </summary>
        public string PlaceholderText
        {
            get => _placeholderAdorner?.Text;
            set
            {
                if (_placeholderAdorner == null) _placeholderAdorner = new PlaceHolderAdorner(MainTextBox);
                _placeholderAdorner.Text = value;
                UpdatePlaceholderVisibility();
            }
        }
        public TextBox GetTextBox => MainTextBox;
        public TextCountingMode TextCountingMode { set => MainTextBox.TextCountingMode = value; }

        /// <summary>
        /// Only true has an effect: it clears the fixed height so the box fills its container.
        /// </summary>
        public bool IsStretchMode
        {
            set
            {
                if (value)
                {
                    MainTextBox.Height = double.NaN;
                    MainTextBox.VerticalAlignment = VerticalAlignment.Stretch;
                }
            }
        }

        private readonly ModernTextAreaViewModel _vm = new ModernTextAreaViewModel();
        /// <summary>
        /// Semi-transparent gold (alpha 100 of 255), used only for the current search match.
        /// </summary>
        private readonly Brush _searchHighlight = new SolidColorBrush(Color.FromArgb(100, 255, 215, 0));
        /// <summary>
        /// Maps highlight color strings to frozen brushes, so each distinct color is parsed once.
        /// </summary>
        private readonly Dictionary<string, Brush> _brushCache = new Dictionary<string, Brush>();
        /// <summary>
        /// Text as of the last TextChanged; NarrowChange compares against it, and ReplaceAll_Click
        /// sets it ahead of time.
        /// </summary>
        private string _previousText = "";

        public ModernTextArea()
        {
            InitializeComponent();
            DataContext = _vm;

            // TextChanged is subscribed here in code, so it runs after InitializeComponent has
            // created MainTextBox.
            GetTextBox.TextChanged += MainTextBox_TextChanged;
            GetTextBox.SetDefaultSetting();
            GetTextBox.SetModernStyle();
            // ScrollChanged is a routed event raised by the TextBox's inner ScrollViewer, so
            // AddHandler is required. Any scroll then redraws highlights for the new visible
            // range.
            GetTextBox.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
            IsVisibleChanged += OnIsVisibleChanged;
            Unloaded += OnUnloaded;
            this.Loaded += OnLoaded;
            // Fills the counter label before any text arrives, e.g. "0 / 0 文字" while no limit has
            // been set.
            SetCharCount();
        }

        private void ApplySettingsUI()
        {
            SearchToolbarBtn.Visibility = _vm.Judge(ModernTextAreaSetting.ShowSearch) ? Visibility.Visible : Visibility.Collapsed;
            ReplaceToolbarBtn.Visibility = _vm.Judge(ModernTextAreaSetting.ShowReplace) ? Visibility.Visible : Visibility.Collapsed;
            // The separator between the search and replace buttons shows only when both are
            // enabled.
            SeparateSearches.Visibility = _vm.Judge(ModernTextAreaSetting.ShowSearch) && _vm.Judge(ModernTextAreaSetting.ShowReplace) ? Visibility.Visible : Visibility.Collapsed;

            CountLength.Visibility = _vm.Judge(ModernTextAreaSetting.ShowCharCount) ? Visibility.Visible : Visibility.Collapsed;

            // One flag controls all three clipboard buttons together.
            var visContextVisible = _vm.Judge(ModernTextAreaSetting.ShowCoping) ? Visibility.Visible : Visibility.Collapsed;
            CopyButton.Visibility = visContextVisible;
            CutButton.Visibility = visContextVisible;
            PasteButton.Visibility = visContextVisible;

            ResizePicker.Visibility =
                _vm.Judge(ModernTextAreaSetting.CanResize) ? Visibility.Visible : Visibility.Collapsed;

            var visColorVisible = _vm.Judge(ModernTextAreaSetting.ShowColors) ? Visibility.Visible : Visibility.Collapsed;
            ColorBlueButton.Visibility = visColorVisible;
            ColorRedButton.Visibility = visColorVisible;
            ColorOrangeButton.Visibility = visColorVisible;
            ColorClearButton.Visibility = visColorVisible;
            SeparateColors.Visibility = visColorVisible;

        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Focus returns only when the box is unfocused and a selection exists. Without that,
            // the selection can drop out of view while scrolling.
            RestoreSelectionFocus();
            // Uses 0 so every highlight adorner is rebuilt for the new viewport.
            UpdateHighlightAdorner(0);
        }
        private void RestoreSelectionFocus()
        {
            if (MainTextBox.IsFocused || MainTextBox.SelectionLength == 0) return;
            // アドナーのクリック判定を邪魔しない程度にフォーカスのみ戻す
            MainTextBox.Focus();
        }
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding removes all adorners, and showing rebuilds them, so no stale rectangles stay
            // on a hidden tab.
            if ((bool)e.NewValue)
            {
                // 表示時にキャッシュを再読み込み
                if (Logic != null) _vm.CustomHighlights = Logic.TextHighlightInfos;
                UpdateHighlightAdorner(0);
            }
            else
            {
                ClearAllAdorners();
            }
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // One-shot: the adorner layer may not exist before the first load, so the placeholder
            // is placed here.
            this.Loaded -= OnLoaded;
            UpdatePlaceholderVisibility();
        }
        /// <summary>
        /// Detaches the scroll and visibility handlers and arms OnReloaded. If the control is
        /// loaded again, the handlers come back without being doubled.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            GetTextBox.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
            this.IsVisibleChanged -= OnIsVisibleChanged;
            this.Unloaded -= OnUnloaded;
            this.Loaded += OnReloaded;
            ClearAllAdorners();
        }
        private void OnReloaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnReloaded;
            GetTextBox.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
            this.IsVisibleChanged += OnIsVisibleChanged;
            this.Unloaded += OnUnloaded;
            // Drops the cached layer, because after a reload the TextBox may belong to a different
            // adorner layer.
            _adornerLayer = null;
            UpdateHighlightAdorner(0);
        }
        /// <summary>
        /// 検索ボックスのテキスト変更イベント
        /// </summary>
        private void SearchInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            _vm.PerformSearch(GetTextBox.Text, SearchInput.Text);
            // A new search term always selects the first match, or none when nothing matches.
            _vm.CurrentMatchIndex = _vm.MatchIndices.Count > 0 ? 0 : -1;
            ApplyMatch();
        }
        /// <summary>
        /// メインテキストボックスのテキスト変更イベント
        /// </summary>
        private void MainTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips the offset shift when the text already equals _previousText. ReplaceAll_Click
            // relies on this: it adjusts highlights itself before assigning Text.
            if (MainTextBox.Text != _previousText)
            {
                foreach (var change in e.Changes)
                {
                    int offset = change.Offset, added = change.AddedLength, removed = change.RemovedLength;
                    NarrowChange(_previousText, MainTextBox.Text, ref offset, ref added, ref removed);
                    _vm.AdjustHighlights(offset, added, removed);
                }
            }
            _previousText = MainTextBox.Text;
            if (Logic != null) Logic.ExamMemoData = MainTextBox.Text;
            // The search is rerun on every edit, so match indices always describe the current
            // text.
            SetCharCount(); _vm.PerformSearch(GetTextBox.Text, SearchInput.Text);

            int changedFrom = 0;
            // The redraw starts at the earliest changed offset among all changes.
            if (e.Changes.Count > 0) changedFrom = e.Changes.Min(c => c.Offset);
            QueueHighlightAdornerUpdate(changedFrom);
            UpdatePlaceholderVisibility();
        }

        /// <summary>
        /// TextBox.TextChanged の 1 change == 直前 TextChanged 文字列→新文字列の差分。
        /// 共通の前接頭辞／後接頭辞を除くことで、再計算幅（前後の文）を最小化する。
        /// </summary>
        private static void NarrowChange(string before, string after, ref int offset, ref int added, ref int removed)
        {
            if (before == null || after == null) return;
            if (offset < 0 || offset + removed > before.Length || offset + added > after.Length) return;
            int pre = 0;
            while (pre < removed && pre < added && before[offset + pre] == after[offset + pre]) pre++;
            offset += pre; removed -= pre; added -= pre;
            int suf = 0;
            while (suf < removed && suf < added && before[offset + removed - 1 - suf] == after[offset + added - 1 - suf]) suf++;
            removed -= suf; added -= suf;
        }

        private void QueueHighlightAdornerUpdate(int changedFrom)
        {
            // Coalesces edits made before the next Render pass. Example: edits at 40 then 12 give
            // one redraw from 12.
            if (_highlightUpdateQueued)
            {
                // 進行中の合成で終端クランプを伴う要素を更新している可能性があるため
                // 即時実行せず、変更位置だけをキューに積んで Render 優先度で 1 回だけ再計算する。
                _queuedChangedFrom = Math.Min(_queuedChangedFrom, changedFrom);
                return;
            }

            _highlightUpdateQueued = true;
            _queuedChangedFrom = changedFrom;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                // The flag is cleared before drawing, so edits made during the redraw can queue a
                // new pass.
                _highlightUpdateQueued = false;
                UpdateHighlightAdorner(_queuedChangedFrom);
            }));
        }

        private void SetCharCount()
        {
            CharCountText.Text =
                $"{CountBody(GetTextBox.Text):N0} / {MainTextBox.TextCountingLimit:N0} 文字";
        }

        /// <summary>
        /// 文章の「本文」の長さを数える。
        /// 設問文・本文には改行が含まれるが、改行は文字数に数えない。
        /// </summary>
        private static int CountBody(string text)
        {
            // Strips CR and LF before counting: "ab\r\ncd" counts as 4.
            return Regex.Replace(text ?? "", @"[\r\n]", "").Length;
        }

        /// <summary>
        /// 現在のマッチ位置にスクロールUIの更新
        /// </summary>
        private void ApplyMatch()
        {
            if (_vm.HasMatches && _vm.CurrentMatchIndex != -1)
            {
                // Assumes CurrentMatchIndex is within MatchIndices, which the HasMatches check and
                // the callers' index updates are expected to guarantee.
                int index = _vm.MatchIndices[_vm.CurrentMatchIndex];
                // スクロール調整
                int lineIndex = GetTextBox.GetLineIndexFromCharacterIndex(index);
                GetTextBox.ScrollToLine(Math.Max(0, lineIndex - 2));
            }
            UpdateHighlightAdorner();
            UpdateSearchUI();
        }

        // --- UI操作 ---
        private void FindNext_Click(object sender, RoutedEventArgs e)
        { _vm.MoveNext(); ApplyMatch(); }
        private void FindPrev_Click(object sender, RoutedEventArgs e)
        { _vm.MovePrevious(); ApplyMatch(); }
        /// <summary>
        /// Selects the stored match range and compares it ignoring case, so text changed since the
        /// search is not replaced.
        /// </summary>
        private void ReplaceSingle_Click(object sender, RoutedEventArgs e)
        {
            if (_vm.CurrentMatchIndex == -1) return;
            string search = SearchInput.Text;
            int idx = _vm.MatchIndices[_vm.CurrentMatchIndex];
            GetTextBox.Select(idx, search.Length);
            if (GetTextBox.SelectedText.Equals(search, StringComparison.OrdinalIgnoreCase))
            {
                int start = GetTextBox.SelectionStart;
                GetTextBox.SelectedText = ReplaceInput.Text;
                // 置換後に再検索して次の移動先へ
                _vm.PerformSearch(GetTextBox.Text, SearchInput.Text);
                // The next target is the first match at or after the end of the inserted text,
                // wrapping to the first match if none follows.
                _vm.CurrentMatchIndex = _vm.MatchIndices.FindIndex(matchIdx => matchIdx >= start + ReplaceInput.Text.Length);
                if (_vm.CurrentMatchIndex == -1 && _vm.HasMatches) _vm.CurrentMatchIndex = 0;
                ApplyMatch();
            }
        }
        private void ReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            string search = SearchInput.Text;
            string replace = ReplaceInput.Text;

            // 置換に合わせてハイライトのオフセットを後ろから順に補正
            string result = _vm.ExecuteReplaceAll(GetTextBox.Text, search, replace);
            // Offsets are shifted from the last match back to the first, so earlier replacements
            // never move positions that are still to be processed.
            foreach (var idx in _vm.MatchIndices.AsEnumerable().Reverse())
                _vm.AdjustHighlights(idx, replace.Length, search.Length);
            // Set before assigning Text, so MainTextBox_TextChanged does not shift highlights a
            // second time.
            _previousText = result;

            GetTextBox.Text = result;
            _vm.Messenger.Raise(new Livet.Messaging.InformationMessage("すべての置換が完了しました。", "完了", "CompleteMessage"));
        }
        /// <summary>
        /// Opens the search-only view when the panel is closed or showing replace; if search-only
        /// is already open, the click closes it.
        /// </summary>
        private void Search_Click(object sender, RoutedEventArgs e)
        { TogglePanel(ReplaceRow.Visibility == Visibility.Visible || (SearchReplacePanel.Visibility == Visibility.Collapsed), false); }
        /// <summary>
        /// Mirrors Search_Click: shows replace unless the replace row is already open, in which
        /// case it closes the panel.
        /// </summary>
        private void Replace_Click(object sender, RoutedEventArgs e)
        { TogglePanel(ReplaceRow.Visibility == Visibility.Collapsed || (SearchReplacePanel.Visibility == Visibility.Collapsed), true); }
        private void TogglePanel(bool show, bool isReplace)
        {
            if (show) ShowSearchPanel(isReplace); else ClosePanel_Click(null, null);
        }
        private void ClosePanel_Click(object sender, RoutedEventArgs e)
        { SearchReplacePanel.Visibility = Visibility.Collapsed; PanelSeparator.Visibility = Visibility.Collapsed; GetTextBox.Focus(); }
        /// <summary>
        /// 検索パネルを表示
        /// </summary>
        /// <param name="showReplace">置換も表示するかどうか</param>
        private void ShowSearchPanel(bool showReplace)
        {
            SearchReplacePanel.Visibility = Visibility.Visible;
            PanelSeparator.Visibility = Visibility.Visible;
            ReplaceRow.Visibility = showReplace ? Visibility.Visible : Visibility.Collapsed;
            // Light-blue brush marking which toolbar button matches the open panel mode.
            var activeBg = new SolidColorBrush(Color.FromRgb(0xE1, 0xF5, 0xFE));
            SearchToolbarBtn.Background = showReplace ? Brushes.Transparent : activeBg;
            ReplaceToolbarBtn.Background = showReplace ? activeBg : Brushes.Transparent;
            SearchInput.Focus();
        }

        // --- ハイライト機能 ---
        /// <summary>
        /// ハイライトを付ける
        /// </summary>
        private void Highlighter_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(MainTextBox.SelectedText)) return;
            var btn = sender as Button;
            if (btn?.Background is SolidColorBrush brush)
            {
                var color = brush.Color;
                // Takes the button's RGB and prefixes alpha 0x3C in #AARRGGBB form, e.g. red
                // (255,0,0) becomes "#3CFF0000", so highlights stay translucent.
                string hex = $"#3C{color.R:X2}{color.G:X2}{color.B:X2}";
                _vm.ReplaceHighlight(MainTextBox.SelectionStart, MainTextBox.SelectionLength, hex);
                UpdateHighlightAdorner();
            }
        }
        /// <summary>
        /// ハイライトをクリアする
        /// </summary>
        private void ClearHighlighter_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection there is no range to clear.
            if (MainTextBox.SelectionLength == 0) return;

            _vm.ClearHighlightsInRange(MainTextBox.SelectionStart, MainTextBox.SelectionLength);
            UpdateHighlightAdorner();
        }

        private void UpdateHighlightAdorner(int changedFrom = 0)
        {
            // 表示前・タブ非表示中
            if (!IsVisible) return;

            if (_adornerLayer == null) _adornerLayer = AdornerLayer.GetAdornerLayer(MainTextBox);
            if (_adornerLayer == null) return;

            // Removes only the adorners not ending before changedFrom; search adorners have no
            // owner and are always removed.
            ClearAllAdorners(changedFrom);

            GetVisibleRange(out int vStart, out int vEnd);

            foreach (var hi in _vm.CustomHighlights)
            {
                // EndsBefore: 変更位置より前で終わりこのループで生成されなかったハイライトは既存を残す
                if (EndsBefore(hi, changedFrom))
                    continue;
                AddHighlightToAdorner(hi.Start, hi.Length, GetHighlightBrush(hi.ColorHex), vStart, vEnd, hi);
            }
            // 2. 検索一致箇所（現在選択中のアイテムのみを表示）
            if (_vm.CurrentMatchIndex != -1 && _vm.MatchIndices.Count > _vm.CurrentMatchIndex)
            {
                // Only the current match is drawn, never every match.
                AddHighlightToAdorner(_vm.MatchIndices[_vm.CurrentMatchIndex], SearchInput.Text.Length, _searchHighlight, vStart, vEnd);
            }
        }

        /// <summary>
        /// Falls back to the whole text when the viewport is not yet measured or hit testing fails.
        /// Otherwise the range runs from the top-left to the bottom-right character.
        /// </summary>
        private void GetVisibleRange(out int start, out int end)
        {
            start = 0;
            end = MainTextBox.Text.Length;
            double viewportWidth = MainTextBox.ViewportWidth;
            double viewportHeight = MainTextBox.ViewportHeight;
            if (viewportWidth <= 0 || viewportHeight <= 0) return;

            int first = MainTextBox.GetCharacterIndexFromPoint(new Point(0, 0), snapToText: true);
            int last = MainTextBox.GetCharacterIndexFromPoint(
                new Point(viewportWidth, viewportHeight), snapToText: true);
            if (first < 0 || last < 0 || last < first) return;

            start = first;
            // Plus one because "last" is an index and the end is exclusive.
            end = Math.Min(last + 1, MainTextBox.Text.Length);
        }

        private void AddHighlightToAdorner(int start, int length, Brush brush, int visibleStart, int visibleEnd, TextHighlightInfo owner = null)
        {
            // 範囲外・長さが0以下
            if (start + length > MainTextBox.Text.Length || length <= 0) return;
            // Clipped to the viewport, so offscreen parts of long highlights create no adorners.
            int safeEnd = Math.Min(start + length, visibleEnd);
            int pos = Math.Max(start, visibleStart);
            while (pos < safeEnd)
            {
                // Each loop pass covers one display line, so wrapped highlights get one rectangle
                // per line.
                int end = FindDisplayLineEnd(pos, safeEnd);
                // 折り返し幅を正確に算出するため、改行文字は含めない
                int visualEnd = TrimLineBreak(end);
                if (visualEnd > pos)
                {
                    Rect startRect = MainTextBox.GetRectFromCharacterIndex(pos);
                    // The trailing-edge rectangle of the last character gives its right edge, so
                    // the width spans the full final character.
                    Rect endRect = MainTextBox.GetRectFromCharacterIndex(visualEnd -
                        1, true);

                    if (IsValidRect(startRect) && IsValidRect(endRect))
                        {
                            double width = endRect.Left - startRect.Left;
                            if (width > 0)
                        {
                            Rect rect = new Rect(startRect.Left, startRect.Top, width, startRect.Height);
                            _adornerLayer.Add(new TextHighlightAdorner(MainTextBox, rect, brush, owner));
                        }
                    }
                }
                // Advances by the untrimmed end, so line-break characters are stepped over and
                // never drawn.
                pos = end;
            }
        }
        /// <summary>
        /// Binary search for the last index before "end" on pos's display line. It relies on line
        /// indices never decreasing as the index grows, and returns that index plus one.
        /// </summary>
        private int FindDisplayLineEnd(int pos, int end)
        {
            int lineIndex = MainTextBox.GetLineIndexFromCharacterIndex(pos);
            int low = pos;
            int high = end - 1;
            while (low < high)
            {
                // Rounds mid upward so that "low = mid" always makes progress and the loop ends.
                int mid = low + (high - low + 1) / 2;
                if (MainTextBox.GetLineIndexFromCharacterIndex(mid) == lineIndex)
                    low = mid;
                else
                    high = mid - 1;
            }
            return low + 1;
        }

        private static bool IsValidRect(Rect rect)
        {
            return rect != Rect.Empty
                   && !double.IsInfinity(rect.Left)
                   && !double.IsInfinity(rect.Top);
        }

        /// <summary>
        /// Removes one trailing LF and then one CR, so "\r\n", "\n" and "\r" endings are all
        /// excluded.
        /// </summary>
        private int TrimLineBreak(int end)
        {
            string text = MainTextBox.Text;
            if (end > text.Length)
                end = text.Length;
            if (end > 0 && text[end - 1] == '\n') end--;
            if (end > 0 && text[end - 1] == '\r') end--;
            return end;
        }

        private void UpdateSearchUI()
        {
            // Shows "current/total", e.g. "2/5"; shows nothing for an empty search box, or the
            // no-match text otherwise.
            MatchCountText.Text = _vm.HasMatches ? $"{_vm.CurrentMatchIndex + 1}/{_vm.MatchIndices.Count}" : (string.IsNullOrEmpty(SearchInput.Text) ? "" : "一致なし");
            BtnNext.IsEnabled = _vm.HasMatches;
            BtnPrev.IsEnabled = _vm.HasMatches;
        }

        /// <summary>
        /// 指定位置より後ろにぶら下がっているハイライトのみ削除
        /// </summary>
        private void ClearAllAdorners(int changedFrom = 0)
        {
            // The layer is looked up fresh rather than using _adornerLayer, so this also works
            // before the first draw and after a reload.
            var layer = AdornerLayer.GetAdornerLayer(MainTextBox);
            if (layer == null) return;
            var adorners = layer.GetAdorners(MainTextBox);
            if (adorners == null) return;
            // ToList: 走査中に Remove しても Enumerable を壊さないよう先に固める
            foreach (var h in adorners.OfType<TextHighlightAdorner>().ToList())
            {
                // Keeps only owned highlights that end before changedFrom; with the default 0
                // every highlight adorner is removed.
                if (EndsBefore(h.Owner, changedFrom)) continue;
                layer.Remove(h);
            }
        }

        private static bool EndsBefore(TextHighlightInfo hi, int pos)
        {
            // Strict comparison: a highlight with Start 3 and Length 4 ends at 7, so it counts as
            // before 10 but not before 7. A null owner is never before.
            return hi != null && hi.Start + hi.Length < pos;
        }

        private Brush GetHighlightBrush(string hex)
        {
            // An empty color gives a transparent brush, so a highlight with no color draws
            // invisibly.
            if (string.IsNullOrEmpty(hex)) return Brushes.Transparent;

            if (_brushCache.TryGetValue(hex, out var b)) return b;
            try
            {
                var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
                // A frozen brush cannot change, so it can be shared safely among all cached uses.
                brush.Freeze(); // 描画を軽くするために凍結
                _brushCache[hex] = brush;
                return brush;
            }
            catch { return Brushes.Transparent; }
        }
        private void Cut_Click(object sender, RoutedEventArgs e) => GetTextBox.AppCut();
        private void Copy_Click(object sender, RoutedEventArgs e) => GetTextBox.AppCopy();
        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            string clipText = InternalClipboardUtil.GetText();
            if (string.IsNullOrEmpty(clipText)) return;
            // A limit of 0 or less means pasting is not truncated.
            if (MainTextBox.TextCountingLimit > 0)
            {
                // The selected text will be replaced, so it is not counted. Example: limit 100,
                // body 90, selection 5, gives remaining 15, and a 20-character paste is cut to 15.
                int countWithoutSelection = CountBody(GetTextBox.Text)
                    - CountBody(GetTextBox.SelectedText);
                int remaining = MainTextBox.TextCountingLimit - countWithoutSelection;
                if (remaining <= 0) return;
                // Truncates by raw length, which counts line breaks even though CountBody does
                // not.
                if (clipText.Length > remaining) clipText = clipText.Substring(0, remaining);
            }
            int selectionStart = GetTextBox.SelectionStart;
            GetTextBox.SelectedText = clipText;
            // Puts the caret right after the pasted text, with no selection.
            GetTextBox.SelectionStart = selectionStart + clipText.Length;
            GetTextBox.SelectionLength = 0;
            GetTextBox.Focus();
        }
        #region 拡張用
        private AdornerLayer _adornerLayer;
        private PlaceHolderAdorner _placeholderAdorner;
        private bool _highlightUpdateQueued;
        private int _queuedChangedFrom;
        private bool _isResizing = false;
        private Point _lastPoint;

        private void ResizeHandle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps MouseMove events arriving even when the pointer leaves the
            // small handle during a drag.
            _isResizing = true;
            _lastPoint = e.GetPosition(this);
            ((UIElement)sender).CaptureMouse();
        }
        private void ResizeHandle_MouseMove(object sender, MouseEventArgs e)
        {
            if(!_isResizing) return;
            Point currentPoint = e.GetPosition(this);
            double delta = (currentPoint.Y - _lastPoint.Y);
            // The height changes by the vertical movement since the last event but never drops
            // below MinHeight.
            this.Height =Math.Max(this.MinHeight,this.ActualHeight+delta);
            _lastPoint = currentPoint;
        }
        private void ResizeHandle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isResizing = false;
            ((UIElement)sender).ReleaseMouseCapture();
        }
        /// <summary>
        /// Adds the placeholder only while the text is empty and checks first, so it is never added
        /// twice; otherwise it is removed.
        /// </summary>
        private void UpdatePlaceholderVisibility()
        {
            if (_placeholderAdorner == null) return;
            var layer = AdornerLayer.GetAdornerLayer(MainTextBox);
            if (layer == null) return;
            if (string.IsNullOrEmpty(MainTextBox.Text))
            {
                var adorners = layer.GetAdorners(MainTextBox);
                if (adorners == null || !adorners.Contains(_placeholderAdorner))
                    layer.Add(_placeholderAdorner);
            }
            else
            {
                layer.Remove(_placeholderAdorner);
            }
        }
        #endregion
    }
}
