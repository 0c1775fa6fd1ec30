/*
 * Clamps a value into [min, max]; if min exceeds max, max is returned.
 */
using System;
namespace Selritro.Core.Extensions
{
    public static class DoubleExtensions
    {
        public static double Clamp(this double self, double min, double max)
        {
            return Math.Min(max, Math.Max(self, min));
        }
    }
}
