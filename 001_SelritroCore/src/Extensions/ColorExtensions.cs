/*
 * Converts colors to hex strings and makes copies with a new opacity; Color channels are doubles
 * from 0 to 1.
 */
using Xamarin.Forms;

namespace Selritro.Core.Extensions
{
    public static class ColorExtensions
    {
        public static string GetHexValue(this Color self)
        {
            // Each channel is scaled to 0–255 and truncated, not rounded: 0.5 gives 127, written
            // as 7F, so the result has the form #RRGGBB.
            int red = (int)(self.R * 255);
            int green = (int)(self.G * 255);
            int blue = (int)(self.B * 255);

            string hex = string.Format("#{0:X2}{1:X2}{2:X2}", red, green, blue);
            return hex;
        }

        public static string GetHexValueWithAlpha(this Color self)
        {
            int red = (int)(self.R * 255);
            int green = (int)(self.G * 255);
            int blue = (int)(self.B * 255);
            int alpha = (int)(self.A * 255);

            // Alpha is written first, giving #AARRGGBB.
            string hex = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", alpha, red, green, blue);
            return hex;
        }

        /// <summary>
        /// Returns a new color and leaves the receiver unchanged; out-of-range opacity is clamped,
        /// so 1.5 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public static Color SetOpacity(this Color self, double opacity)
        {
            if (opacity < 0)
            {
                opacity = 0;
            }
            else if (opacity > 1)
            {
                opacity = 1;
            }

            return Color.FromRgba(self.R, self.G, self.B, opacity);
        }
    }
}
