/*
 * Tracks whether one WPF ScrollViewer can still scroll down, and pages it one viewport down. While
 * IsEnabled is true, setting the attached IsManaged property stores the viewer in a static field
 * and hooks or unhooks its ScrollChanged event. Every scroll event on a hooked viewer recomputes
 * GetScrollable, and Scroll acts on the stored viewer. The fields are static and belong to this
 * class alone, so the last viewer seen by ScrollHelperChanged is the one Scroll moves.
 */
using System.Windows;
using System.Windows.Controls;
using DalnoDex.Core.Utils;

namespace DalnoDex.Common.Helpers
{
    public class ScrollHelper2
    {
        public static readonly DependencyProperty IsManagedProperty = DependencyProperty.RegisterAttached(
            @"IsManaged",
            typeof(bool),
            typeof(ScrollHelper2),
            new PropertyMetadata(false, ScrollHelperChanged));

        /// <summary>
        /// Checked only when IsManaged changes, so it has to be true before the property is set on
        /// a viewer.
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

            // Unsubscribing first means a repeated change to true cannot add a second handler, and
            // a change to false ends the subscription.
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

            // Stays true until the bottom is reached: with ScrollableHeight 800, offset 600 gives
            // true and 800 gives false. Before any event it is false.
            GetScrollable = scroll.VerticalOffset < scroll.ScrollableHeight;
            Logger.Info($"ScrollHelper2: {scroll.VerticalOffset} / {scroll.ScrollableHeight} / {scroll.ViewportHeight} : {GetScrollable}");
        }

        /// <summary>表示済みを記憶</summary>
        public static bool GetScrollable { get; private set; }

        public static void Scroll()
        {
            // Horizontal position goes back to 0 first, then the viewer moves one viewport height
            // down, capped at the end: offset 600, viewport 300, scrollable height 800 gives
            // Min(900, 800) = 800. Needs a viewer stored beforehand, since _instance starts null.
            _instance.ScrollToHorizontalOffset(0);
            var offset = System.Math.Min(_instance.VerticalOffset + _instance.ViewportHeight, _instance.ScrollableHeight);
            _instance.ScrollToVerticalOffset(offset);
            Logger.Info($"ScrollHelper2: SetOffset to {offset}");
        }
    }
}
