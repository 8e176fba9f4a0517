using System.Windows.Controls;

namespace DalnoDex.Common.Utils
{
    /// <summary>
    /// In-app clipboard: text cut or copied inside the exam stays in the program and never
    /// reaches the system clipboard.
    /// </summary>
    public static class InternalClipboardUtil
    {
        private static string _text = string.Empty;

        public static string GetText() => _text;

        public static void SetText(string text) => _text = text ?? string.Empty;

        public static void Clear() => _text = string.Empty;

        /// <summary>
        /// Puts the selection into the in-app clipboard and removes it from the box.
        /// </summary>
        public static void AppCut(this TextBox textBox)
        {
            if (textBox.SelectionLength == 0 || textBox.IsReadOnly)
                return;
            SetText(textBox.SelectedText);
            textBox.SelectedText = string.Empty;
        }

        /// <summary>
        /// Puts the selection into the in-app clipboard.
        /// </summary>
        public static void AppCopy(this TextBox textBox)
        {
            if (textBox.SelectionLength == 0)
                return;
            SetText(textBox.SelectedText);
        }
    }
}
