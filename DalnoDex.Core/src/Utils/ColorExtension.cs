/*
 * Converts a WPF color's byte channels to hue (degrees), saturation and value by scaling each
 * channel to 0..1 and comparing the largest and smallest.
 */
using DalnoDex.Core.Utils;
using System.Linq;

namespace DalnoDex.Core.Utils
{
    public static class ColorExtension
    {
        public static HSVColor ToHSV(this System.Windows.Media.Color c)
        {
            var red = c.R / 255.0F;
            var green = c.G / 255.0F;
            var blue = c.B / 255.0F;

            float[] arr = new[] { red, green, blue };
            float max = arr.Max();
            float min = arr.Min();

            float h;
            // Grays have no hue, and this branch also avoids dividing by a zero max - min.
            if (max == min)
            {
                h = 0;
            }
            else if (max == red)
            {
                // Adding 360 before the modulo keeps hue non-negative, e.g. magenta (1,0,1) gives
                // (-60+360)%360 = 300.
                h = (60 * (green - blue) / (max - min) + 360) % 360;
            }
            else if (max == green)
            {
                h = 60 * (blue - red) / (max - min) + 120;
            }
            else
            {
                h = 60 * (red - green) / (max - min) + 240;
            }

            float s;
            // Black has max 0, so saturation is fixed at 0 rather than divided by zero.
            if (max == 0)
            {
                s = 0;
            }
            else
            {
                s = (max - min) / max;
            }

            float v = max;

            return new HSVColor() { H = h, S = s, V = v };
        }
    }
}
