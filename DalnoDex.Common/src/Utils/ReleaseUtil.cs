using System.Windows;

namespace DalnoDex.Common.Utils
{
    public class ReleaseUtil
    {
        /// <summary>
        /// Debug-only elements bound to this property are always collapsed.
        /// </summary>
        public static Visibility IsDebugVisible => Visibility.Collapsed;
    }
}
