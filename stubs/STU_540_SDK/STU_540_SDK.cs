// Stand-in for the STU_540_SDK signature-tablet device library (not available here): behaves as one connected
// 800x480 tablet that opens and closes, accepts images and settings, and never sends pen data.
using System.Drawing;
using System.Windows.Forms;

namespace STU_540_SDK
{
    public class STU_540_SDK
    {
        private const int ScreenWidth = 800;
        private const int ScreenHeight = 480;
        private const int MaxPressure = 1023;

        private bool _open;

        public delegate void FuncGetPenData(bool tip, int x, int y, int press);

        /// <summary>
        /// Pen samples from the device; this stand-in has no pen, so it never fires.
        /// </summary>
        public event FuncGetPenData OnGetPenData
        {
            add { }
            remove { }
        }

        public int ForeWidth { get; set; }
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
        public int BacklightBright { get; set; }
        public Rectangle HandwritingArea { get; set; }

        public bool IsConnectDevice() => true;

        public bool IsOpenDevice() => _open;

        /// <summary>
        /// Opens the device for the given window; always succeeds.
        /// </summary>
        public bool OpenDevice(Form form)
        {
            _open = true;
            return true;
        }

        public void CloseDevice()
        {
            _open = false;
        }

        public void ClearScreen()
        {
        }

        /// <summary>
        /// Shows an image on the device's screen; accepted while the device is open.
        /// </summary>
        public bool WriteImage(Image image, bool fast) => _open;

        /// <summary>
        /// Pen coordinates are reported in screen pixels, so the tablet and screen sizes match.
        /// </summary>
        public void GetCapability(ref Point tabletSize, ref Point screenSize, ref int maxPress)
        {
            tabletSize = new Point(ScreenWidth, ScreenHeight);
            screenSize = new Point(ScreenWidth, ScreenHeight);
            maxPress = MaxPressure;
        }
    }
}
