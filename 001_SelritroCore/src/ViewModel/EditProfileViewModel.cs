/*
 * Drives a profile editing screen where the user changes name, bio and avatar and sends them to
 * the web API. PreloadData seeds an editable copy and the avatar images. Picking or taking a photo
 * opens a resize view, and SaveCropParameters turns its crop rectangle into the pending avatar.
 * UpdateProfileCommand uploads the changes, syncs the stored logged-in user and navigates back.
 * CanGoBack closes open overlays first and asks before dropping unsaved edits; the IsSilentlyBusy
 * flag keeps commands from running over each other.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Selritro.Core.Models;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Services;
using Selritro.Core.Services.ImageResizerService;
using Selritro.Core.Common;
using Selritro.Core.Strings;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Selritro.Core.ViewModel
{
    public class EditProfileViewModel : ViewModelBase
    {        
        /// <summary>
        /// Passed to RaisePropertyChanged by ShowAvatarResizeView instead of nameof, so it must
        /// match that property's name for bindings to refresh.
        /// </summary>
        public const string ShowAvatarResizeViewPropertyName = "ShowAvatarResizeView";
        /// <summary>
        /// MessagingCenter key that carries either the saved profile from the API or null when the
        /// page is left without saving.
        /// </summary>
        public const string UPDATE_PROFILE_MESSAGE = "updateProfile";
        public const string TAKE_PHOTO_MENU_OPTION = "TakePhoto";
        public const string CHOOSE_PHOTO_MENU_OPTION = "ChoosePhoto";

        private readonly ISettingsService settingsService;
        private readonly IDialogService dialogService;
        private readonly IImageResizerService resizeService;

        #region members

        UserDetail preloadData;
        Models.UserEditableProfile user;
        ImageSource avatarSource;
        ImageSource avatarBackgroundSource;
        ImageSource avatarPreview;
        /// <summary>
        /// Uncropped bytes shown in the resize view; SaveCropParameters moves them to
        /// avatarFinalBytes, which the upload sends together with cropParameters.
        /// </summary>
        byte[] avatarPreviewBytes;
        byte[] avatarFinalBytes;
        RectangleD cropParameters;
        bool showAvatarResizeView;
        bool showAvatarSelectionMenu;
        /// <summary>
        /// Set after a successful upload so that CanGoBack lets the page close without another
        /// unsaved-changes prompt.
        /// </summary>
        bool savedChanges;

        #endregion members

        #region constructors

        public EditProfileViewModel()
        {
            settingsService = DependencyService.Get<ISettingsService>();
            dialogService = DependencyService.Get<IDialogService>();
            resizeService = DependencyService.Get<IImageResizerService>();

            InitializeCommands();
        }

        #endregion constructors

        #region properties

        public UserDetail PreloadData
        {
            get { return preloadData; }
            // Requires a non-null value, since its fields are read at once. User gets its own copy
            // so that edits can later be compared against the preloaded name and bio to detect
            // changes.
            set
            {
                preloadData = value;

                User = new Models.UserEditableProfile()
                {
                    Avatar = preloadData.Avatar,
                    Name = preloadData.Name,
                    Bio = preloadData.Bio
                };

                // The foreground and blurred background both start from the same server URL: the
                // avatar prefix plus the stored avatar path.
                AvatarSource = new UriImageSource()
                {
                    Uri = new Uri(CommonSettings.PREFIX_AVATAR_USER_IMAGE + preloadData.Avatar)
                };

                AvatarBackgroundSource = new UriImageSource()
                {
                    Uri = new Uri(CommonSettings.PREFIX_AVATAR_USER_IMAGE + preloadData.Avatar)
                };

                RaisePropertyChanged(nameof(PreloadData));
            }
        }

        public Models.UserEditableProfile User
        {
            get { return user; }
            set
            {
                user = value;
                RaisePropertyChanged(nameof(User));
            }
        }

        public ImageSource AvatarPreview
        {
            get { return avatarPreview; }
            set
            {
                avatarPreview = value;
                RaisePropertyChanged(nameof(AvatarPreview));
            }
        }

        public bool ShowAvatarResizeView
        {
            get { return showAvatarResizeView; }
            // Hiding the view discards the preview image and its bytes, so any caller wanting to
            // keep them must copy them first.
            set
            {
                showAvatarResizeView = value;
                if (!showAvatarResizeView)
                {
                    AvatarPreview = null;
                    avatarPreviewBytes = null;
                }
                RaisePropertyChanged(ShowAvatarResizeViewPropertyName);
            }
        }

        public ImageSource AvatarSource
        {
            get { return avatarSource; }
            set
            {
                avatarSource = value;
                RaisePropertyChanged(nameof(AvatarSource));
            }
        }

        public ImageSource AvatarBackgroundSource
        {
            get { return avatarBackgroundSource; }
            set
            {
                avatarBackgroundSource = value;
                RaisePropertyChanged(nameof(AvatarBackgroundSource));
            }
        }

        public bool ShowAvatarSelectionMenu
        {
            get { return showAvatarSelectionMenu; }
            set
            {
                showAvatarSelectionMenu = value;
                RaisePropertyChanged(nameof(ShowAvatarSelectionMenu));
            }
        }

        /// <summary>
        /// Width and height of the image loaded into the resize view, taken from the resizer
        /// service when a new avatar file arrives.
        /// </summary>
        public Size ImageSize { get; set; }

        #endregion properties

        #region commands

        public Command<string> OptionSelectedCommand { get; private set; }
        public Command UpdateProfileCommand { get; private set; }
        public Command CloseAvatarResizeViewCommand { get; private set; }
        public Command ShowAvatarSelectionMenuCommand { get; private set; }

        private void InitializeCommands()
        {
            this.OptionSelectedCommand = new Command<string>(
                (o) => { OptionSelectedCommandExecute(o); }
            );

            this.UpdateProfileCommand = new Command(
                () => { UpdateProfileCommandExecute(); }
            );

            this.CloseAvatarResizeViewCommand = new Command(
                () => { CloseAvatarResizeViewCommandExecute(); }
            );

            this.ShowAvatarSelectionMenuCommand = new Command(
                () => { ShowAvatarSelectionMenuCommandExecute(); }
            );
        }

        #endregion commands

        #region ViewModelBase Methods

        /// <summary>
        /// Writes the backing fields directly, so no property-changed events fire. preloadData,
        /// user, cropParameters and ImageSize keep their values.
        /// </summary>
        public override void ClearBindingContext()
        {
            avatarSource = null;
            avatarBackgroundSource = null;
            avatarPreview = null;
            avatarPreviewBytes = null;
            avatarFinalBytes = null;
            showAvatarResizeView = false;
            showAvatarSelectionMenu = false;
            savedChanges = false;
        }

        /// <summary>
        /// Back navigation peels off one layer per press. The selection menu is closed first, then
        /// the resize view, each returning false to stay on the page. Only then are unsaved edits
        /// checked.
        /// </summary>
        public override async Task<bool> CanGoBack()
        {
            if (showAvatarSelectionMenu)
            {
                ShowAvatarSelectionMenu = false;
                return false;
            }

            if (showAvatarResizeView)
            {
                ShowAvatarResizeView = false;
                return false;
            }

            if (savedChanges)
            {
                return true;
            }

            // None stays the result when nothing changed, so the page closes without asking.
            var result = CommonEnums.MessageBoxResult.None;
            // A change is either a cropped new avatar with bytes, or a name or bio differing from
            // the preloaded values. Example: preloaded name "Ana", edited to "Anna", gives a
            // change even with no new avatar.
            if ((cropParameters != null && avatarFinalBytes != null && avatarFinalBytes.Length > 0)
                || (user.Name != preloadData.Name || user.Bio != preloadData.Bio))
            {
                result = await dialogService.ShowExtendedDialogAsync(Strings.Strings.EditProfile, Strings.Strings.LoseChangesWarning,
                                                                           CommonEnums.MessageBoxButton.OKCancel,
                                                                           Strings.Strings.LoseChangesOk, "Yes", "No",
                                                                           Strings.Strings.LoseChangesCancel);
            }
            if (result == CommonEnums.MessageBoxResult.None || result == CommonEnums.MessageBoxResult.OK)
            {
                // A null payload tells subscribers the profile was left without a saved update.
                MessagingCenter.Send(this, UPDATE_PROFILE_MESSAGE, (Models.UserEditableProfile)null);
                return true;
            }

            return false;
        }

        #endregion ViewModelBase Methods

        #region private methods

        /// <summary>
        /// The menu is closed before either action starts, and any other option string just closes
        /// it.
        /// </summary>
        private void OptionSelectedCommandExecute(string option)
        {
            ShowAvatarSelectionMenu = false;

            if (option == TAKE_PHOTO_MENU_OPTION)
            {
                TakePhoto();
                return;
            }

            if (option == CHOOSE_PHOTO_MENU_OPTION)
            {
                ChoosePhoto();
                return;
            }
        }

        private async void TakePhoto()
        {
            // The busy flag blocks a second tap from starting a parallel capture while the camera
            // or permission dialogs are open.
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;

            try
            {
            // The media plugin must be initialized before it can take a photo.
            await CrossMedia.Current.Initialize();

            //  camera permission
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            // Each permission is requested only when its current status is not Granted, and the
            // request result replaces the status used below.
            if (cameraStatus != PermissionStatus.Granted)
            {
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            }

            //  storage permission
            var storageStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (storageStatus != PermissionStatus.Granted)
            {
                storageStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
            }

            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                // The camera is asked for a JPEG on the front camera, scaled so the longer side is
                // at most 1000 pixels, at quality 90.
                var options = new StoreCameraMediaOptions
                {
                    Directory = "Selritro",
                    Name = "sample.jpg",
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1000,
                    CompressionQuality = 90,
                    DefaultCamera = CameraDevice.Front
                };
                MediaFile file = await CrossMedia.Current.TakePhotoAsync(options);
                NewAvatarFromFile(file);
            }
            else
            {
                // Permission denied
                if (Device.RuntimePlatform == "iOS")
                {
                    // When a permission is denied on iOS, the app's settings page is opened. On
                    // other platforms nothing else happens.
                    AppInfo.ShowSettingsUI();
                }
            }
            }
            catch (Exception)
            {
                // Any failure in init, permissions or capture ends in one generic load-avatar
                // error dialog. The finally block then clears the busy flag.
                await dialogService.ShowDialogAsync(Strings.Strings.Oooops, Strings.Strings.LoadAvatarError, Strings.Strings.Ok);
            }
            finally
            {
                IsSilentlyBusy = false;
            }
        }

        private async void ChoosePhoto()
        {
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;

            // Same flow as TakePhoto, but for picking from the gallery, with photos and
            // storage-read permissions.
            await CrossMedia.Current.Initialize();

            //  photos permission
            var photosStatus = await Permissions.CheckStatusAsync<Permissions.Photos>();
            if (photosStatus != PermissionStatus.Granted)
            {
                photosStatus = await Permissions.RequestAsync<Permissions.Photos>();
            }

            //  storage permission
            var storageStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (storageStatus != PermissionStatus.Granted)
            {
                storageStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            }

            if (photosStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                // Picked images use the same 1000-pixel cap and quality 90 as camera shots.
                var options = new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1000,
                    CompressionQuality = 90
                };
                MediaFile file = await CrossMedia.Current.PickPhotoAsync(options);
                NewAvatarFromFile(file);
            }
            else
            {
                // Permission denied
                if (Device.RuntimePlatform == "iOS")
                {
                    AppInfo.ShowSettingsUI();
                }
            }
            IsSilentlyBusy = false;
        }

        /// <summary>
        /// Overload for Essentials FileResult. Unlike the MediaFile overload, it runs the bytes
        /// through MaxResizeImage to fit within 1000 by 1000, and previews the resized bytes.
        /// </summary>
        private async void NewAvatarFromFile(FileResult file)
        {
            if (file != null)
            {
                byte[] fileBytes = null;
                using (var stream = await file.OpenReadAsync())
                {
                    fileBytes = ReadFully(stream);
                }

                ResizedImage resizedImage = resizeService.MaxResizeImage(fileBytes, 1000f, 1000f);

                ImageSize = resizedImage.Size;

                if (Device.RuntimePlatform == "Android")
                {
                    try
                    {
                        // The lambda builds a new MemoryStream over the same array each time the
                        // image source is read, so the preview can be loaded more than once.
                        AvatarPreview = ImageSource.FromStream(() => new MemoryStream(resizedImage.ImageBytes));
                        avatarPreviewBytes = resizedImage.ImageBytes;
                        ShowAvatarResizeView = true;
                    }
                    catch
                    {
                        try
                        {
                            // On Android a failed preview is retried once after a forced full
                            // garbage collection. A second failure shows the error dialog instead
                            // of throwing.
                            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                            AvatarPreview = ImageSource.FromStream(() => new MemoryStream(resizedImage.ImageBytes));
                            avatarPreviewBytes = resizedImage.ImageBytes;
                            ShowAvatarResizeView = true;
                        }
                        catch
                        {
                            await DependencyService.Get<IDialogService>().ShowDialogAsync(Strings.Strings.Oooops, Strings.Strings.LoadAvatarError, Strings.Strings.Ok);
                        }
                        
                    }                   
                }
                else
                {
                    // Off Android, the preview properties are set through the main thread's
                    // dispatcher, since they drive bound UI.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AvatarPreview = ImageSource.FromStream(() => new MemoryStream(resizedImage.ImageBytes));
                        avatarPreviewBytes = resizedImage.ImageBytes;
                        ShowAvatarResizeView = true;
                    });
                }
            }

            return;
        }

        private async void NewAvatarFromFile(MediaFile file)
        {
            if (file != null)
            {
                byte[] fileBytes = null;
                // The stream has its rotation fixed for external storage, so the bytes match how
                // the photo should be displayed.
                using (Stream stream = file.GetStreamWithImageRotatedForExternalStorage())
                {
                    fileBytes = ReadFully(stream);
                }

                // The size is only measured here, because the plugin options already capped the
                // image at 1000 pixels.
                ImageSize = resizeService.Size(fileBytes);

                if (Device.RuntimePlatform == "Android")
                {
                    try
                    {
                        AvatarPreview = ImageSource.FromStream(() => new MemoryStream(fileBytes));
                        avatarPreviewBytes = fileBytes;
                        ShowAvatarResizeView = true;
                    }
                    catch
                    {
                        try
                        {
                            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                            AvatarPreview = ImageSource.FromStream(() => new MemoryStream(fileBytes));
                            avatarPreviewBytes = fileBytes;
                            ShowAvatarResizeView = true;
                        }
                        catch
                        {
                            await DependencyService.Get<IDialogService>().ShowDialogAsync(Strings.Strings.Oooops, Strings.Strings.LoadAvatarError, Strings.Strings.Ok);
                        }                        
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AvatarPreview = ImageSource.FromStream(() => new MemoryStream(fileBytes));
                        avatarPreviewBytes = fileBytes;
                        ShowAvatarResizeView = true;
                    });
                }
                // The file can be disposed right after reading, since the image sources capture
                // the byte array, not the file.
                file.Dispose();
            }
        }

        /// <summary>
        /// Called with the rectangle chosen in the resize view. The cropped bytes are used only for
        /// display; the upload sends the full bytes plus this rectangle.
        /// </summary>
        public void SaveCropParameters(RectangleD cropParams)
        {
            cropParameters = cropParams;

            byte[] cropedAvatar = resizeService.Crop(avatarPreviewBytes, cropParameters);

            // Both avatar images get their own stream factory over the same cropped array, so each
            // gets a fresh stream.
            AvatarSource = ImageSource.FromStream(() => new MemoryStream(cropedAvatar));
            AvatarBackgroundSource = ImageSource.FromStream(() => new MemoryStream(cropedAvatar));

            // This copy must come before the resize view is hidden, because hiding it also clears
            // avatarPreviewBytes.
            avatarFinalBytes = avatarPreviewBytes;
            avatarPreviewBytes = null;

            ShowAvatarResizeView = false;
        }

        /// <summary>
        /// Uses the same change test as CanGoBack. With no changes it just navigates back without
        /// calling the API.
        /// </summary>
        private async void UpdateProfileCommandExecute()
        {
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;

            if ((cropParameters != null && avatarFinalBytes != null && avatarFinalBytes.Length > 0)
                || (user.Name != preloadData.Name || user.Bio != preloadData.Bio))
            {
                // An emptied name is rejected locally when one existed before. The old name is
                // restored and no request is sent. Example: "Ana" cleared to "" gets "Ana" back
                // and an error dialog.
                if (string.IsNullOrEmpty(user.Name) && !string.IsNullOrEmpty(preloadData.Name))
                {
                    User.Name = preloadData.Name;
                    await dialogService.ShowDialogAsync(Strings.Strings.ApplicationTitle, Strings.Strings.UserNameEmptyError, Strings.Strings.Ok);
                }
                else
                {
                    ApiResult<Models.UserEditableProfile> updateResult = null;

                    // updateResult stays null if the delegate never runs, and that case falls into
                    // the default error branch below.
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                        {
                            updateResult = await WebApiProvider.UpdateProfileAsync(avatarFinalBytes, cropParameters, user);
                        });

                    if (updateResult != null && updateResult.Success)
                    {
                        // Order matters: the saved flag is set before GoBack, so CanGoBack returns
                        // true without prompting or sending the null message.
                        savedChanges = true;

                        MessagingCenter.Send(this, UPDATE_PROFILE_MESSAGE, updateResult.Data);

                        // The logged-in user kept in CommonSettings takes the server's avatar and
                        // name, and is then written to secure storage so later sessions see them.
                        if (CommonSettings.CurrentUserLogged.Avatar != updateResult.Data.Avatar)
                        {
                            CommonSettings.CurrentUserLogged.Avatar = updateResult.Data.Avatar;
                        }
                        if (CommonSettings.CurrentUserLogged.Name != updateResult.Data.Name)
                        {
                            CommonSettings.CurrentUserLogged.Name = updateResult.Data.Name;
                        }
                        settingsService.SecureStoreSave(CommonSettings.SETTING_USER_DATA, CommonSettings.CurrentUserLogged);
                        await GoBack();
                    }
                    else
                    {
                        string error = Strings.Strings.ApiResultErrorDefault;
                        // Only the API error "user_empty_name" gets its own message. Every other
                        // failure, including a null result, shows the default API error.
                        if (updateResult != null && updateResult.Error == "user_empty_name")
                        {
                            error = Strings.Strings.UserNameEmptyError;
                        }
                        await dialogService.ShowDialogAsync(Strings.Strings.ApplicationTitle, error, Strings.Strings.Ok);
                    }
                }
            }
            else
            {
                await GoBack();
            }

            // The flag is cleared only after navigation or any dialog has finished, so taps in the
            // meantime are ignored.
            IsSilentlyBusy = false;
        }

        private void ShowAvatarSelectionMenuCommandExecute()
        {
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;
            // Toggles, so the same command both opens and closes the menu.
            ShowAvatarSelectionMenu = !ShowAvatarSelectionMenu;
            IsSilentlyBusy = false;
        }

        private void CloseAvatarResizeViewCommandExecute()
        {
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;
            // Goes through the property so the preview image and bytes are discarded along with
            // the view.
            ShowAvatarResizeView = false;
            IsSilentlyBusy = false;
        }

        /// <summary>
        /// The stream is rewound to the start and copied whole into memory, so the caller gets
        /// every byte however far it was already read.
        /// </summary>
        private byte[] ReadFully(Stream input)
        {
            input.Position = 0;
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
        #endregion private methods
    }
}
