/*
 * Subtracts the ceiling of a tenth of the font size from a measure: font size 14 takes 2 off, so
 * 40 becomes 38.
 */
using System;
namespace Selritro.Core.Helpers
{
    public static class FontHelper
    {
        public static double CompensateLineHeight(double measure, double fontSize)
        {
            return measure - Math.Ceiling(0.1 * fontSize);
        }
    }
}
