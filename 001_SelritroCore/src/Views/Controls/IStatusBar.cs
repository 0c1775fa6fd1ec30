/*
 * Declares settable status bar foreground mode and background color properties.
 */
using Selritro.Core.Common;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public interface IStatusBar
    {
		CommonEnums.StatusBarForegroundMode StatusBarForeground {get; set;}

		Color StatusBarBackground {get; set;}
    }
}
