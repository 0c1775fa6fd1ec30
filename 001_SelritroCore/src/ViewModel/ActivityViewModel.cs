/*
 * Shows the paged feed of all activities and opens the matching screen for a tapped activity.
 * Preload fetches the current page into preloadData, and Load passes it to LoadNewActivities.
 * LoadNewActivities either replaces the feed on page 1 or appends later pages fetched by
 * LoadMoreActivitiesCommand, keeping morePages and each activity's Position marker up to date.
 * ClearBindingContext resets page to 1, so the next Preload starts again from the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class ActivityViewModel : ViewModelBase
    {
        #region Fields

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        private IEnumerableWithCount<Activity> preloadData;
        /// <summary>
        /// Page last fetched; Preload fetches this page as it stands, and only ClearBindingContext
        /// sets it back to 1.
        /// </summary>
        private int page = 1;

        private RangeEnabledObservableCollection<Activity> activities;
        private EmptyInfo emptyInfoToShow;

        private bool morePages;

        #endregion fields

        #region Constructors

        public ActivityViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        #endregion Constructors

        #region Properties

        public RangeEnabledObservableCollection<Activity> Activities
        {
            get => activities;
            set
            {
                activities = value;
                RaisePropertyChanged(nameof(Activities));
            }
        }

        public EmptyInfo EmptyInfoToShow
        {
            get => emptyInfoToShow;
            set
            {
                emptyInfoToShow = value;
                RaisePropertyChanged(nameof(EmptyInfoToShow));
            }
        }
        #endregion Properties
        #region Commands

        public Command LoadMoreActivitiesCommand { get; private set; }
        public Command<Activity> SelectedItemCommand { get; private set; }
        public Command<int> NavigateToUserProfileCommand { get; private set; }

        #endregion Commands

        #region methods
        private void InitializeCommands()
        {
            LoadMoreActivitiesCommand = new Command(async () => await LoadMoreActivitiesCommandExecute());
            SelectedItemCommand = new Command<Activity>(async (selectedItem) => await SelectedItemCommandExecute(selectedItem));
            NavigateToUserProfileCommand = new Command<int>(async (i) => await NavigateToUserProfileCommandExecute(i));

        }

        /// <summary>
        /// Resets the backing fields directly, so no change notifications are raised, and sets
        /// ForceLoad to true; the next Preload then fetches page 1.
        /// </summary>
        public override void ClearBindingContext()
        {
            ForceLoad = true;
            activities = null;
            emptyInfoToShow = null;
            morePages = false;
            page = 1;
        }

        public override async Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);
            IsBusy = true;
            await ExecuteAndWaitForLoad(
                async () =>
                {
                    preloadData = await WebApiProvider.GetAllActivityAsync(page);
                });

            return preloadData != null;
        }

        /// <summary>
        /// LoadNewActivities reads MorePages from its argument, so Load needs the non-null result
        /// of a successful Preload.
        /// </summary>
        public override void Load()
        {
            LoadNewActivities(preloadData);
            IsBusy = false;

            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.Activity }
            };
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, parameters);
        }

        private async Task LoadMoreActivitiesCommandExecute()
        {
            if (morePages && !IsBusy)
            {
                // The page counter is increased before the request; when no page arrives (no
                // connection, a failed call or a null result) it steps back to the previous page.
                page++;
                IEnumerableWithCount<Activity> activityList = null;
                await ExecuteInternetBoundAsync(async () =>
                {
                    activityList = await WebApiProvider.GetAllActivityAsync(page);

                    // New items are applied inside the internet-bound call, right after they
                    // arrive; page is already advanced, so LoadNewActivities appends them instead
                    // of replacing the feed.
                    if (activityList != null)
                    {
                        LoadNewActivities(activityList);
                    }
                });
                if (activityList == null)
                {
                    page--;
                }
            }

        }

        private async Task SelectedItemCommandExecute(Activity selectedItem)
        {
            // The Gallery and CreateList cases read Content[0], so those activities need at least
            // one content item.
            switch ((ActivityType)selectedItem.TypeID)
            {
                // The full-screen cover opens only through the sensitive-content consent check for
                // the first item's Pegi rating.
                case ActivityType.Gallery:
                    // App is breaking to show the image before navigating to the cover
                    await RequestSensitiveContentConsent(selectedItem.Content[0].Pegi, async () =>
                    {
                        await NavigationService.PushModalAsync<CoverFullScreenViewModel>((vm) =>
                        {
                            vm.ImageUrl = ImageHelper.ToAbsoluteImageUrl(selectedItem.Content[0].Image, ImageType.GalleryLarge);
                            vm.ShowInfo = true;
                        });
                    });

                    break;
                case ActivityType.CreateList:
                    var list = selectedItem.Content[0];
                    await NavigationService.PushAsync<ListDetailViewModel>((vm) =>
                    {
                        ListBase listHeader = new ListBase { Id = list.Id, Title = list.Title };
                        listHeader.Creator = new UserData { Id = selectedItem.User.Id, NickName = selectedItem.User.NickName, Avatar = selectedItem.User.Avatar };
                        // The list's IssuesCount is used when present; otherwise ComicCount
                        // becomes 0.
                        listHeader.ComicCount = list.IssuesCount ?? (selectedItem.Content[0].IssuesCount ?? 0);
                        vm.ListHeader = listHeader;
                    });
                    break;
                default:
                    // Other types open the detail screen, seeded with this activity so it shows
                    // before the detail screen's own fetch.
                    await NavigationService.PushAsync<ActivityDetailViewModel>((vm) =>
                    {
                        vm.PreloadActivityInfo(selectedItem);
                    });
                    break;
            }
        }

        private async Task NavigateToUserProfileCommandExecute(int userId)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<UserProfileViewModel>((vm) =>
                {
                    vm.UserId = userId;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// morePages is always taken from the page, even when it is empty. On page 1 the feed is
        /// replaced and its first and last items are marked; with a single item both marks land on
        /// the same object, and Last wins. Later pages move the Last mark from the old tail to the
        /// new one by setting the old tail to Middle. An empty first page with EmptyInfo clears the
        /// feed and shows a copy of that info; an empty later page changes nothing else.
        /// </summary>
        private void LoadNewActivities(IEnumerableWithCount<Activity> activityList)
        {
            morePages = activityList.MorePages;
            if (activityList.Items != null && activityList.Items.Any())
            {
                if (page == 1)
                {
                    activityList.Items.First().Position = ActivityPosition.First;
                    activityList.Items.Last().Position = ActivityPosition.Last;
                    Activities = new RangeEnabledObservableCollection<Activity>(activityList.Items);
                    EmptyInfoToShow = null;
                }
                else
                {
                    activityList.Items.Last().Position = ActivityPosition.Last;
                    activities.Last().Position = ActivityPosition.Middle;
                    activities.AddRange(activityList.Items);
                }
            }
            else if (activityList.EmptyInfo != null && page == 1)
            {
                Activities = null;
                EmptyInfoToShow = new EmptyInfo
                {
                    Title = activityList.EmptyInfo.Title,
                    Image = activityList.EmptyInfo.Image,
                    Message = activityList.EmptyInfo.Message
                };
            }
        }
        #endregion methods
    }
}
