/*
 * Lets the user attach a photo to a dedication from the camera or the gallery, preview it, pick an
 * author and send it to the web API. ShowDialogMenu opens a menu, and the option string it returns
 * goes to OptionSelectedCommand. TakePhoto or ChoosePhoto then checks permissions and gets a
 * MediaFile, and GetDedication turns that file into Dedication.PhotoBytes and a Preview image.
 * UploadPhotoCommand either creates a gallery entry or updates the dedication, depending on
 * EditionMode. A result is broadcast under "uploadDedication" before the page pops, and going back
 * broadcasts null under the same message. The author commands read Dedication, so Initialize or a
 * picked photo must set it first.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Services.ImageResizerService;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class UploadPhotoViewModel : ViewModelBase
    {
        /// <summary>
        /// Menu option keys compared in OptionSelectedCommandExecute; the view must pass exactly
        /// these strings, and any other string only closes the menu.
        /// </summary>
        public const string MENU_OPTION_TAKE_PHOTO = "TakePhoto";
        public const string MENU_OPTION_CHOOSE_PHOTO = "ChoosePhoto";

        private readonly IDialogService dialogService;

        private Dedication dedication;
        private ImageSource preview;
        private bool editionMode;
        private bool showDialogMenu;
        private bool showDetails;

        public UploadPhotoViewModel()
        {
            dialogService = DependencyService.Get<IDialogService>();
            InitializeCommands();
        }

        #region Properties

        /// <summary>
        /// A dedication with a non-empty Photo path rebuilds Preview from its gallery thumbnail;
        /// null or an empty Photo leaves the previous Preview in place.
        /// </summary>
        public Dedication Dedication
        {
            get => dedication;
            private set
            {
                dedication = value;
                if (dedication != null && !string.IsNullOrEmpty(dedication.Photo))
                {
                    Preview = ImageHelper.ToAbsoluteImage(dedication.Photo, CommonEnums.ImageType.GalleryThumb);
                }
                RaisePropertyChanged();
                RaisePropertyChanged("IsEditionMode");
            }
        }

        public ImageSource Preview
        {
            get => preview;
            private set
            {
                preview = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowDialogMenu
        {
            get => showDialogMenu;
            private set
            {
                showDialogMenu = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowDetails
        {
            get => showDetails;
            private set
            {
                showDetails = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        public bool EditionMode
        {
            get { return editionMode; }
            private set
            {
                editionMode = value;
                RaisePropertyChanged();
            }
        }

        public IEnumerable<Author> Authors { get; private set; }

        public Command ShowDialogMenuCommand { get; private set; }
        public Command<string> OptionSelectedCommand { get; private set; }
        public Command<Author> AuthorSelectedCommand { get; private set; }
        public Command ClearSelectedAuthorCommand { get; private set; }
        public Command UploadPhotoCommand { get; private set; }

        /// <summary>
        /// Dedication is assigned first so its setter can build Preview; EditionMode later decides
        /// whether UploadPhotoCommandExecute creates or updates.
        /// </summary>
        public void Initialize(Dedication dedication, IEnumerable<Author> authors, bool editionMode, bool showDetails)
        {
            Dedication = dedication;
            Authors = authors;
            EditionMode = editionMode;
            ShowDetails = showDetails;
        }

        /// <summary>
        /// EditionMode and ShowDialogMenu keep their values here until the next Initialize or menu
        /// action.
        /// </summary>
        public override void ClearBindingContext()
        {
            Dedication = null;
            Preview = null;
            Authors = null;
            ShowDetails = false;
        }

        /// <summary>
        /// Sends a null payload on the same message a successful upload uses, so listeners can tell
        /// the user left without a result; navigation back is always allowed.
        /// </summary>
        public override Task<bool> CanGoBack()
        {
            MessagingCenter.Send<UploadPhotoViewModel, Dedication>(this, "uploadDedication", null);
            return Task.FromResult(true);
        }

        private void InitializeCommands()
        {
            ShowDialogMenuCommand = new Command(() => ShowDialogMenuCommandExecute());
            // The Command runs the async lambda without waiting for it, so the Execute methods
            // guard re-entry themselves where needed.
            OptionSelectedCommand = new Command<string>(async (string option) => await OptionSelectedCommandExecute(option));
            AuthorSelectedCommand = new Command<Author>((Author author) => AuthorSelectedCommandExecute(author));
            ClearSelectedAuthorCommand = new Command(() => Dedication.Author = null);
            UploadPhotoCommand = new Command(async () => await UploadPhotoCommandExecute());
        }

        private void ShowDialogMenuCommandExecute()
        {
            ShowDialogMenu = true;
        }

        private async Task OptionSelectedCommandExecute(string option)
        {
            // The menu is closed before the camera or picker opens, whichever option was chosen.
            ShowDialogMenu = false;
            switch (option)
            {
                case MENU_OPTION_TAKE_PHOTO:
                    await TakePhoto();
                    break;
                case MENU_OPTION_CHOOSE_PHOTO:
                    await ChoosePhoto();
                    break;
            }
        }

        private async Task TakePhoto()
        {
            // The media plugin must be initialized before TakePhotoAsync is called.
            await CrossMedia.Current.Initialize();
            //Check camera permissions
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            // A request is made only when the permission is not already granted, and the returned
            // status replaces the checked one.
            if (cameraStatus != PermissionStatus.Granted)
            {
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            }
            //Check external storage permissions
            var storageWriteStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (storageWriteStatus != PermissionStatus.Granted)
            {
                storageWriteStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            }
            // Both permissions must end granted; otherwise iOS opens the app's settings page and
            // other platforms do nothing.
            if (cameraStatus == PermissionStatus.Granted && storageWriteStatus == PermissionStatus.Granted)
            {
                // Scales the shot so its longer side is at most 1000 px and saves it as a JPEG at
                // quality 85.
                var mediaOptions = new StoreCameraMediaOptions()
                {
                    Directory = "Selritro",
                    Name = "dedicatoria.jpg",
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1000,
                    CompressionQuality = 85
                };

                MediaFile photo;
                try
                {
                    photo = await CrossMedia.Current.TakePhotoAsync(mediaOptions);
                }
                catch (Exception)
                {
                    // A device with no usable camera throws here.
                    await dialogService.ShowDialogAsync(
                        title: Strings.Strings.Oooops,
                        message: Strings.Strings.SaveDedicationError,
                        cancel: Strings.Strings.Ok);
                    // Returns before GetDedication, so Dedication and Preview stay unchanged after
                    // a camera failure.
                    return;
                }
                // A null photo passes through, because GetDedication does nothing when the file is
                // null.
                GetDedication(photo);
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                AppInfo.ShowSettingsUI();
            }
        }

        private async Task ChoosePhoto()
        {
            await CrossMedia.Current.Initialize();
            //Check photos permissions
            var photosStatus = await Permissions.CheckStatusAsync<Permissions.Photos>();
            if (photosStatus != PermissionStatus.Granted)
            {
                photosStatus = await Permissions.RequestAsync<Permissions.Photos>();
            }
            //Check external storage permissions
            var storageWriteStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (storageWriteStatus != PermissionStatus.Granted)
            {
                storageWriteStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            }
            if (photosStatus == PermissionStatus.Granted && storageWriteStatus == PermissionStatus.Granted)
            {
                // Same size limit as the camera path, with quality 90 for picked images.
                var mediaOptions = new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1000,
                    CompressionQuality = 90
                };

                var photo = await CrossMedia.Current.PickPhotoAsync(mediaOptions);
                // A null pick result is ignored by GetDedication, as with the camera.
                GetDedication(photo);
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                AppInfo.ShowSettingsUI();
            }
        }

        /// <summary>
        /// Reads the photo with rotation applied and stores the full bytes on
        /// Dedication.PhotoBytes. On Android the preview comes from a copy resized by
        /// IImageResizerService. If resizing fails, a forced full collection frees memory and
        /// resizing is retried once; if that also fails, an error dialog is shown. The full bytes
        /// are still stored when the preview fails. Other platforms preview the full bytes
        /// directly.
        /// </summary>
        private async void GetDedication(MediaFile file)
        {
            if (file != null)
            {
                byte[] dedicationPhotoBytes;
                using (Stream stream = file.GetStreamWithImageRotatedForExternalStorage())
                {
                    dedicationPhotoBytes = ReadFully(stream);
                }
                if (Device.RuntimePlatform == "Android")
                {
                    byte[] resizedBytes = null;
                    IImageResizerService image = DependencyService.Get<IImageResizerService>();
                    try
                    {
                        resizedBytes = image.ResizeImage(dedicationPhotoBytes, 85f, 85f);
                        // Preview is bound to the UI, so it is set on the main thread; the factory
                        // makes a new MemoryStream each time the image source is read.
                        Device.BeginInvokeOnMainThread(() => Preview = ImageSource.FromStream(() => new MemoryStream(resizedBytes)));
                    }
                    catch
                    {
                        try
                        {
                            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                            resizedBytes = image.ResizeImage(dedicationPhotoBytes, 85f, 85f);
                            Device.BeginInvokeOnMainThread(() => Preview = ImageSource.FromStream(() => new MemoryStream(resizedBytes)));
                        }
                        catch
                        {
                            await dialogService.ShowDialogAsync(
                                title: Strings.Strings.Oooops,
                                message: Strings.Strings.SaveDedicationError,
                                cancel: Strings.Strings.Ok);
                        }
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => Preview = ImageSource.FromStream(() => new MemoryStream(dedicationPhotoBytes)));
                }

                // Creates a dedication when none was passed in, so a fresh upload works without
                // one.
                if (Dedication == null)
                {
                    Dedication = new Dedication();
                }
                Dedication.PhotoBytes = dedicationPhotoBytes;

                // The media file is disposed only after its stream has been copied into memory.
                file.Dispose();
            }
        }

        /// <summary>
        /// Rewinds the stream before copying. For example, if an earlier read left Position at the
        /// end, CopyTo would otherwise yield an empty array. The stream must be seekable for this.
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

        private void AuthorSelectedCommandExecute(Author authorSelected)
        {
            // IsSilentlyBusy drops repeated taps while an author change is in progress.
            if (IsSilentlyBusy)
                return;

            IsSilentlyBusy = true;
            Dedication.Author = authorSelected;
            IsSilentlyBusy = false;
        }

        private async Task UploadPhotoCommandExecute()
        {
            // IsBusy drops repeated upload taps until this call finishes.
            if (IsBusy)
                return;

            IsBusy = true;
            Dedication dedicationResult = null;

            if (!EditionMode)
            {
                // A new upload needs non-empty PhotoBytes; without them no request is made,
                // dedicationResult stays null and the page stays open.
                if (Dedication != null && Dedication.PhotoBytes != null && Dedication.PhotoBytes.Length > 0)
                {
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        // Author is optional; a missing author sends a null name.
                        var result = await WebApiProvider.UploadPhotoToGallery(Dedication.PhotoBytes, Dedication.ComicId, Dedication.Description, Dedication.Author?.Name);
                        dedicationResult = result;
                    });
                }
            }
            else
            {
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    dedicationResult = await WebApiProvider.UdpdateDedication(Dedication);
                });
            }

            // Only a non-null API result counts as success; then the page broadcasts it and pops,
            // and on failure it stays open with IsBusy cleared.
            if (dedicationResult != null)
            {
                MessagingCenter.Send(this, "uploadDedication", dedicationResult);
                await NavigationService.PopAsync();
            }

            IsBusy = false;
        }
    }
}
