using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace DalnoDex.Core.Utils
{
    public class ScreenUtil
    {
        public static BitmapSource CopyScreen()
        {
            // SystemParameters gives sizes in device-independent units, not physical pixels.
            using (Bitmap bmp = new Bitmap((int) SystemParameters.PrimaryScreenWidth,
                (int) SystemParameters.PrimaryScreenHeight))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.CopyFromScreen(0, 0, 0, 0, bmp.Size);
                // The bitmap is converted before the using blocks dispose it.
                return Imaging.CreateBitmapSourceFromHBitmap(bmp.GetHbitmap(), System.IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }
    }
}
