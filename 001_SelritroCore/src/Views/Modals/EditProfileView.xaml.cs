/*
 * Drives an avatar cropping overlay on the profile edit page. It shows or hides the overlay when
 * the view model's ShowAvatarResizeView flag changes. When the save button is clicked, it passes
 * the crop rectangle back to the view model. Handlers are attached in OnAttached and removed in
 * OnDetached. A new crop control is built each time the overlay opens and dropped when it closes,
 * and the status bar turns black while the overlay is visible.
 */
using System;
using Selritro.Core.Common;
using Selritro.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.Views.Base;
using System.ComponentModel;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Controls;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfileView : ContentPageBase<EditProfileViewModel>
    {
        private readonly IStatusBarService statusBarService;

        /// <summary>
        /// Holds a crop control only while the overlay is open and is null otherwise, so save
        /// clicks do nothing while the overlay is hidden.
        /// </summary>
        private CropImageView cropView;

        public EditProfileView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            statusBarService = DependencyService.Get<IStatusBarService>();
            name.Keyboard = Keyboard.Create(KeyboardFlags.All);
        }

        protected override void OnAttached()
        {
            if(ViewModel != null)
            {
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

            saveCroppedAvatar.Clicked += SaveCroppedAvatar_Clicked;
        }

        protected override void OnDetached()
        {
            if(ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            saveCroppedAvatar.Clicked -= SaveCroppedAvatar_Clicked;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.ShowAvatarResizeView):
                    // The IsVisible checks stop a repeated notification with the same value from
                    // building a second crop view or replaying the fade.
                    if (ViewModel.ShowAvatarResizeView && !avatarResizeView.IsVisible)
                    {
                        ShowAvatarResizeView();
                    }
                    else if (!ViewModel.ShowAvatarResizeView && avatarResizeView.IsVisible)
                    {
                        HideAvatarResizeView();
                    }
                    break;
            }
        }

        private void SaveCroppedAvatar_Clicked(object sender, EventArgs e)
        {
            if (cropView != null)
            {
                ViewModel.SaveCropParameters(cropView.GetCropRectangle());
            }
        }

        private async void ShowAvatarResizeView()
        {
            cropView = new CropImageView();
            cropView.ImageSize = ViewModel.ImageSize;
            // The binding names a path with no source, so it resolves against the binding context
            // the crop view inherits once it is placed in the container.
            cropView.SetBinding(CropImageView.SourceProperty, new Binding(nameof(ViewModel.AvatarPreview)));
            cropViewContainer.Content = cropView;
            // The overlay is made visible before the fade, because the fade would not be seen
            // while it is still hidden.
            avatarResizeView.IsVisible = true;
            await avatarResizeView.FadeTo(1, 100);
            statusBarService.SetColor(Xamarin.Forms.Color.Black, CommonEnums.StatusBarForegroundMode.Light);
        }

        private async void HideAvatarResizeView()
        {
            await avatarResizeView.FadeTo(0, 100);
            // The overlay is hidden only after the fade-out ends, and the crop view is cleared so
            // the next show starts fresh.
            avatarResizeView.IsVisible = false;
            cropViewContainer.Content = null;
            cropView = null;
            // Restores the page's own status bar colours, replacing the black bar used by the
            // overlay.
            statusBarService.SetColor(StatusBarBackground, StatusBarForeground);
        }
    }
}
