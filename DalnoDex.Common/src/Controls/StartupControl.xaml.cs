/*
 * Shows the opening or resume messages of an exam, built from a Setting and an IExaminationLogic.
 * Both dependency properties share one change callback, which clears the panel and rebuilds it
 * only when both values are present. Text statements become read-only rich text converted from
 * HTML, and image statements become decoded bitmaps. An image that has an expanded version gets
 * "-" and "+" buttons that switch between the two.
 */
using DalnoDex.Common.Utils;
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Setting;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// StartupControl.xaml の相互作用ロジック
    /// </summary>
    public partial class StartupControl : UserControl
    {
        /// <summary>
        /// Source and Logic share OnSourceChanged, so they can be assigned in any order and content
        /// appears once both are set.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(Setting), typeof(StartupControl), new PropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty LogicProperty =
            DependencyProperty.Register(nameof(Logic), typeof(IExaminationLogic), typeof(StartupControl), new PropertyMetadata(null, OnSourceChanged));

        public StartupControl()
        {
            InitializeComponent();
        }

        public Setting Source
        {
            get => (Setting)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StartupControl c))
                return;
            // Clearing first means each change replaces the old content, and the panel stays empty
            // while either value is null.
            c.startupStack.Children.Clear();
            if (c.Source != null && c.Logic != null)
            {
                // IsResume selects ResumeMessages over the normal opening Messages.
                c.startupStack.Children.Add(c.CreateOptionBox(c.Logic.IsResume ? c.Source.Exam.ResumeMessages : c.Source.Exam.Messages));
            }
        }
        public IExaminationLogic Logic
        {
            get => (IExaminationLogic)GetValue(LogicProperty);
            set => SetValue(LogicProperty, value);
        }
        private StackPanel CreateOptionBox(List<Statement> statements)
        {
            var parent = new StackPanel();
            parent.Orientation = Orientation.Vertical;
            foreach (var s in statements)
            {
                if (s.Type == StatementType.Text)
                {
                    // The HTML is converted to a XAML string and parsed. The cast requires its
                    // root to be a FlowDocument.
                    var xaml = XamlUtil.ConvertFromHTML(s.Value, true);
                    var rtb = new RichTextBox();
                    rtb.Document = (FlowDocument)XamlReader.Parse(xaml);
                    // Read-only, unfocusable and out of the tab order with an arrow cursor, so the
                    // text is display-only.
                    rtb.IsReadOnly = true;
                    rtb.IsTabStop = false;
                    rtb.BorderThickness = new Thickness(0);
                    rtb.IsDocumentEnabled = false;
                    rtb.Focusable = false;
                    rtb.Cursor = Cursors.Arrow;
                    rtb.Margin = new Thickness(-5, 0, 0, 5);
                    rtb.HorizontalAlignment = HorizontalAlignment.Left;
                    // A default SolidColorBrush is transparent, so the panel behind shows through.
                    rtb.Background = new SolidColorBrush();
                    // Binding to this control's Foreground makes the text follow the control's
                    // colour when it changes.
                    var binding = new Binding(nameof(Foreground))
                    {
                        Source = this
                    };
                    rtb.SetBinding(ForegroundProperty, binding);
                    parent.Children.Add(rtb);
                }
                else if (s.Type == StatementType.Image)
                {
                    var img = createImage(s.Value);
                    parent.Children.Add(img);
                    if (s.Expand != null)
                    {
                        // The expanded image sits hidden directly after the base image, and the
                        // buttons swap their visibility.
                        var zoomImage = createImage(s.Expand);
                        zoomImage.Visibility = Visibility.Collapsed;
                        parent.Children.Add(zoomImage);
                        var sp = new StackPanel();
                        sp.Orientation = Orientation.Horizontal;
                        var originalButton = new Button();
                        originalButton.Content = "-";
                        originalButton.Width = 50.0;
                        // Initially the base image is shown, so only "+" is enabled.
                        originalButton.IsEnabled = false;
                        var zoomButton = new Button();
                        zoomButton.Content = "+";
                        zoomButton.Width = 50.0;
                        // Each button disables itself and enables the other, so just one switch is
                        // available at a time.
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
                        sp.Children.Add(originalButton);
                        sp.Children.Add(zoomButton);
                        parent.Children.Add(sp);
                    }
                }
            }

            return parent;
        }

        /// <summary>
        /// Accepts either a Base64 string or raw bytes. Through dynamic, any other type fails at
        /// runtime when assigned to byte[].
        /// </summary>
        private Image createImage(dynamic value)
        {
            byte[] bytes;
            if (value is String)
            {
                bytes = Convert.FromBase64String(value);
            }
            else
            {
                bytes = value;
            }

            var bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = new MemoryStream(bytes);
            bi.EndInit();
            // A frozen bitmap becomes immutable and can be used from threads other than the one
            // that created it.
            if (bi.CanFreeze)
                bi.Freeze();
            // Stretch.None shows the bitmap at its own size, left-aligned with a 5-unit gap below.
            return new Image() { Source = bi, Stretch = Stretch.None, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0,0,0,5) };
        }
    }
}
