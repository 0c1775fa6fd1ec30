/*
 * Declares a single call to show a toast message, with longDuration defaulting to false.
 */
namespace Selritro.Core.Services
{
    public interface IToastService
    {
        void ShowToast(string message, bool longDuration = false);
    }
}
