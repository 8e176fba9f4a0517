/*
 * Carries the settings a guide window is opened with: the statements to show, titles, brushes, a
 * comment flag and the scroll offsets to restore.
 */
using DalnoDex.Core.Models.Examination;
using System.Collections.Generic;
using System.Windows.Media;

namespace DalnoDex.Common.Models
{
    /// <summary>
    /// ガイドウインドウ初期化用パラメータクラス
    /// </summary>
    public class GuideContext
    {
        /// <summary>
        /// Initialized with null! to satisfy nullable checks, so the creator must assign this and
        /// the other reference properties before use.
        /// </summary>
        public IEnumerable<Statement> Items { get; set; } = null!;

        public string Title { get; set; } = null!;

        public string HeaderTitle { get; set; } = null!;

        public Brush FrameBrush { get; set; } = null!;

        public Brush ButtonBrush { get; set; } = null!;

        public bool IsForComment { get; set; }

        /// <summary>水平スクロール位置の復元（テキストパス/画像 両方に適用）</summary>
        public double ScrollHorizontalOffset { get; set; }

        /// <summary>垂直スクロール位置の復元（テキストパスのみ使用。画像は水平のみ）</summary>
        public double ScrollVerticalOffset { get; set; }
    }
}
