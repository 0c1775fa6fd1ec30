/*
 * Declares awaitable push and pop navigation plus void reset and startup calls. The generic pushes
 * require a view-model class with a parameterless constructor and accept an optional initializer.
 * One modal overload takes a Page type instead. Numeric page targets with string ids drive the
 * other PushAsync overload and StartupPage.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.Services
{
    public interface INavigationService
    {
        // PUSH
        Task PushAsync<T>(Action<T> initialize = null) where T : class, IViewModel, new();
        Task PushAsync(int targetPage, string targetID);

        Task PushModalAsync<T>(Action<T> initialize = null) where T : class, IViewModel, new();
        Task PushModalAsync<T>() where T : Page;
        Task PushPopupAsync<T>(Action<T> initialize = null) where T : class, IViewModel, new();

        // POP
        Task PopAsync();
        Task PopAsync(int pagesToSkip);
        Task PopPopupAsync();
        Task PopAllModalsAsync();
        Task PopAllPopupsAsync();

        // ROOT
        Task PopToRootAsync(bool animate);
        Task<bool> CanGoBack();

        // SelriTro
        void ResetToStartup();
        void ResetToDiscover();
        void StartupPage(int targetPage, string targetId = null);
    }
}
