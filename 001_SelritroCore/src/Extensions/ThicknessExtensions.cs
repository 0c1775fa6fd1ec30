/*
 * Treats a Thickness side as unset when it is negative or NaN, since each check is !(side >= 0);
 * zero counts as set.
 */
using Xamarin.Forms;

namespace Selritro.Core.Extensions
{
    public static class ThicknessExtensions
    {
        /// <summary>
        /// True only when all four sides are unset: Thickness(-1) is empty, while Thickness(0) and
        /// Thickness(-1, 0, -1, -1) are not.
        /// </summary>
        public static bool IsEmpty(this Thickness self)
        {
            return !(self.Left >= 0) && !(self.Top >= 0) && !(self.Right >= 0) && !(self.Bottom >= 0);
        }

        public static bool EmptyLeft(this Thickness self)
        {
            return !(self.Left >= 0);
        }

        public static bool EmptyTop(this Thickness self)
        {
            return !(self.Top >= 0);
        }

        public static bool EmptyRight(this Thickness self)
        {
            return !(self.Right >= 0);
        }

        public static bool EmptyBottom(this Thickness self)
        {
            return !(self.Bottom >= 0);
        }
    }
}
