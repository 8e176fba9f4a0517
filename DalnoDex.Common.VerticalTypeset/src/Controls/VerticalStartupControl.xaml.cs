/*
 * Builds the startup screen from a Setting. Each change of Source clears the stack and, for a
 * non-null setting, adds one horizontal, right-aligned panel built from the exam's message
 * statements. Text statements become fixed-style HorizontalTextBlocks. Image statements become
 * images decoded from base64 text or raw bytes. An image with an Expand value also gets a hidden
 * enlarged copy and "-"/"+" buttons that swap between the two.
 */
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Setting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    public partial class VerticalStartupControl : UserControl
    {
        public VerticalStartupControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Setting), typeof(VerticalStartupControl), new PropertyMetadata(null, OnSourceChanged));
        public Setting Source
        {
            get { return (Setting)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as VerticalStartupControl;
            // Clearing first means a null Source leaves the stack empty and a new Setting replaces
            // the old content instead of adding to it.
            control.StartupStack.Children.Clear();
            var setting = e.NewValue as Setting;
            if (setting != null)
            {
                control.StartupStack.Children.Add(control.CreateOptionBox(setting.Exam.Messages));
            }
        }

        private StackPanel CreateOptionBox(List<Statement> statements)
        {
            var panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.HorizontalAlignment = HorizontalAlignment.Right;
            // Orders 1, 2, 3 are added as 3, 2, 1, so in the horizontal panel the lowest Order
            // ends up at the right edge.
            foreach (var statement in statements.OrderBy(x => x.Order).Reverse())
            {
                if (statement.Type == StatementType.Text)
                {
                    // Empty or whitespace-only text adds nothing; statement types other than Text
                    // and Image are skipped entirely.
                    if (!string.IsNullOrWhiteSpace(statement.Value))
                    {
                        var textBlock = new HorizontalTextBlock();
                        textBlock.FontSize = 26;
                        textBlock.Foreground = new SolidColorBrush(Colors.Black);
                        textBlock.BorderThickness = new Thickness(0);
                        textBlock.Focusable = false;
                        textBlock.Cursor = Cursors.Arrow;
                        textBlock.CharacterMax = 30;
                        textBlock.Text = statement.Value;
                        panel.Children.Add(textBlock);
                    }
                }
                else if (statement.Type == StatementType.Image)
                {
                    var img = CreateImage(statement.Value);
                    panel.Children.Add(img);
                    // Without Expand only the plain image is added, with no buttons.
                    if (statement.Expand != null)
                    {
                        var zoomImage = CreateImage(statement.Expand);
                        zoomImage.Visibility = Visibility.Collapsed;
                        panel.Children.Add(zoomImage);

                        var buttonPanel = new StackPanel();
                        buttonPanel.Orientation = Orientation.Horizontal;
                        var originalButton = new Button();
                        originalButton.Content = "-";
                        originalButton.Width = 50;
                        // Starts in the plain state: normal image visible, "-" disabled, "+"
                        // enabled. Each handler swaps visibility and flips both buttons, so
                        // exactly one is usable. The lambdas capture locals declared inside the
                        // loop body, so each button pair controls only its own two images.
                        originalButton.IsEnabled = false;
                        var zoomButton = new Button();
                        zoomButton.Content = "+";
                        zoomButton.Width = 50;
                        originalButton.Click += (sender, e) =>
                        {
                            img.Visibility = Visibility.Visible;
                            zoomImage.Visibility = Visibility.Collapsed;
                            originalButton.IsEnabled = false;
                            zoomButton.IsEnabled = true;
                        };
                        zoomButton.Click += (sender, e) =>
                        {
                            img.Visibility = Visibility.Collapsed;
                            zoomImage.Visibility = Visibility.Visible;
                            originalButton.IsEnabled = true;
                            zoomButton.IsEnabled = false;
                        };
                        buttonPanel.Children.Add(originalButton);
                        buttonPanel.Children.Add(zoomButton);
                        panel.Children.Add(buttonPanel);
                    }
                }
            }
            return panel;
        }

        private Image CreateImage(object value)
        {
            byte[] bytes = null;
            // A string must be valid base64 or FromBase64String throws. Any other value is cast to
            // byte[], which throws for other types.
            if (value is string)
            {
                bytes = Convert.FromBase64String((string)value);
            }
            else
            {
                bytes = (byte[])value;
            }
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = new MemoryStream(bytes);
            bitmap.EndInit();
            // A frozen bitmap cannot be changed and can be used from other threads.
            if (bitmap.CanFreeze)
            {
                bitmap.Freeze();
            }
            return new Image
            {
                Source = bitmap,
                Stretch = Stretch.None,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 5)
            };
        }
    }
}
