/*
 * Declares a settable flag reporting whether a page is disappearing.
 */
namespace Selritro.Core.Views.Controls
{
    public interface IContentPageVisibilityStatus
    {
        bool IsDisappearing { get; set; }
    }
}
