// Stand-in for FontAwesome.WPF (not served here): the scalable icon element, a symbol stretched to the element's size.
using System.Windows;
using System.Windows.Controls;

namespace FontAwesome.WPF
{
    public class ImageAwesome : Viewbox
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(FontAwesomeIcon), typeof(ImageAwesome),
            new PropertyMetadata(FontAwesomeIcon.None, (d, e) => ((ImageAwesome)d)._glyph.Text = IconGlyphs.Of((FontAwesomeIcon)e.NewValue)));

        private readonly TextBlock _glyph = new TextBlock();

        public ImageAwesome()
        {
            Child = _glyph;
        }

        public FontAwesomeIcon Icon
        {
            get => (FontAwesomeIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }
}
