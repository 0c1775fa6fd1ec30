/*
 * Ripple effect shapes, each pairing rectangle or circle with light or dark.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum RippleShape
    {
        RectangleDark,
        RectangleLight,
        CircleLight,
        CircleDark
    }
}
