using System.Windows.Input;

namespace DalnoDex.FrontEnd.BeltaLor.Utils
{
    /// <summary>
    /// Mouse cursor of the application.
    /// </summary>
    public static class CursorUtil
    {
        /// <summary>
        /// Drops any cursor that a previous screen forced on the whole application (such as a wait
        /// cursor), so the menu shows the normal one.
        /// </summary>
        public static void Clear()
        {
            Mouse.OverrideCursor = null;
        }
    }
}
