/*
 * Binds a typed view model to a popup page and runs the same load or refresh flow as
 * ContentPageBase when it appears. The constructor sets a short scale animation and the background
 * from resources. OnAppearing saves the status bar colours the service reports as previous and
 * forces a light foreground, and OnDisappearing restores them.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Selritro.Core.Common;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Common.CommonEnums;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Selritro.Core.Views.Base
{
    public partial class PopupPageBase<TViewModel> : PopupPage where TViewModel : ViewModelBase
    {
        /// <summary>
        /// Status bar state captured on appearing and restored on disappearing.
        /// </summary>
        private Color previousStatusBackground;
        private StatusBarForegroundMode previousStatusForeground;
        private readonly IStatusBarService statusBarService;
        protected TViewModel ViewModel { get; private set; }
        public bool IsDisappearing { get; set; }

        public PopupPageBase(IViewModel vm)
        {
            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.1,
                ScaleOut = 0.8,
                DurationIn = 100,
                DurationOut = 100,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true
            };

            // Resolved once and used below without a null check, so an IStatusBarService must be
            // registered before popups appear.
            statusBarService = DependencyService.Get<IStatusBarService>();
            BackgroundColor = (Color)Application.Current.Resources["PopupPageBackground"];

            BindingContext = vm;
        }

        protected override void OnBindingContextChanged()
        {
            this.ViewModel = this.BindingContext as TViewModel;
            base.OnBindingContextChanged();
        }

        protected override async void OnAppearing()
        {
            IsDisappearing = false;

            previousStatusBackground = statusBarService.PreviousBackgroundColor;
            previousStatusForeground = statusBarService.PreviousForegroundMode;
            // Keeps the underlying background but forces a light foreground while the popup is
            // shown.
            statusBarService.SetColor(previousStatusBackground, StatusBarForegroundMode.Light);

            base.OnAppearing();

            if (ViewModel != null)
            {
                // Unlike ContentPageBase there is no OnCreated step; the attach hook runs before
                // each load.
                OnAttached();

                if (!IsDisappearing)
                {
                    await LoadViewModel();
                }
            }
        }

        protected override void OnDisappearing()
        {
            IsDisappearing = true;
            // Restores the colours saved in OnAppearing before the detach hook runs.
            statusBarService.SetColor(previousStatusBackground, previousStatusForeground);

            if (ViewModel != null)
            {
                OnDetached();
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// A full load runs while ForceLoad is set, otherwise a refresh, each gated by Preload's
        /// result and by IsDisappearing after the await; a false Preload keeps ForceLoad set for
        /// the next appearance.
        /// </summary>
        protected virtual async Task LoadViewModel()
        {
            if (ViewModel.ForceLoad)
            {
                if (await ViewModel.Preload())
                {
                    if (!IsDisappearing)
                    {
                        ViewModel.Load();
                        ViewModel.ForceLoad = false;
                        OnViewModelLoaded(false);
                        await ViewModel.Postload();
                    }
                }
            }
            else if (ViewModel.NeedRefresh())
            {
                if (await ViewModel.Preload(true))
                {
                    if (!IsDisappearing)
                    {
                        ViewModel.Refresh();
                        OnViewModelLoaded(true);
                    }
                }
            }
        }

        protected virtual void OnViewModelLoaded(bool isRefresh)
        { }

        protected virtual void OnAttached()
        { }

        protected virtual void OnDetached()
        { }
    }
}
