/*
 * Supports editing the user's own copy of a comic: its place, grade, notes and dedications.
 * Initialize stores the comic id and an optional author list. Preload then fetches the comic, and
 * the authors when none were given, into holding fields. Load moves the fetched comic into
 * MyComic, which snapshots its starting values, and selects the matching grade item. Commands
 * change the place through a modal, add or edit dedications through an upload-photo modal that
 * replies over MessagingCenter, and save through the web API. CanGoBack compares the comic against
 * the snapshot and asks before discarding edits.
 */
namespace Selritro.Core.ViewModel
{
    using Microsoft.AppCenter.Crashes;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Selritro.Core.Common;
    using Selritro.Core.Common.CommonFunctions;
    using Selritro.Core.Models;
    using Selritro.Core.Services;
    using Selritro.Core.Strings;
    using Selritro.Core.ViewModel.Base;
    using Selritro.Core.Views;
    using Selritro.Core.Views.Modals;
    using Xamarin.Forms;

    public class EditMyComicViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once in the constructor and used only for the lose-changes confirmation in
        /// CanGoBack.
        /// </summary>
        private readonly IDialogService dialogService;
        /// <summary>
        /// Comic id from Initialize, used for the API fetch and save and stamped on new
        /// dedications.
        /// </summary>
        private int id;
        /// <summary>
        /// Preload stores its fetched results here, and Load moves them into MyComic and authors
        /// and then clears them.
        /// </summary>
        private MyComic preloadMyComic;
        private IEnumerable<Author> preloadAuthors;
        private MyComic myComic;
        /// <summary>
        /// Copy of the comic's editable values taken whenever MyComic is assigned;
        /// HasUnsavedChanges compares the live comic against it.
        /// </summary>
        private MyComic myComicPreviousStatus;
        private ComicGrade myComicGrade;
        private string newPlace;
        /// <summary>
        /// True while the add-place modal is open, so the next back navigation only closes that
        /// modal instead of checking for unsaved changes.
        /// </summary>
        private bool showAddPlaceView;
        /// <summary>
        /// Either passed in through Initialize or fetched in Preload; handed to the upload-photo
        /// modal.
        /// </summary>
        private IEnumerable<Author> authors;

        public EditMyComicViewModel()
        {
            this.dialogService = DependencyService.Get<IDialogService>();

            this.IntializeCommands();
            this.InitializeComicGradeList();
        }

        public MyComic MyComic
        {
            get => this.myComic;
            // Each non-null assignment takes a fresh snapshot, so later edits are measured against
            // the values at the moment of loading.
            private set
            {
                this.myComic = value;
                if (value != null)
                {
                    this.SaveMyComicInitialState(value);
                }
                else
                {
                    this.myComicPreviousStatus = null;
                }

                this.RaisePropertyChanged(nameof(this.MyComic));
            }
        }

        public ComicGrade MyComicGrade
        {
            get => this.myComicGrade;
            // The setter reads value.Grade only when a comic is loaded and a grade item is
            // given; otherwise the comic's grade is left as it is.
            set
            {
                this.myComicGrade = value;
                if (this.myComic != null && value != null)
                {
                    // The enum grade is stored on the comic as a nullable int.
                    this.myComic.Grade = (int?)value.Grade;
                }

                this.RaisePropertyChanged(nameof(this.MyComicGrade));
            }
        }

        public string NewPlace
        {
            get => this.newPlace;
            set
            {
                this.newPlace = value;
                this.RaisePropertyChanged(nameof(this.NewPlace));
            }
        }

        /// <summary>
        /// Built once in the constructor with one item per ComicGrades value, in enum order.
        /// </summary>
        public List<ComicGrade> ComicGradeList { get; private set; }

        public Command AddANewPlaceCommand { get; private set; }

        public Command NewPlaceFromPopUpCommand { get; private set; }

        public Command<string> PlaceSelectedFromPupUpCommand { get; private set; }

        public Command<string> PlaceSelectedCommand { get; private set; }

        public Command ClearSelectedPlaceCommand { get; private set; }

        public Command ShowUploadPhotoPopUpCommand { get; private set; }

        public Command<Dedication> DedicationSelectedCommand { get; private set; }

        /// <summary>
        /// Must run before Preload; passing null authors makes Preload fetch them from the API.
        /// </summary>
        public void Initialize(int id, IEnumerable<Author> authors)
        {
            this.id = id;
            this.authors = authors;
        }

        public Command SaveCommand { get; private set; }

        /// <summary>
        /// Resets the id, comic and authors and sets ForceLoad, so the next visit runs Preload and
        /// Load again.
        /// </summary>
        public override void ClearBindingContext()
        {
            this.id = 0;
            this.myComic = null;
            this.authors = null;
            this.ForceLoad = true;
        }

        public override async Task<bool> CanGoBack()
        {
            // A back press while the place modal is flagged open is always allowed and only clears
            // the flag; Android also refreshes so the page shows the place.
            if (this.showAddPlaceView)
            {
                this.showAddPlaceView = false;
                if (Device.RuntimePlatform == Device.Android)
                {
                    this.Refresh();
                }

                return await Task.FromResult(true);
            }

            if (this.HasUnsavedChanges())
            {
                // Navigation is allowed only when the user picks the OK button; any other result
                // keeps the page open.
                return (await this.dialogService.ShowExtendedDialogAsync(
                   Strings.MyComic,
                   Strings.LoseChangesWarning,
                   CommonEnums.MessageBoxButton.OKCancel,
                   Strings.LoseChangesOk,
                   "Yes",
                   "No",
                   Strings.LoseChangesCancel)) == CommonEnums.MessageBoxResult.OK;
            }

            return await Task.FromResult(true);
        }

        public override bool NeedRefresh()
        {
            return true;
        }

        public override async Task<bool> Preload(bool refresh)
        {
            // On refresh no API call is made; the page is ready only if a comic is already loaded.
            if (refresh)
            {
                return this.myComic != null;
            }

            await this.ExecuteAndWaitForLoad(async () =>
            {
                this.preloadMyComic = await this.WebApiProvider.GetMyComicAsync(this.id);
                // Authors are fetched only when Initialize did not supply them.
                if (this.authors == null)
                {
                    this.preloadAuthors = await this.WebApiProvider.GetComicAuthors(this.id);
                }
            });

            return this.preloadMyComic != null;
        }

        public override void Load()
        {
            // MyComic is assigned before MyComicGrade because the grade setter writes into the
            // comic only when one is loaded. This line assumes Preload returned true, because
            // preloadMyComic is dereferenced just below.
            this.MyComic = this.preloadMyComic;

            if (this.preloadMyComic.Grade.HasValue)
            {
                // For example, a stored grade of 3 selects the item whose enum value casts to 3;
                // if no item matches, FirstOrDefault gives null and the comic's grade is left
                // untouched.
                this.MyComicGrade = this.ComicGradeList.Where(grade => (int)grade.Grade == this.preloadMyComic.Grade.Value).FirstOrDefault();
            }
            else
            {
                this.MyComicGrade = this.ComicGradeList.Where(grade => grade.Grade == CommonEnums.ComicGrades.UnknownComicGrade).FirstOrDefault();
            }

            if (this.authors == null)
            {
                this.authors = this.preloadAuthors;
            }

            this.preloadMyComic = null;
            this.preloadAuthors = null;
        }

        /// <summary>
        /// Re-raises change notifications for the comic and its Place so bindings re-read the place
        /// after it is set.
        /// </summary>
        public override void Refresh()
        {
            this.RaisePropertyChanged(nameof(this.MyComic));
            this.MyComic.RaisePropertyChanged(nameof(this.MyComic.Place));
        }

        private void IntializeCommands()
        {
            // Each command wraps a private async method; the string commands receive the chosen
            // place text as their parameter.
            this.AddANewPlaceCommand = new Command(async () =>
                await this.AddANewPlaceCommandExecute());

            this.NewPlaceFromPopUpCommand = new Command(async () =>
                await this.PlaceSelectedFromPopupCommandExecute());

            this.PlaceSelectedFromPupUpCommand = new Command<string>(async (string placeSelected) =>
                await this.PlaceSelectedCommandExecute(placeSelected, true));

            this.PlaceSelectedCommand = new Command<string>(async (string placeSelected) =>
               await this.PlaceSelectedCommandExecute(placeSelected, false));

            // Clears the place directly, without the IsBusy guard the other commands use.
            this.ClearSelectedPlaceCommand = new Command(() =>
                this.MyComic.Place = null);

            // A new dedication carries only the comic id, while DedicationSelectedCommand passes
            // an existing one for editing.
            this.ShowUploadPhotoPopUpCommand = new Command(async () =>
                await this.UploadDedication(new Dedication() { ComicId = this.id }, false));

            this.DedicationSelectedCommand = new Command<Dedication>(async (Dedication dedicationSelected) =>
                await this.UploadDedication(dedicationSelected, true));

            this.SaveCommand = new Command(async () =>
                await this.SaveCommandExecute());
        }

        private void InitializeComicGradeList()
        {
            this.ComicGradeList = new List<ComicGrade>();
            foreach (CommonEnums.ComicGrades value in Enum.GetValues(typeof(CommonEnums.ComicGrades)))
            {
                // The unknown grade shows its name alone, or an empty string when it has none;
                // every other grade shows "abbreviation - name".
                if (value == CommonEnums.ComicGrades.UnknownComicGrade)
                {
                    this.ComicGradeList.Add(new ComicGrade
                    {
                        Grade = value,
                        Name = CommonFunctions.GetComicGradeName(value) ?? string.Empty,
                    });
                }
                else
                {
                    this.ComicGradeList.Add(new ComicGrade
                    {
                        Grade = value,
                        Name = CommonFunctions.GetComicGradeAbbreviation(value) + " - " + CommonFunctions.GetComicGradeName(value),
                    });
                }
            }
        }

        private async Task AddANewPlaceCommandExecute()
        {
            // The IsBusy guard ignores repeated taps while a navigation is still running.
            if (!this.IsBusy)
            {
                this.IsBusy = true;

                // The flag is set before the modal is pushed so that CanGoBack can tell that the
                // modal is open.
                this.showAddPlaceView = true;
                await this.NavigationService.PushModalAsync<AddAPlaceView>();

                this.IsBusy = false;
            }
        }

        private async Task PlaceSelectedFromPopupCommandExecute()
        {
            // Uses the text typed into NewPlace and closes the popup afterwards.
            await this.PlaceSelectedCommandExecute(this.newPlace, true);
        }

        private async Task PlaceSelectedCommandExecute(string placeSelected, bool dismissPopup)
        {
            if (!this.IsBusy)
            {
                this.IsBusy = true;

                this.MyComic.Place = placeSelected;

                // Only picks made from the modal clear the flag and pop it; picks made on the page
                // itself leave navigation alone.
                if (dismissPopup)
                {
                    this.showAddPlaceView = false;
                    await this.NavigationService.PopAsync();
                }

                // The typed text is cleared so the modal starts empty the next time it opens.
                this.NewPlace = null;

                this.Refresh();

                this.IsBusy = false;
            }
        }

        private async Task UploadDedication(Dedication dedication, bool isEditionMode)
        {
            if (!this.IsBusy)
            {
                this.IsBusy = true;

                // Subscribes before opening the modal so that a reply sent while the modal is open
                // is not missed. The reply is applied to a new copy of the list: in edit mode it
                // replaces the entry with the same Id, otherwise it is appended. The copy is then
                // assigned back to SignaturesList. If no Id matches, the list keeps its old
                // contents.
                MessagingCenter.Subscribe<UploadPhotoViewModel, Dedication>(this, "uploadDedication", (sender, newDedication) =>
                {
                    if (newDedication != null)
                    {
                        ObservableCollection<Dedication> signatured = new ObservableCollection<Dedication>(this.myComic.SignaturesList);
                        if (isEditionMode)
                        {
                            for (int i = 0; i < signatured.Count; i++)
                            {
                                if (signatured[i].Id == newDedication.Id)
                                {
                                    signatured[i] = newDedication;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            signatured.Add(newDedication);
                        }

                        this.MyComic.SignaturesList = signatured;
                    }

                    // Unsubscribes after the first message, including a null one, so each opening
                    // of the modal is handled once.
                    MessagingCenter.Unsubscribe<UploadPhotoViewModel, Dedication>(this, "uploadDedication");
                }, null);

                await this.NavigationService.PushModalAsync<UploadPhotoViewModel>((vm) =>
                {
                    vm.Initialize(dedication, this.authors, isEditionMode, true);
                });

                // IsBusy is cleared once the push call returns, not when the modal closes.
                this.IsBusy = false;
            }
        }

        private async Task SaveCommandExecute()
        {
            if (!this.IsBusy)
            {
                this.IsBusy = true;
                // Sends the whole edited comic under the stored id, then pops the page once the
                // wrapped call returns.
                await this.ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    await this.WebApiProvider.UpdateMyComic(this.id, this.myComic);
                });

                await this.NavigationService.PopAsync();
                this.IsBusy = false;
            }
        }

        private void SaveMyComicInitialState(MyComic myComic)
        {
            // A missing grade is stored as -1 in the snapshot.
            this.myComicPreviousStatus = new MyComic
            {
                Place = myComic.Place,
                Places = myComic.Places,
                Grade = myComic.Grade ?? -1,
                HasNote = myComic.HasNote,
                Note = myComic.Note,
                Signatures = myComic.Signatures,
            };

            if (myComic.SignaturesList != null)
            {
                // Each dedication is copied into a new object, so edits made to the live
                // dedications do not change the snapshot.
                this.myComicPreviousStatus.SignaturesList = new ObservableCollection<Dedication>();
                if (myComic.SignaturesList.Count > 0)
                {
                    foreach (var signature in myComic.SignaturesList)
                    {
                        this.myComicPreviousStatus.SignaturesList.Add(new Dedication
                        {
                            Author = signature.Author,
                            ComicId = signature.ComicId,
                            Description = signature.Description,
                            Id = signature.Id,
                            Photo = signature.Photo,
                            PhotoBytes = signature.PhotoBytes,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Every check runs even after a change is found; any one of them can set the result to
        /// true.
        /// </summary>
        private bool HasUnsavedChanges()
        {
            bool hasChanges = false;

            if (this.myComic != null)
            {
                // Personal dedications
                if (this.myComic.SignaturesList.Count != this.myComicPreviousStatus.SignaturesList.Count)
                {
                    hasChanges = true;
                }
                else
                {
                    foreach (var dedication in this.myComic.SignaturesList)
                    {
                        bool dedicationExists = false;
                        foreach (var oldDedication in this.myComicPreviousStatus.SignaturesList)
                        {
                            if (dedication.Id == oldDedication.Id &&
                                dedication.Photo == oldDedication.Photo &&
                                dedication.PhotoBytes == oldDedication.PhotoBytes &&
                                dedication.Author == oldDedication.Author &&
                                dedication.Description == oldDedication.Description)
                            {
                                dedicationExists = true;
                                break;
                            }
                        }

                        if (!dedicationExists)
                        {
                            hasChanges = true;
                            break;
                        }
                    }
                }

                // Place
                if (string.IsNullOrEmpty(this.myComic.Place) != string.IsNullOrEmpty(this.myComicPreviousStatus.Place))
                {
                    hasChanges = true;
                }
                else if (this.myComic.Place != this.myComicPreviousStatus.Place)
                {
                    hasChanges = true;
                }

                // Comic notes
                if (this.myComic.Note != this.myComicPreviousStatus.Note)
                {
                    hasChanges = true;
                }

                // Comic Grade
                if (this.myComic.Grade != this.myComicPreviousStatus.Grade)
                {
                    hasChanges = true;
                }
            }

            return hasChanges;
        }
    }
}
