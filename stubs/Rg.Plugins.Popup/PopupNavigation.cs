// Stand-in for the Rg.Plugins.Popup package, which no registry here serves: the popup stack. It keeps the pages
// in order and raises their Appearing and Disappearing; showing them on screen is left to a host.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Pushes and pops popup pages.
    /// </summary>
    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushing;

        event EventHandler<PopupNavigationEventArgs> Pushed;

        event EventHandler<PopupNavigationEventArgs> Popping;

        event EventHandler<PopupNavigationEventArgs> Popped;

        /// <summary>
        /// Open popups, bottom first.
        /// </summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    /// <summary>
    /// The page a push or pop is about.
    /// </summary>
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }

        public bool IsAnimated { get; }
    }

    /// <summary>
    /// Holds the app-wide popup navigation.
    /// </summary>
    public static class PopupNavigation
    {
        private static IPopupNavigation instance;

        public static IPopupNavigation Instance => instance ?? (instance = new PopupNavigationStack());

        /// <summary>
        /// Lets a host or test put its own navigation in place (null restores a fresh default one).
        /// </summary>
        public static void SetInstance(IPopupNavigation navigation)
        {
            instance = navigation;
        }
    }

    /// <summary>
    /// The default navigation: a plain stack that sends the pages' lifecycle calls. Animations take no time.
    /// </summary>
    public class PopupNavigationStack : IPopupNavigation
    {
        private readonly List<PopupPage> stack = new List<PopupPage>();
        private readonly HashSet<PopupPage> parented = new HashSet<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Pushing;

        public event EventHandler<PopupNavigationEventArgs> Pushed;

        public event EventHandler<PopupNavigationEventArgs> Popping;

        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            if (stack.Contains(page))
            {
                throw new InvalidOperationException("The page is already in the popup stack.");
            }

            var args = new PopupNavigationEventArgs(page, animate);
            Pushing?.Invoke(this, args);

            // Parented to the application so dynamic resources resolve as they do on a device.
            if (page.Parent == null && Application.Current != null)
            {
                page.Parent = Application.Current;
                parented.Add(page);
            }

            // The page is on the stack before it appears, so its OnAppearing may already pop it.
            stack.Add(page);
            ((IPageController)page).SendAppearing();

            Pushed?.Invoke(this, args);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
            {
                throw new InvalidOperationException("The popup stack is empty.");
            }
            return RemovePageAsync(stack[stack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            if (stack.Count == 0)
            {
                throw new InvalidOperationException("The popup stack is empty.");
            }
            while (stack.Count > 0)
            {
                await RemovePageAsync(stack[stack.Count - 1], animate);
            }
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            if (!stack.Contains(page))
            {
                throw new InvalidOperationException("The page is not in the popup stack.");
            }

            var args = new PopupNavigationEventArgs(page, animate);
            Popping?.Invoke(this, args);

            // Taken off first, so a pop started from its OnDisappearing cannot remove it twice.
            stack.Remove(page);
            ((IPageController)page).SendDisappearing();

            if (parented.Remove(page))
            {
                page.Parent = null;
            }

            Popped?.Invoke(this, args);
            return Task.CompletedTask;
        }
    }
}
