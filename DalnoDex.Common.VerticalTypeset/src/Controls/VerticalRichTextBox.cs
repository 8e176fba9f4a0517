/*
 * Windows Forms rich edit box that can switch to vertical text layout and swallows the Return key.
 * When msftedit.dll loads, the window is created with the RICHEDIT50W class instead of the
 * default. The IsVertical setter adds or removes the ES_VERTICAL option by sending EM_SETOPTIONS
 * to the window.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    public class VerticalRichTextBox : RichTextBox
    {
        private bool _isVertical;
        private const int WM_USER = 0x0400;
        private const int ES_VERTICAL = 0x00400000;
        private const int ECOOP_OR = 0x2;
        private const int ECOOP_XOR = 0x4;
        private const int EM_SETOPTIONS = (WM_USER + 77); // http://msdn.microsoft.com/ja-jp/library/bb787975.aspx


        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr LoadLibrary(String lpFileName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(HandleRef hWnd, int msg, int wParam, int lParam);

        public VerticalRichTextBox()
        {
            KeyDown += (sender, args) =>
            {
                // KeyData includes modifiers, so only a bare Return matches; Shift+Return or
                // Ctrl+Return pass on unchanged.
                if (args.KeyData == Keys.Return)
                {
                    args.Handled = true;
                }
            };
        }
        protected override CreateParams CreateParams
        {
            get
            {
                var createParams = base.CreateParams;
                // LoadLibrary runs on every read of CreateParams; if it fails, the base class name
                // is kept.
                if (LoadLibrary("msftedit.dll") != IntPtr.Zero)
                    createParams.ClassName = "RICHEDIT50W";
                return createParams;
            }
        }
        [RefreshProperties(RefreshProperties.All)]
        [Bindable(true)]
        public bool IsVertical
        {
            get { return _isVertical; }
            set
            {
                // ECOOP_OR sets the option and ECOOP_XOR toggles it. A message is sent when
                // turning on, or when turning off from on; false over false sends nothing, so XOR
                // never switches the style on. Reading Handle creates the window if it does not
                // exist yet.
                if (value || _isVertical)
                    SendMessage(new HandleRef(this, Handle), EM_SETOPTIONS, value ? ECOOP_OR : ECOOP_XOR, ES_VERTICAL);
                _isVertical = value;
            }
        }
    }
}
