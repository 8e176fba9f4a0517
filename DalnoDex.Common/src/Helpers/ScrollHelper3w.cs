/*
 * Tracks a group of WPF ScrollViewers that scroll to the right together. While IsEnabled is true,
 * each IsManaged change appends the viewer to a static list and hooks its ScrollChanged event when
 * the new value is true. Any scroll event on a hooked viewer recomputes GetScrollable over the
 * whole list, and Scroll pages every listed viewer right. Init empties the list before a new group
 * registers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DalnoDex.Core.Utils;

namespace DalnoDex.Common.Helpers
{
    public class ScrollHelper3w
    {
        public static readonly DependencyProperty IsManagedProperty = DependencyProperty.RegisterAttached(
            @"IsManaged",
            typeof(bool),
            typeof(ScrollHelper3w),
            new PropertyMetadata(false, ScrollHelperChanged));

        public static bool IsEnabled { get; set; }

        /// <summary>
        /// Appended to on every callback that passes the checks, including a change to false, and
        /// cleared only by Init, so a viewer may appear more than once.
        /// </summary>
        private static List<ScrollViewer> _instanceList = new List<ScrollViewer>();

        /// <summary>
        /// Viewers registered before this call would otherwise keep counting in GetScrollable and
        /// keep being moved by Scroll.
        /// </summary>
        public static void Init()
        {
            _instanceList.Clear();
        }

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
            _instanceList.Add(scroll);

            // Removing first keeps a repeated registration from adding another handler.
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

            // Each pass of the loop tests the instance. The result is the state of the whole
            // group, and an empty list gives true.
            var value = true;
            foreach (var instance in _instanceList)
            {
                // Viewers at offset/ScrollableWidth of 0/300 and 300/300 give true & false =
                // false, so one viewer at its end makes the group result false.
                value &= instance.HorizontalOffset < instance.ScrollableWidth;
            }
            GetScrollable = value;
            // Only the sender's numbers are logged; the logged flag is the group result.
            Logger.Info($"ScrollHelper3w: {scroll.HorizontalOffset} / {scroll.ScrollableWidth} / {scroll.ViewportWidth} : {GetScrollable}");
        }

        /// <summary>表示済みを記憶</summary>
        public static bool GetScrollable { get; private set; }

        public static void Scroll()
        {
            // Each listed viewer moves one viewport width right, capped at its own end: 0 + 250
            // against 300 goes to 250, then Min(500, 300) = 300 on the next call. An empty list
            // does nothing.
            foreach (var instance in _instanceList)
            {
                var offset = System.Math.Min(instance.HorizontalOffset + instance.ViewportWidth, instance.ScrollableWidth);
                instance.ScrollToHorizontalOffset(offset);
                Logger.Info($"ScrollHelper3w: SetOffset to {offset}");
            }
        }
    }
}
