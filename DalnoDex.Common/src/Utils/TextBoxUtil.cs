using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System;
using System.Windows.Threading;

namespace DalnoDex.Common.Utils
{
    public static class TextBoxUtil
    {
        public static void SetDefaultSetting(this TextBox tb)
        {
            tb.Margin = new Thickness(0);
            tb.AcceptsReturn = true;
            tb.TextWrapping = TextWrapping.Wrap;
            tb.VerticalContentAlignment = VerticalAlignment.Top;
            tb.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            tb.FontFamily = FontUtil.Regular();
        }

        public static void SetModernStyle(this TextBox tb)
        {
            // 1. 行の高さを定義
            double lineHeight = Math.Ceiling(tb.FontSize * 1.5);

            // 2. 下線用ブラシ
            Canvas lineMotif = new() { Width = 5000, Height = lineHeight };
            // The 5000 px width lets the tile cover wide or horizontally scrolled text without
            // showing a seam.
            Line singleLine = new() { X1 = 0, Y1 = lineHeight, X2 = 5000, Y2 = lineHeight, Stroke = Brushes.Gainsboro, StrokeThickness = 1 };
            lineMotif.Children.Add(singleLine);

            VisualBrush lineBrush = new(lineMotif)
            {
                TileMode = TileMode.Tile,
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new Rect(0, 0, 5000, lineHeight)
            };

            // 3. ハイライト用ブラシ (行単位で移動させたいので Width は広めに)
            Canvas hlMotif = new() { Width = 5000, Height = lineHeight };
            var hlColor = Color.FromArgb(20, 0, 120, 215);
            Rectangle highlightRect = new()
            {
                Width = 5000,
                Height = lineHeight,
                Fill = new SolidColorBrush(hlColor),
                Opacity = 0
            };
            hlMotif.Children.Add(highlightRect);

            VisualBrush highlightBrush = new(hlMotif)
            {
                TileMode = TileMode.None,
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new Rect(0, 0, 5000, lineHeight)
            };

            // 4. 2つのブラシを合成 (DrawingGroup を使用)
            DrawingGroup dg = new();
            // Both layers are painted over a fixed 5000×10000 area. Content scrolled past that is
            // not ruled.
            dg.Children.Add(new GeometryDrawing(lineBrush, null, new RectangleGeometry(new Rect(0, 0, 5000, 10000))));
            dg.Children.Add(new GeometryDrawing(highlightBrush, null, new RectangleGeometry(new Rect(0, 0, 5000, 10000))));

            DrawingBrush combinedBrush = new(dg)
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new Rect(0, 0, 5000, 10000)
            };

            tb.Background = combinedBrush;

            // 座標更新アクションを Action 変数に
            Action updatePos = () =>
            {
                // 下線：縦横スクロール追従
                Rect lineVp = lineBrush.Viewport;
                // Only the remainder of the scroll within one line matters, since the rule repeats
                // every lineHeight.
                lineVp.Y = -(tb.VerticalOffset % lineHeight);
                lineVp.X = -(tb.HorizontalOffset % lineVp.Width);
                lineBrush.Viewport = lineVp;

                // ハイライト：行単位でスナップ
                int lineIndex = tb.GetLineIndexFromCharacterIndex(tb.CaretIndex);
                Rect hlVp = highlightBrush.Viewport;
                // The highlight is not tiled, so it is placed at the caret line's absolute top
                // minus the scroll offset.
                hlVp.Y = (lineIndex * lineHeight) - tb.VerticalOffset;
                hlVp.X = -tb.HorizontalOffset;
                highlightBrush.Viewport = hlVp;
            };

            // フォーカス時
            tb.GotFocus += (s, e) =>
            {
                // Read-only boxes keep the plain look: no blue rule and no highlight.
                if (tb.IsReadOnly) return;
                singleLine.Stroke = Brushes.LightBlue;
                highlightRect.Opacity = 1;
                updatePos();
            };

            tb.LostFocus += (s, e) =>
            {
                if (tb.IsReadOnly) return;
                singleLine.Stroke = Brushes.Gainsboro;
                highlightRect.Opacity = 0;
            };

            // キャレット移動時
            bool queued = false;
            tb.SelectionChanged += (s, e) =>
            {
                // Collapses bursts of selection changes into one update at Render priority, after
                // layout has settled the caret's line.
                if (queued) return;
                queued = true;
                tb.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    queued = false;
                    updatePos();
                }));
            };

            // スクロール時
            tb.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) => updatePos()));
        }
    }
}
