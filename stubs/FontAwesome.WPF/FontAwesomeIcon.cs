// Stand-in for FontAwesome.WPF (not served here): the icons the project names, each with a plain Unicode symbol in place of the icon font.
namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None,
        Minus,
        Plus,
        Play,
        Pause,
        Close,
        VolumeUp,
        CaretLeft,
    }

    internal static class IconGlyphs
    {
        public static string Of(FontAwesomeIcon icon)
        {
            switch (icon)
            {
                case FontAwesomeIcon.Minus: return "\u2212";
                case FontAwesomeIcon.Plus: return "+";
                case FontAwesomeIcon.Play: return "\u25B6";
                case FontAwesomeIcon.Pause: return "\u2016";
                case FontAwesomeIcon.Close: return "\u2715";
                case FontAwesomeIcon.VolumeUp: return "\u266A";
                case FontAwesomeIcon.CaretLeft: return "\u25C0";
                default: return string.Empty;
            }
        }
    }
}
