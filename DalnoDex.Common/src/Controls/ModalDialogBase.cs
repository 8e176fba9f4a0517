/*
 * A movable, resizable modal dialog shell built entirely in code: a themed header with title,
 * scale buttons and close button, a footer close button, and a presenter showing whatever is
 * assigned to MainContent. The constructor builds the element tree, then wires header drag, edge
 * and corner resize, and a subscription to ModalDialogScaleService. Drag and resize share one
 * rule: while the dialog box is centered, the first gesture converts its position to a top-left
 * margin, and later moves edit that margin and the explicit Width and Height. ThemeColor changes
 * repaint the header, border, scale buttons and footer button, and scale changes above 1.5 fit the
 * box to the view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using DalnoDex.Common.Services;
using DalnoDex.Common.Utils;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// Child content written inside the element in XAML is assigned to MainContent, which
    /// MainContentPresenter shows through a binding.
    /// </summary>
    [ContentProperty(nameof(MainContent))]
    public class ModalDialogBase : UserControl
    {
        /// <summary>
        /// All of these elements are created by CreateTemplate during construction, so they are
        /// non-null once the constructor has run; they are protected so derived dialogs can restyle
        /// or rewire them.
        /// </summary>
        protected Border BackgroundBorder;
        protected Border MovableBorder;
        protected Border HeaderBorder;
        protected TextBlock TitleHeader;
        protected Button CloseHeaderButton;
        protected Button CloseButton;
        protected ContentPresenter MainContentPresenter;
        /// <summary>
        /// Holds eight handles whose index order must match the directions array in
        /// SetupResizeHandlers: four corners first, then top, bottom, left and right.
        /// </summary>
        protected Rectangle[] ResizeHandles;
        protected ModalDialogScaleButtons ScaleButtons;
        /// <summary>
        /// Guards against adding OnScaleChanged twice when Loaded fires again before Unloaded.
        /// </summary>
        private bool _scaleSubscribed = false;
        /// <summary>
        /// Drag state: set by OnDragStart, read by OnDragMove and cleared by OnDragEnd.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Pointer position relative to this control when the drag began; each move computes its
        /// offset from this point, not from the previous move.
        /// </summary>
        private Point _startPoint;
        private Thickness _startMargin;
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(ModalDialogBase),
                new PropertyMetadata(string.Empty, OnTitleChanged));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// TitleHeader already exists when this runs, because CreateTemplate is called before any
        /// property can be set. The callback does not run for the default empty string, so the
        /// header keeps its placeholder text until Title is assigned.
        /// </summary>
        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModalDialogBase dialog)
            {
                dialog.TitleHeader.Text = (string)e.NewValue;
            }
        }

        /// <summary>
        /// No change callback is needed; the presenter picks up new values through its binding to
        /// this property.
        /// </summary>
        public static readonly DependencyProperty MainContentProperty =
            DependencyProperty.Register(nameof(MainContent), typeof(object), typeof(ModalDialogBase),
                new PropertyMetadata(null));

        public object MainContent
        {
            get => GetValue(MainContentProperty);
            set => SetValue(MainContentProperty, value);
        }

        public static readonly DependencyProperty ThemeColorProperty =
            DependencyProperty.Register(nameof(ThemeColor), typeof(Color), typeof(ModalDialogBase),
                new PropertyMetadata(Color.FromRgb(0x10, 0x40, 0x7d), OnThemeColorChanged));

        public Color ThemeColor
        {
            get => (Color)GetValue(ThemeColorProperty);
            set => SetValue(ThemeColorProperty, value);
        }

        /// <summary>
        /// Builds a single brush from the new color and assigns it to every themed element; each
        /// null check lets the callback survive being run before CreateTemplate has assigned that
        /// element.
        /// </summary>
        private static void OnThemeColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModalDialogBase dialog)
            {
                var newColor = (Color)e.NewValue;
                var brush = new SolidColorBrush(newColor);

                if (dialog.HeaderBorder != null)
                {
                    dialog.HeaderBorder.Background = brush;
                }

                if (dialog.MovableBorder != null)
                {
                    dialog.MovableBorder.BorderBrush = brush;
                }
                if (dialog.ScaleButtons != null)
                {
                    // ScaleButtons takes the Color itself rather than a brush and handles its own
                    // painting.
                    dialog.ScaleButtons.ThemeColor = newColor;
                }
                if (dialog.CloseButton != null)
                {
                    dialog.CloseButton.Background = brush;
                    dialog.CloseButton.BorderBrush = brush;
                    dialog.CloseButton.Foreground = Brushes.White;
                }
            }
        }

        /// <summary>
        /// One ScaleTransform per dialog instance, exposed read-only so the instance cannot be
        /// swapped.
        /// </summary>
        public ScaleTransform ScaleTransform { get; } = new ScaleTransform();
        // ------------------- リサイズロジック -------------------

        private enum ResizeDirection
        {
            /// <summary>
            /// None means no resize gesture is in progress; OnResizeEnd resets to it.
            /// </summary>
            None,
            TopLeft,
            Top,
            TopRight,
            Left,
            Right,
            BottomLeft,
            Bottom,
            BottomRight
        }

        /// <summary>
        /// Resize state captured once in OnResizeStart; every OnResizeMove recomputes size and
        /// margin from these start values plus the total pointer offset.
        /// </summary>
        private bool _isResizing = false;
        private Point _resizeStartPoint;
        private Size _resizeStartSize;
        private Thickness _resizeStartMargin;
        private ResizeDirection _resizeDirection = ResizeDirection.None;
        /// <summary>
        /// The handle that holds mouse capture during a resize, so OnResizeEnd can release it.
        /// </summary>
        private FrameworkElement _resizingElement;
        /// <summary>
        /// Size restored by ApplyScale when the scale drops to 1.5 or below; it matches the 800 by
        /// 600 given to MovableBorder in CreateTemplate.
        /// </summary>
        private double _initialWidth = 800;
        private double _initialHeight = 600;

        public ModalDialogBase()
        {
            // Must run first: every handler registration below dereferences elements that
            // CreateTemplate creates.
            CreateTemplate();

            // イベントハンドラを登録

            CloseButton.Click += (sender, e) => { OnClose(); };
            // Both the header cross and the footer button go through the overridable OnClose.
            CloseHeaderButton.Click += (sender, e) => { OnClose(); };
            // Dragging is only started from the header; the header captures the mouse so moves and
            // release still reach it outside its bounds.
            HeaderBorder.MouseLeftButtonDown += OnDragStart;
            HeaderBorder.MouseMove += OnDragMove;
            HeaderBorder.MouseLeftButtonUp += OnDragEnd;

            // リサイズハンドラを設定
            SetupResizeHandlers();

            // Subscribes to the shared scale service only while loaded; the matching Unloaded
            // handler removes the handler so the long-lived service no longer references this
            // dialog.
            this.Loaded += (sender, e) => {
                if (_scaleSubscribed) return;
                ModalDialogScaleService.Current.PropertyChanged +=
                    OnScaleChanged;
                _scaleSubscribed = true;
            };
            this.Unloaded += (sender, e) => {
                ModalDialogScaleService.Current.PropertyChanged -=
                    OnScaleChanged;
                _scaleSubscribed = false;
            };
        }

        /// <summary>
        /// The default close only collapses the dialog, leaving it in the tree with its current
        /// size and position; derived dialogs override this to add behavior.
        /// </summary>
        protected virtual void OnClose()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Assembles root grid, then a transparent background, then the bordered box; inside the
        /// box, a grid holds the docked header, footer and content plus the eight resize handles
        /// overlaid on the same cell.
        /// </summary>
        private void CreateTemplate()
        {

            // ルートコンテナ
            var rootGrid = new Grid();

            // 背景ボーダー
            BackgroundBorder = new Border
            {
                Name = "BackgroundBorder",
                Background = Brushes.Transparent,
                IsHitTestVisible = false
            };

            // 移動可能なボーダー
            MovableBorder = new Border
            {
                Name = "MovableBorder",
                Background = Brushes.White,
                BorderBrush = new SolidColorBrush(ThemeColor),
                BorderThickness = new Thickness(2),
                Width = 800,
                Height = 600,
                MinWidth = 400,
                MinHeight = 300,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                CornerRadius = new CornerRadius(5)

            };

            // メインコンテンツ
            var mainContent = new DockPanel();

            // タイトル
            HeaderBorder = new Border
            {
                Name = "HeaderBorder",
                Height = 30,
                Background = new SolidColorBrush(ThemeColor),
                Cursor = Cursors.SizeAll
            };
            // Header sits at the top of the DockPanel; its SizeAll cursor signals it as the drag
            // area.
            DockPanel.SetDock(HeaderBorder, Dock.Top);

            // タイトル部に表示するボタン類
            var g = new Grid();
            // Starts with placeholder text that OnTitleChanged replaces once Title is set.
            TitleHeader = new TextBlock
            {
                Name = "TitleHeader",
                Text = "ダイアログ",
                Foreground = Brushes.White,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            
            // Shares the header grid cell with TitleHeader; left and right alignment keep the
            // title and the buttons apart.
            var sp = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 5, 0)
            };

            // Takes the current ThemeColor at creation; later changes reach it through
            // OnThemeColorChanged.
            ScaleButtons = new ModalDialogScaleButtons
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0),
                ThemeColor = ThemeColor
            };

            CloseHeaderButton = new Button
            {
                Name = "CloseHeaderButton",
                Content = "×",
                Width = 25,
                Height = 25,
                VerticalAlignment = VerticalAlignment.Center,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Foreground = Brushes.White,
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Cursor = Cursors.Hand
            };

            // Scale buttons come before the close cross, so the cross is the rightmost element in
            // the header.
            sp.Children.Add(ScaleButtons);
            sp.Children.Add(CloseHeaderButton);
            g.Children.Add(TitleHeader);
            g.Children.Add(sp);
            HeaderBorder.Child = g;

            // 閉じるボタン（以下固定位置のボタン）
            var footerBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0xee, 0xee, 0xee)),
                CornerRadius = new CornerRadius(0, 0, 5, 5)
            };
            // Footer docks at the bottom with rounded lower corners to match the box's
            // CornerRadius of 5.
            DockPanel.SetDock(footerBorder, Dock.Bottom);

            CloseButton = new Button
            {
                Name = "CloseButton",
                Content = "閉じる",
                Margin = new Thickness(0, 10, 0, 10),
                Width = 120,
                Height = 30,
                FontSize = 18,
                HorizontalAlignment = HorizontalAlignment.Center,
                Background = new SolidColorBrush(ThemeColor),
                BorderBrush = new SolidColorBrush(ThemeColor),
                BorderThickness = new Thickness(1),
                Foreground = Brushes.White,
                Cursor = Cursors.Hand
            };

            // Reuses the one CloseButton field so OnThemeColorChanged can recolor it.
            footerBorder.Child = CloseButton;

            // コンテンツ表示
            MainContentPresenter = new ContentPresenter();
            // Binds to this control's MainContent by explicit Source, so it does not depend on
            // DataContext.
            var bind = new System.Windows.Data.Binding("MainContent") { Source = this };
            MainContentPresenter.SetBinding(ContentPresenter.ContentProperty, bind);
            // Order matters: DockPanel fills the remaining space with its last child by default,
            // so the presenter is added after the docked header and footer and takes the middle
            // area.
            mainContent.Children.Add(HeaderBorder);
            mainContent.Children.Add(footerBorder);
            mainContent.Children.Add(MainContentPresenter);

            // リサイズハンドラを追加
            CreateResizeHandles();

            // レイアウト構築
            var innerGrid = new Grid();
            // Handles are added after the content so they sit above it in z-order and receive
            // clicks along the box edges.
            innerGrid.Children.Add(mainContent);

            // リサイズハンドル
            foreach (var handle in ResizeHandles)
            {
                innerGrid.Children.Add(handle);
            }

            // The box's child grid carries both the content and the handles, so the handles move
            // and resize with the box.
            MovableBorder.Child = innerGrid;

            // 最終的なルートに追加
            rootGrid.Children.Add(BackgroundBorder);
            // BackgroundBorder is not hit-testable, so only the box itself takes mouse input at
            // this level.
            rootGrid.Children.Add(MovableBorder);

            // Content に設定
            this.Content = rootGrid;
        }

        /// <summary>
        /// Corners are 10 by 10 squares; edges are 5 pixels thick with a 10 pixel inset at each end
        /// so they do not overlap the corner handles.
        /// </summary>
        private void CreateResizeHandles()
        {
            ResizeHandles = new Rectangle[8];

            // 四隅
            ResizeHandles[0] = CreateResizeHandle("ResizeTopLeft", 10, 10, Cursors.SizeNWSE, HorizontalAlignment.Left, VerticalAlignment.Top);
            ResizeHandles[1] = CreateResizeHandle("ResizeTopRight", 10, 10, Cursors.SizeNESW, HorizontalAlignment.Right, VerticalAlignment.Top);
            ResizeHandles[2] = CreateResizeHandle("ResizeBottomLeft", 10, 10, Cursors.SizeNESW, HorizontalAlignment.Left, VerticalAlignment.Bottom);
            ResizeHandles[3] = CreateResizeHandle("ResizeBottomRight", 10, 10, Cursors.SizeNWSE, HorizontalAlignment.Right, VerticalAlignment.Bottom);

            // 辺
            ResizeHandles[4] = CreateResizeHandle("ResizeTop", double.NaN, 5, Cursors.SizeNS, HorizontalAlignment.Stretch, VerticalAlignment.Top, margin: new Thickness(10, 0, 10, 0));
            ResizeHandles[5] = CreateResizeHandle("ResizeBottom", double.NaN, 5, Cursors.SizeNS, HorizontalAlignment.Stretch, VerticalAlignment.Bottom, margin: new Thickness(10, 0, 10, 0));
            ResizeHandles[6] = CreateResizeHandle("ResizeLeft", 5, double.NaN, Cursors.SizeWE, HorizontalAlignment.Left, VerticalAlignment.Stretch, margin: new Thickness(0, 10, 0, 10));
            ResizeHandles[7] = CreateResizeHandle("ResizeRight", 5, double.NaN, Cursors.SizeWE, HorizontalAlignment.Right, VerticalAlignment.Stretch, margin: new Thickness(0, 10, 0, 10));
        }

        /// <summary>
        /// Passing NaN for a dimension leaves it unset, so a Stretch alignment can span the whole
        /// edge; for example the top edge gets only Height 5 and stretches across the width.
        /// </summary>
        private Rectangle CreateResizeHandle(
            string name,
            double width,
            double height,
            Cursor cursor,
            HorizontalAlignment hAlign,
            VerticalAlignment vAlign,
            Thickness? margin = null)
        {
            var rect = new Rectangle
            {
                Name = name,
                Fill = Brushes.Transparent,
                Cursor = cursor,
                HorizontalAlignment = hAlign,
                VerticalAlignment = vAlign
            };
            if (!double.IsNaN(width)) rect.Width = width;
            if (!double.IsNaN(height)) rect.Height = height;
            if (margin.HasValue) rect.Margin = margin.Value;
            return rect;
        }

        /// <summary>
        /// On the first drag, a centered box is converted to Left and Top alignment with an
        /// equivalent margin so its position can be edited. For example, a 1000 by 700 host with an
        /// 800 by 600 box gives a starting margin of (100, 50), and the box does not visibly jump.
        /// </summary>
        private void OnDragStart(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _isDragging = true;
                _startPoint = e.GetPosition(this);

                if (MovableBorder.HorizontalAlignment == HorizontalAlignment.Center)
                {
                    // 現在の位置を計算
                    double currentX = (this.ActualWidth - MovableBorder.ActualWidth) / 2;
                    double currentY = (this.ActualHeight - MovableBorder.ActualHeight) / 2;
                    _startMargin = new Thickness(currentX, currentY, 0, 0);
                    MovableBorder.HorizontalAlignment = HorizontalAlignment.Left;
                    MovableBorder.VerticalAlignment = VerticalAlignment.Top;
                    MovableBorder.Margin = _startMargin;
                }
                else
                {

                    // Already converted by an earlier drag or resize, so the current margin is the
                    // start position.
                    _startMargin = MovableBorder.Margin;
                }

                // Capturing the mouse keeps MouseMove and MouseLeftButtonUp arriving at the header
                // even when the pointer leaves it; marking the event handled stops it from
                // bubbling further.
                HeaderBorder.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// New margin is start margin plus total pointer offset, clamped so the box stays inside
        /// this control. With a start margin of (100, 50), a pointer move of (+150, -80) and a 1000
        /// by 700 host with an 800 by 600 box, Left becomes 200 and is clamped to 200, while Top
        /// becomes -30 and is clamped to 0.
        /// </summary>
        private void OnDragMove(object sender, MouseEventArgs e)
        {
            if (_isDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPoint = e.GetPosition(this);
                double deltaX = currentPoint.X - _startPoint.X;
                double deltaY = currentPoint.Y - _startPoint.Y;

                Thickness newMargin = new Thickness(
                    _startMargin.Left + deltaX,
                    _startMargin.Top + deltaY,
                    0, 0);

                // 移動範囲を制限
                double maxX = this.ActualWidth - MovableBorder.ActualWidth;
                double maxY = this.ActualHeight - MovableBorder.ActualHeight;

                // Upper bound is applied first; when the box is wider than the host, maxX is
                // negative and the outer Max pins Left to 0.
                newMargin.Left = Math.Max(0, Math.Min(newMargin.Left, maxX));
                newMargin.Top = Math.Max(0, Math.Min(newMargin.Top, maxY));

                MovableBorder.Margin = newMargin;
            }
        }

        /// <summary>
        /// Ends the drag and releases capture.
        /// </summary>
        private void OnDragEnd(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                _isDragging = false;
                HeaderBorder.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Each handle gets a direction by index, so this array must stay in the same order as
        /// ResizeHandles. Moves are tracked on the whole control, because mouse events from the
        /// capturing handle bubble up to it.
        /// </summary>
        private void SetupResizeHandlers()
        {
            var directions = new[] {
                ResizeDirection.TopLeft, ResizeDirection.TopRight, ResizeDirection.BottomLeft, ResizeDirection.BottomRight,
                ResizeDirection.Top, ResizeDirection.Bottom, ResizeDirection.Left, ResizeDirection.Right
            };

            for (int i = 0; i < ResizeHandles.Length; i++)
            {
                var direction = directions[i];
                // Copying into the loop-local variable gives each lambda its own direction value.
                ResizeHandles[i].MouseLeftButtonDown += (s, e) => OnResizeStart(s, e, direction);  // ここでローカル変数に固定
                ResizeHandles[i].MouseLeftButtonUp += OnResizeEnd;
            }

            // One MouseMove handler serves all handles; it does nothing unless a resize is active.
            this.MouseMove += OnResizeMove;

            // リサイズ終了も OnResizeEnd に統一
            this.MouseLeftButtonUp += OnResizeEnd; // 既存のドラッグ用 OnDragEnd は別途登録済みなので競合注意
        }
        /// <summary>
        /// Records the start pointer, the explicit Width and Height, and the margin, then converts
        /// a centered box to a top-left margin the same way OnDragStart does. Capture goes to the
        /// handle that was pressed.
        /// </summary>
        private void OnResizeStart(object sender, MouseButtonEventArgs e, ResizeDirection direction)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _isResizing = true;
                _resizeDirection = direction;
                _resizeStartPoint = e.GetPosition(this);
                // Uses the set Width and Height rather than ActualWidth, because OnResizeMove
                // writes these properties.
                _resizeStartSize = new Size(MovableBorder.Width, MovableBorder.Height);
                _resizeStartMargin = MovableBorder.Margin;
                _resizingElement = (FrameworkElement)sender;

                // 中央配置ならマージンに変換
                if (MovableBorder.HorizontalAlignment == HorizontalAlignment.Center)
                {
                    double currentX = (this.ActualWidth - MovableBorder.ActualWidth) / 2;
                    double currentY = (this.ActualHeight - MovableBorder.ActualHeight) / 2;
                    _resizeStartMargin = new Thickness(currentX, currentY, 0, 0);
                    MovableBorder.HorizontalAlignment = HorizontalAlignment.Left;
                    MovableBorder.VerticalAlignment = VerticalAlignment.Top;
                    MovableBorder.Margin = _resizeStartMargin;
                }

                _resizingElement.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each direction grows or shrinks from its start size by the pointer offset, limited by
        /// MinWidth and MinHeight. For edges on the left or top, the margin moves by the amount the
        /// size changed so the opposite edge stays put. For example, TopLeft with start width 800
        /// and deltaX -50 gives width 850 and Left reduced by 50; deltaX +500 gives 300, raised to
        /// 400, and Left increased by 400.
        /// </summary>
        private void OnResizeMove(object sender, MouseEventArgs e)
        {
            if (_isResizing && e.LeftButton == MouseButtonState.Pressed)
            {
                var pos = e.GetPosition(this);
                double deltaX = pos.X - _resizeStartPoint.X;
                double deltaY = pos.Y - _resizeStartPoint.Y;

                double newWidth = _resizeStartSize.Width;
                double newHeight = _resizeStartSize.Height;
                var newMargin = _resizeStartMargin;

                switch (_resizeDirection)
                {
                    case ResizeDirection.TopLeft:
                        newWidth = Math.Max(MovableBorder.MinWidth, _resizeStartSize.Width - deltaX);
                        newHeight = Math.Max(MovableBorder.MinHeight, _resizeStartSize.Height - deltaY);
                        // Shifts by the actual size change, not by deltaX, so the right edge stays
                        // fixed even when MinWidth stops the shrink.
                        newMargin.Left = _resizeStartMargin.Left + (_resizeStartSize.Width - newWidth);
                        newMargin.Top = _resizeStartMargin.Top + (_resizeStartSize.Height - newHeight);
                        break;

                    case ResizeDirection.Top:
                        newHeight = Math.Max(MovableBorder.MinHeight, _resizeStartSize.Height - deltaY);
                        newMargin.Top = _resizeStartMargin.Top + (_resizeStartSize.Height - newHeight);
                        break;

                    case ResizeDirection.TopRight:
                        newWidth = Math.Max(MovableBorder.MinWidth, _resizeStartSize.Width + deltaX);
                        newHeight = Math.Max(MovableBorder.MinHeight, _resizeStartSize.Height - deltaY);
                        newMargin.Top = _resizeStartMargin.Top + (_resizeStartSize.Height - newHeight);
                        break;

                    case ResizeDirection.Left:
                        newWidth = Math.Max(MovableBorder.MinWidth, _resizeStartSize.Width - deltaX);
                        newMargin.Left = _resizeStartMargin.Left + (_resizeStartSize.Width - newWidth);
                        break;

                    case ResizeDirection.Right:
                        newWidth = Math.Max(MovableBorder.MinWidth, _resizeStartSize.Width + deltaX);
                        break;

                    case ResizeDirection.BottomLeft:
                        newWidth = Math.Max(MovableBorder.MinWidth, _resizeStartSize.Width - deltaX);
                        newHeight = Math.Max(MovableBorder.MinHeight, _resizeStartSize.Height + deltaY);
                        newMargin.Left = _resizeStartMargin.Left + (_resizeStartSize.Width - newWidth);
                        break;

                    case ResizeDirection.Bottom:
                        newHeight = Math.Max(MovableBorder.MinHeight, _resizeStartSize.Height + deltaY);
                        break;

                    case ResizeDirection.BottomRight:
                        newWidth = Math.Max(MovableBorder.MinWidth, _resizeStartSize.Width + deltaX);
                        newHeight = Math.Max(MovableBorder.MinHeight, _resizeStartSize.Height + deltaY);
                        break;
                }

                // ウィンドウ外に出ないように制限
                double maxLeft = this.ActualWidth - newMargin.Left;
                double maxTop = this.ActualHeight - newMargin.Top;

                newWidth = Math.Min(newWidth, maxLeft);
                newHeight = Math.Min(newHeight, maxTop);

                MovableBorder.Width = newWidth;
                MovableBorder.Height = newHeight;
                MovableBorder.Margin = newMargin;
            }
        }

        /// <summary>
        /// Registered both on each handle and on this control, and guarded by _isResizing, so a
        /// second call for the same release does nothing.
        /// </summary>
        private void OnResizeEnd(object sender, MouseButtonEventArgs e)
        {
            if (_isResizing)
            {
                _isResizing = false;
                _resizeDirection = ResizeDirection.None;
                _resizingElement?.ReleaseMouseCapture();
                _resizingElement = null;
            }
        }

        // 拡大率が大きい場合は表示領域に合わせてダイアログの大きさを変更する。
        private void OnScaleChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Scale changes matter; other property notifications from the service are
            // ignored.
            if (e.PropertyName != nameof(ModalDialogScaleService.Scale)) return;
            
            var scale = ModalDialogScaleService.Current.Scale;
            ApplyScale(scale);
        }

        /// <summary>
        /// Above 1.5 the box is sized to 90% of the view dimensions from WpfUtil and re-centered.
        /// At 1.5 or below it returns to the initial 800 by 600 size, and its alignment and margin
        /// are left as they are.
        /// </summary>
        private void ApplyScale(double scale)
        {
            if (scale > 1.5 )
            {
                MovableBorder.Width = WpfUtil.ViewWidth.Value * 0.9;
                MovableBorder.Height = WpfUtil.ViewHeight.Value * 0.9;
                // A box that was dragged or resized is re-centered by restoring Center alignment
                // and clearing the margin; a box still centered keeps its alignment.
                if (MovableBorder.HorizontalAlignment == HorizontalAlignment.Left)
                {
                    MovableBorder.HorizontalAlignment = HorizontalAlignment.Center;
                    MovableBorder.VerticalAlignment = VerticalAlignment.Center;
                    MovableBorder.Margin = new Thickness(0);
                }
            }else
            {
                MovableBorder.Width  = _initialWidth;
                MovableBorder.Height = _initialHeight;
            }
        }
    }
}
