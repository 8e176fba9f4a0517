/*
 * Shows a Base64-encoded image inside WPF flowing text. Whenever Base64Source changes, the
 * callback decodes the string, loads it into a BitmapImage through a MemoryStream, wraps that in
 * an Image control and puts it in Child. Width, Height, Stretch and StretchDirection are copied
 * onto that Image at that moment. They have no callbacks, so changing them later does not reach an
 * Image already built.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalnoDex.Common.Inline
{
    /// <summary>
    /// Makes the XAML element content set Base64Source, so the encoded text can be written between
    /// the tags.
    /// </summary>
    [ContentProperty("Base64Source")]
    public class InlineImage : InlineUIContainer
    {
        /// <summary>
        /// NaN means no explicit size; the callback then leaves the Image width unset so it sizes
        /// itself.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(nameof(Width), typeof(double), typeof(InlineImage),
           new FrameworkPropertyMetadata(double.NaN));

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register(nameof(Height), typeof(double), typeof(InlineImage),
           new FrameworkPropertyMetadata(double.NaN));

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        /// <summary>
        /// Default Uniform scales the picture to fit while keeping its aspect ratio.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register(nameof(Stretch), typeof(Stretch), typeof(InlineImage),
            new FrameworkPropertyMetadata(Stretch.Uniform));

        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        public static readonly DependencyProperty StretchDirectionProperty = DependencyProperty.Register(nameof(StretchDirection), typeof(StretchDirection), typeof(InlineImage),
            new FrameworkPropertyMetadata(StretchDirection.Both));

        public StretchDirection StretchDirection
        {
            get { return (StretchDirection)GetValue(StretchDirectionProperty); }
            set { SetValue(StretchDirectionProperty, value); }
        }

        /// <summary>
        /// The only property with a change callback; setting it is what builds the image.
        /// </summary>
        public static readonly DependencyProperty Base64SourceProperty = DependencyProperty.Register(nameof(Base64Source), typeof(string), typeof(InlineImage),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnBase64SourceChanged)));

        public string Base64Source
        {
            get { return (string)GetValue(Base64SourceProperty); }
            set { SetValue(Base64SourceProperty, value); }
        }

        private static void OnBase64SourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var inlineImage = (InlineImage)sender;
            // The value must be non-null, valid Base64: Trim on null throws NullReferenceException
            // and bad input makes FromBase64String throw FormatException.
            var decoded = Convert.FromBase64String(inlineImage.Base64Source.Trim());
            var stream = new MemoryStream(decoded);
            var img = new BitmapImage();
            img.BeginInit();
            // The stream is set between BeginInit and EndInit, as BitmapImage requires for its
            // source properties.
            img.StreamSource = stream;
            img.EndInit();

            var image = new System.Windows.Controls.Image
            {
                Source = img,
                Stretch = inlineImage.Stretch,
                StretchDirection = inlineImage.StretchDirection,
            };
            // Only explicit sizes are copied; with Width 120 and Height NaN, the Image gets width
            // 120 and keeps its automatic height.
            if (!double.IsNaN(inlineImage.Width))
            {
                image.Width = inlineImage.Width;
            }
            if (!double.IsNaN(inlineImage.Height))
            {
                image.Height = inlineImage.Height;
            }

            // Each change replaces the previous Image with a new one.
            inlineImage.Child = image;
        }
    }
}
