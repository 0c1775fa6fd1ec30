using Selritro.Core.Common;

namespace Selritro.Core.Services
{
    public interface IStatusBarService
    {
        /// <summary>
        /// Exposes only the previous foreground mode.
        /// </summary>
        CommonEnums.StatusBarForegroundMode PreviousForegroundMode { get; }
    }
}
