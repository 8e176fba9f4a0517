/*
 * Tracks whether one WPF ScrollViewer can still scroll to the right, and pages it one viewport to
 * the right, with its own static state separate from the other helpers. While IsEnabled is true,
 * the IsManaged change callback stores the viewer and hooks its ScrollChanged event when the new
 * value is true. Each scroll event updates GetScrollable from the viewer that raised it, and
 * Scroll moves the stored viewer.
 */
using System.Windows;
using System.Windows.Controls;
using DalnoDex.Core.Utils;

namespace DalnoDex.Common.Helpers
{
    public class ScrollHelper2w
    {
        public static readonly DependencyProperty IsManagedProperty = DependencyProperty.RegisterAttached(
            @"IsManaged",
            typeof(bool),
            typeof(ScrollHelper2w),
            new PropertyMetadata(false, ScrollHelperChanged));

        /// <summary>
        /// Consulted only in the change callback, so it must be set to true before IsManaged is
        /// applied to a viewer.
        /// </summary>
        public static bool IsEnabled { get; set; }

        private static ScrollViewer _instance = null!;

        private static void ScrollHelperChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            if (!(sender is ScrollViewer scroll))
            {
                return;
            }

            // 渡されたインスタンスを保持しておくことにより、他からGetScrollableが叩かれても大丈夫なようにしておきます
            _instance = scroll;

            // The unconditional removal keeps a single handler per viewer and lets a change to
            // false detach it.
            scroll.ScrollChanged -= ViewerOnScrollChanged;

            if ((e.NewValue != null) && (bool)e.NewValue)
            {
                scroll.ScrollChanged += ViewerOnScrollChanged;
            }
        }

        public static bool GetIsManaged(ScrollViewer scroll)
        {
            if (scroll == null)
            {
                throw new System.ArgumentNullException();
            }

            return (bool)scroll.GetValue(IsManagedProperty);
        }

        public static void SetIsManaged(ScrollViewer scroll, bool alwaysScrollToEnd)
        {
            if (scroll == null)
            {
                throw new System.ArgumentNullException();
            }

            scroll.SetValue(IsManagedProperty, alwaysScrollToEnd);
        }

        private static void ViewerOnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scroll = sender as ScrollViewer;
            if (scroll == null)
            {
                return;
            }

            // Compares the offset with the last reachable one: offset 150 against ScrollableWidth
            // 600 gives true; at 600 it becomes false. It is false before the first event.
            GetScrollable = scroll.HorizontalOffset < scroll.ScrollableWidth;
            Logger.Info($"ScrollHelper2w: {scroll.HorizontalOffset} / {scroll.ScrollableWidth} / {scroll.ViewportWidth} : {GetScrollable}");
        }

        /// <summary>表示済みを記憶</summary>
        public static bool GetScrollable { get; private set; }

        public static void Scroll()
        {
            // Steps right by one viewport width without passing the end: offset 150, viewport 400,
            // scrollable width 600 gives Min(550, 600) = 550. Requires a viewer stored by
            // ScrollHelperChanged, since _instance starts null.
            var offset = System.Math.Min(_instance.HorizontalOffset + _instance.ViewportWidth, _instance.ScrollableWidth);
            _instance.ScrollToHorizontalOffset(offset);
            Logger.Info($"ScrollHelper2w: SetOffset to {offset}");
        }
    }
}
