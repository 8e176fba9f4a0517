/*
 * Holds what a multi-tab guide window is opened with: settings, titles, brushes, the comment flag,
 * per-tab memo contexts and the view and scroll state to restore. CreateMemoContexts builds the
 * memo dictionary from the entries of GuideSetting.MultiList, and the remaining dictionaries carry
 * saved positions for tabs.
 */
using DalnoDex.Common.Controls;
using DalnoDex.Common.Utils;
using DalnoDex.Core.Models.Setting;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DalnoDex.Common.Models
{
    /// <summary>
    /// Saved horizontal and vertical offsets of one tab's content, stored in ContentScrollStates.
    /// </summary>
    public class GuideContentScrollState
    {
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
    }

    public class GuideMultiContext
    {
        public GuideSetting GuideSetting { get; set; } = null!;

        public string Title { get; set; } = null!;

        public string HeaderTitle { get; set; } = null!;

        public Brush FrameBrush { get; set; } = null!;

        public Brush ButtonBrush { get; set; } = null!;

        public Brush TabBrush { get; set; } = null!;

        public bool IsForComment { get; set; }

        /// <summary>
        /// Starts null; CreateMemoContexts builds the value to assign here.
        /// </summary>
        public Dictionary<int, ZoomMemoContext> MemoContexts { get; set; } = null!;

        /// <summary>
        /// Keys are the positions of the MultiList entries, 0 to n-1: three entries give keys 0, 1
        /// and 2. Each entry is given the same inkDataMap and textPathDataMap arguments and a label
        /// from MemoLabelGenerator built from that entry's items, the comment flag, questionOrder
        /// and the index.
        /// </summary>
        public static Dictionary<int, ZoomMemoContext> CreateMemoContexts(
            GuideSetting guideSetting,
            Dictionary<string, byte[]> inkDataMap,
            Dictionary<string, byte[]> textPathDataMap,
            bool isForComment,
            int questionOrder)
        {
            var result = new Dictionary<int, ZoomMemoContext>();
            // A null guideSetting or a null MultiList yields an empty dictionary instead of an
            // exception.
            if (guideSetting?.MultiList != null)
            {
                for (var i = 0; i < guideSetting.MultiList.Count(); i++)
                {
                    var item = guideSetting.MultiList.ElementAt(i);
                    result[i] = new ZoomMemoContext()
                    {
                        InkDataMap = inkDataMap,
                        TextPathDataMap = textPathDataMap,
                        MemoLabel = MemoLabelGenerator.Generate(item.Items, isForComment, questionOrder, i),
                    };
                }
            }
            return result;
        }

        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// Initialized empty, unlike the null! properties, so lookups work without the creator
        /// assigning it.
        /// </summary>
        public Dictionary<int, ZoomViewState> ZoomViewStates { get; set; } = new Dictionary<int, ZoomViewState>();

        /// <summary>各タブのスクロール位置（TabIndex→位置）</summary>
        public Dictionary<int, GuideContentScrollState> ContentScrollStates { get; set; } = new Dictionary<int, GuideContentScrollState>();

        /// <summary>タブヘッダーの水平スクロール位置</summary>
        public double TabScrollHorizontalOffset { get; set; }

        // 後方互換用（DetailViewModel の現在タブのキャッシュ展開に使用）
        public double ContentScrollHorizontalOffset { get; set; }
        public double ContentScrollVerticalOffset { get; set; }
    }
}
