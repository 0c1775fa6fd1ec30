using Selritro.Core.Common;

namespace Selritro.Core.Views.Controls
{
	/// <summary>
	/// Pages exposing how status bar foreground content is drawn.
	/// </summary>
	public interface IStatusBar
    {
		CommonEnums.StatusBarForegroundMode StatusBarForeground {get; set;}
    }
}
