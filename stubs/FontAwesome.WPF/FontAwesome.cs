// Stand-in for FontAwesome.WPF (not served here): the text icon element and its XAML namespace; no icon font is shipped.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    /// <summary>
    /// A TextBlock showing the symbol of its Icon, so Foreground and FontSize style it as text.
    /// </summary>
    public class FontAwesome : TextBlock
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(FontAwesomeIcon), typeof(FontAwesome),
            new PropertyMetadata(FontAwesomeIcon.None, (d, e) => ((FontAwesome)d).Text = IconGlyphs.Of((FontAwesomeIcon)e.NewValue)));

        public FontAwesomeIcon Icon
        {
            get => (FontAwesomeIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }
}
