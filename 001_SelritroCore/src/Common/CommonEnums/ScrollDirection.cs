/*
 * Two scroll directions, Upwards being 0 and Downwards 1.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum ScrollDirection
    {
        Upwards,
        Downwards
    }
}
