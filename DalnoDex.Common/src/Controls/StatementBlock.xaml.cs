/*
 * Renders an ordered list of Statement items as a vertical stack of WPF elements inside the
 * control's StackPanel. Assigning Statements triggers a rebuild: the callback first detaches video
 * handlers left from the previous build, clears the panel, then asks CreateOptionBox for a fresh
 * stack at font size 20. Text statements become read-only RichTextBoxes built from HTML, and image
 * statements become Images with an optional zoom toggle. Video statements become a MediaElement
 * with a progress bar driven by the shared VideoService. Those progress handlers are collected in
 * _detachVideo so the next rebuild can unsubscribe them.
 */
using DalnoDex.Common.Services;
using DalnoDex.Common.Utils;
using DalnoDex.Core.Models.Examination;
using FontAwesome.WPF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// StatementBlock.xaml の相互作用ロジック
    /// </summary>
    public partial class StatementBlock : UserControl
    {
        /// <summary>
        /// Registered with PropertyChangedCallback, so each assignment of a different list rebuilds
        /// the content; adding to or removing from the same list instance does not raise the
        /// callback.
        /// </summary>
        public static readonly DependencyProperty StatementsProperty =
            DependencyProperty.Register(
                nameof(Statements),
                typeof(IList<Statement>),
                typeof(StatementBlock),
                new PropertyMetadata(null, PropertyChangedCallback)
                );

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var block = (StatementBlock)dependencyObject;
            // Detaching before clearing removes Elapsed and MediaEnded handlers that still point
            // at bars from the old build; resetting the field then starts the next build with an
            // empty chain.
            block._detachVideo?.Invoke();
            block._detachVideo = null;
            block.StackPanel.Children.Clear();

            // A null list leaves the panel empty.
            if (block.Statements != null)
            {
                block.StackPanel.Children.Add(block.CreateOptionBox(block.Statements, fontSize: 20));
            }
        }


        /// <summary>
        /// Removes the current panel's video handlers from the shared VideoService.
        /// </summary>
        private Action _detachVideo;

        public StatementBlock()
        {
            InitializeComponent();
        }

        public IList<Statement> Statements
        {
            get => (IList<Statement>)GetValue(StatementsProperty);
            set => SetValue(StatementsProperty, value);
        }


        /// <summary>
        /// 設問の生成
        /// </summary>
        private StackPanel CreateOptionBox(IList<Statement> statements, int fontSize = 0)
        {
            var stackPanel = new StackPanel
            {
                Orientation = Orientation.Vertical
            };

            // Items are laid out by their Order value, not by list position; for orders 3, 1, 2
            // the second, third, then first item are added.
            foreach (var statement in statements.OrderBy(x => x.Order))
            {
                if (statement.Type == StatementType.Text)
                {
                    // Blank or whitespace-only text produces no element at all.
                    if (String.IsNullOrWhiteSpace(statement.Value) == false)
                    {
                        // The HTML is turned into XAML text and parsed; the cast requires the
                        // parsed root to be a FlowDocument.
                        var xaml = XamlUtil.ConvertFromHTML(statement.Value, true);
                        var statementBlock = new RichTextBox
                        {
                            Document = (FlowDocument)XamlReader.Parse(xaml),
                            IsReadOnly = true,

                            IsTabStop = false,
                            BorderThickness = new Thickness(0),
                            IsDocumentEnabled = false,
                            Focusable = false,
                            Cursor = Cursors.Arrow,

                            Margin = new Thickness(-5, 0, 0, 5),
                            HorizontalAlignment = HorizontalAlignment.Left,
                            Background = new SolidColorBrush(),
                            FontFamily = FontUtil.Regular(),
                        };

                        // Binding to this control's Foreground lets the text follow later colour
                        // changes on the control instead of keeping one fixed brush.
                        var binding = new Binding("Foreground") { Source = this };
                        statementBlock.SetBinding(RichTextBox.ForegroundProperty, binding);

                        // The default fontSize of 0 keeps the inherited size; the property
                        // callback always passes 20.
                        if (fontSize > 0)
                        {
                            statementBlock.FontSize = fontSize;
                        }
                        stackPanel.Children.Add(statementBlock);
                    }
                }
                else if (statement.Type == StatementType.Image)
                {
                    var img = CreateImage(statement.Value);
                    stackPanel.Children.Add(img);

                    // With an Expand image, both images are added and only one is visible at a
                    // time; the minus and plus buttons switch between them.
                    if (statement.Expand != null)
                    {
                        var zoomImage = CreateImage(statement.Expand);
                        zoomImage.Visibility = Visibility.Collapsed;
                        stackPanel.Children.Add(zoomImage);

                        var buttons = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right, Orientation = Orientation.Horizontal };

                        var originalButton = new Button();
                        var originalIcon = new FontAwesome.WPF.FontAwesome
                        {
                            Margin = new Thickness(5),
                            Icon = FontAwesomeIcon.Minus,
                            Foreground = Brushes.Black,
                            FontSize = 18,
                        };
                        originalButton.Content = originalIcon;
                        originalButton.Width = 50;
                        // The original image is shown first, so its button starts disabled and the
                        // zoom button enabled; the black icon marks the button for the image
                        // currently on screen.
                        originalButton.IsEnabled = false;

                        var zoomButton = new Button();
                        var zoomIcon = new FontAwesome.WPF.FontAwesome
                        {
                            Margin = new Thickness(5),
                            Icon = FontAwesomeIcon.Plus,
                            FontSize = 18,
                        };
                        zoomButton.Content = zoomIcon;
                        zoomButton.Width = 50;

                        // Each click hides one image, shows the other, and swaps which button is
                        // enabled and which icon is black.
                        originalButton.Click += (sender, e) =>
                        {
                            img.Visibility = Visibility.Visible;
                            zoomImage.Visibility = Visibility.Collapsed;

                            originalButton.IsEnabled = false;
                            zoomButton.IsEnabled = true;

                            zoomIcon.Foreground = Brushes.White;
                            originalIcon.Foreground = Brushes.Black;
                        };
                        zoomButton.Click += (sender, e) =>
                        {
                            img.Visibility = Visibility.Collapsed;
                            zoomImage.Visibility = Visibility.Visible;

                            originalButton.IsEnabled = true;
                            zoomButton.IsEnabled = false;

                            originalIcon.Foreground = Brushes.White;
                            zoomIcon.Foreground = Brushes.Black;
                        };

                        buttons.Children.Add(originalButton);
                        buttons.Children.Add(zoomButton);
                        stackPanel.Children.Add(buttons);
                    }

                }
                else if (statement.Type == StatementType.Video)
                {
                    var player = new MediaElement { Width = 400, Height = 300 };
                    stackPanel.Children.Add(player);

                    var border = new Border { Width = 400, Height = 5, };
                    border.SetResourceReference(Border.BackgroundProperty, "GrayColorBrush");
                    stackPanel.Children.Add(border);

                    var bar = new Rectangle { Height = 5, Fill = Brushes.Red, HorizontalAlignment = HorizontalAlignment.Left };
                    border.Child = bar;

                    // The bar's width is the reported position scaled to the 400-unit track, so a
                    // position of 0.25 gives a 100-unit bar.
                    VideoService.ElapsedMethodDelegate action = position => bar.Width = position * 400;
                    VideoService.Current.Elapsed += action;
                    // Declared as null first so the lambda below can refer to itself when
                    // unsubscribing.
                    RoutedEventHandler onMediaEnded = null;
                    // When playback ends, the bar is filled to the full 400 units and both
                    // handlers remove themselves.
                    onMediaEnded = (sender, args) =>
                    {
                        VideoService.Current.Elapsed -= action;
                        VideoService.Current.MediaEnded -= onMediaEnded;
                        bar.Width = 400;
                    };
                    VideoService.Current.MediaEnded += onMediaEnded;
                    // A rebuild drops the bar, so both handlers are detached then too.
                    _detachVideo += () =>
                    {
                        VideoService.Current.Elapsed -= action;
                        VideoService.Current.MediaEnded -= onMediaEnded;
                    };
                    // Each video statement assigns its player to the shared service, so with
                    // several videos the service ends up holding the last one built.
                    VideoService.Current.MediaElement = player;
                }
                else
                {
                    // Any other statement type aborts the whole build with an exception.
                    throw new NotImplementedException();
                }
            }

            return stackPanel;
        }

        /// <summary>
        /// value may be Base64 text or a byte array; any other runtime type fails the byte[] cast.
        /// </summary>
        private Image CreateImage(dynamic value)
        {
            byte[] data;
            if (value is string)
            {
                // 画像のバイナリデータを取得
                data = System.Convert.FromBase64String(value);
            }
            else
            {
                data = (byte[])value;
            }

            // 画像のバイナリデータからBitmapImageを作成
            var bitmap = new BitmapImage();
            // StreamSource has to be set between BeginInit and EndInit for the bitmap to decode
            // from the stream.
            bitmap.BeginInit();
            bitmap.StreamSource = new MemoryStream(data);
            bitmap.EndInit();

            // A frozen bitmap is immutable and can be shared across threads.
            if (bitmap.CanFreeze)
            {
                bitmap.Freeze();
            }

            // Width and Height come from the pixel counts, so a 300 by 200 bitmap takes 300 by 200
            // layout units whatever its DPI.
            return new Image
            {
                Source = bitmap,
                Stretch = Stretch.Fill,
                Width = bitmap.PixelWidth,
                Height = bitmap.PixelHeight,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 0)
            };
        }
    }
}
