/*
 * Status bar foreground modes, Light being 0 and Dark 1.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum StatusBarForegroundMode
    {
        Light,
        Dark
    }
}
