using System;
using System.Windows.Media;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// A colour as hue (degrees, 0 up to 360), saturation and value (0 to 1).
    /// </summary>
    public class HSVColor
    {
        public float H { get; set; }
        public float S { get; set; }
        public float V { get; set; }

        public Color ToRGB()
        {
            float r, g, b;
            // Hue is wrapped into [0, 360) even when negative, then split into six 60° sectors.
            // For example, H = -30 gives h = 5.5, sector 5, f = 0.5.
            var h = ((H % 360) + 360) % 360 / 60;
            var i = (int)Math.Floor(h) % 6;
            var f = h - (float)Math.Floor(h);
            var p = V * (1 - S);
            var q = V * (1 - S * f);
            var t = V * (1 - S * (1 - f));
            switch (i)
            {
                case 0: r = V; g = t; b = p; break;
                case 1: r = q; g = V; b = p; break;
                case 2: r = p; g = V; b = t; break;
                case 3: r = p; g = q; b = V; break;
                case 4: r = t; g = p; b = V; break;
                default: r = V; g = p; b = q; break;
            }
            return Color.FromRgb(ToByte(r), ToByte(g), ToByte(b));
        }

        private static byte ToByte(float value)
        {
            // S and V are not range-checked here, so each channel is clamped to 0..1 before
            // scaling to 0..255.
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255);
        }
    }
}
