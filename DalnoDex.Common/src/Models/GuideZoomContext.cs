/*
 * Describes how a zoomable guide window opens: the statements, titles, brushes, comment flag, memo
 * context and the zoom and scroll state to restore. ZoomViewState holds the saved scales and
 * offsets, and GuideZoomContext carries one of them in ViewState.
 */
using DalnoDex.Common.Controls;
using DalnoDex.Core.Models.Examination;
using System.Collections.Generic;
using System.Windows.Media;

namespace DalnoDex.Common.Models
{
    public class ZoomViewState
    {
        /// <summary>basePage のスケール（100 / 150 / 200 / null=自動fit）</summary>
        public int? BaseScale { get; set; }
        /// <summary>Scrollページ のスケール（100 / 150 / 200 / null=自動fit）</summary>
        public int? Scale { get; set; }
        /// <summary>
        /// Saved scroll offsets, restored together with the scales.
        /// </summary>
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
    }

    /// <summary>
    /// ガイドウインドウ初期化用パラメータクラス
    /// </summary>
    public class GuideZoomContext
    {
        public IEnumerable<Statement> Items { get; set; } = null!;

        public string Title { get; set; } = null!;

        public string HeaderTitle { get; set; } = null!;

        public Brush FrameBrush { get; set; } = null!;

        public Brush ButtonBrush { get; set; } = null!;

        public bool IsForComment { get; set; }

        /// <summary>
        /// Starts null, so the creator must assign it; ViewState instead starts as a fresh
        /// ZoomViewState with null scales and zero offsets.
        /// </summary>
        public ZoomMemoContext MemoContext { get; set; } = null!;

        /// <summary>ズーム倍率の復元</summary>
        public ZoomViewState ViewState { get; set; } = new();
    }
}
