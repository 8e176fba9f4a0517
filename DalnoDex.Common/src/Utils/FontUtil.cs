using System.Windows.Media;

namespace DalnoDex.Common.Utils
{
    /// <summary>
    /// Font families for exam text. Each names fallbacks that Windows ships.
    /// </summary>
    public static class FontUtil
    {
        private static readonly FontFamily RegularFamily = new FontFamily("Noto Sans JP, Yu Gothic UI, Meiryo");
        private static readonly FontFamily LegacyFamily = new FontFamily("MS Gothic, Meiryo");

        public static FontFamily Regular() => RegularFamily;

        public static FontFamily Legacy() => LegacyFamily;
    }
}
