/*
 * Declares status bar coloring: set a background and a foreground mode, reset them for a
 * NavigationPage, and expose the previous values.
 */
using Selritro.Core.Common;
using Xamarin.Forms;

namespace Selritro.Core.Services
{
    public interface IStatusBarService
    {
        CommonEnums.StatusBarForegroundMode PreviousForegroundMode { get; }

        Color PreviousBackgroundColor { get; }

        void SetColor(Color background, CommonEnums.StatusBarForegroundMode foreground);

        void Reset(NavigationPage page, Color background, CommonEnums.StatusBarForegroundMode foreground);
    }
}
