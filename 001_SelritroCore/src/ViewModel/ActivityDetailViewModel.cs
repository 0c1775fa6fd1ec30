/*
 * Shows one activity: its header title, the comics it contains and its comments, and lets the user
 * page through more comics, comment, share and open items or profiles. The caller first seeds
 * activityDetail and Issues through PreloadActivityInfo so the screen fills at once. Preload then
 * fetches the full activity by that Id into preloadData, and Load merges it into the bound
 * properties and clears it. LoadMoreItemCommand appends later pages using pageNumber and
 * MorePages, while comments go through a modal editor whose text comes back over MessagingCenter.
 * IsBusy guards loading and publishing, and IsSilentlyBusy makes repeated taps on the navigation
 * commands do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class ActivityDetailViewModel : ViewModelBase
    {
        #region Fields

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        private Activity activityDetail;

        /// <summary>
        /// Full activity fetched by Preload and consumed by Load; Load sets it back to null, so a
        /// later Load without a new Preload leaves the bound data alone.
        /// </summary>
        private Activity preloadData;
        /// <summary>
        /// Page of comics last requested; Preload resets it to 1 and LoadMoreItemCommandExecute
        /// advances it.
        /// </summary>
        private int pageNumber = 1;

        private RangeEnabledObservableCollection<CollectionItem> issues;

        private ObservableCollection<Comment> comments;

        private bool morePages;

        #endregion fields

        #region Constructors

        public ActivityDetailViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        #endregion Constructors

        #region Properties

        public Activity ActivityDetail
        {
            get => activityDetail;
            set
            {
                activityDetail = value;
                RaisePropertyChanged(nameof(ActivityDetail));
                // The title has to be updated too
                RaisePropertyChanged(nameof(Title));
            }
        }

        public RangeEnabledObservableCollection<CollectionItem> Issues
        {
            get => issues;
            set
            {
                issues = value;
                RaisePropertyChanged(nameof(Issues));
                // The title has to be updated too
                RaisePropertyChanged(nameof(Title));
                // ShownComicsMessage depends on Issues.Count, so it is raised whenever the
                // collection is replaced; appends raise it separately.
                RaisePropertyChanged(nameof(ShownComicsMessage));
            }
        }

        public ObservableCollection<Comment> Comments
        {
            get => comments;
            set
            {
                comments = value;
                RaisePropertyChanged(nameof(Comments));
            }
        }

        public bool MorePages
        {
            get => morePages;
            set
            {
                morePages = value;
                RaisePropertyChanged(nameof(MorePages));
            }
        }

        public string ShownComicsMessage
        {
            get
            {
                // A message is produced only when the total is known and positive and at least one
                // comic is shown. For example, 20 shown of a ComicCount of 45 formats
                // ShowingComics with 20 and 45, while a null or zero ComicCount yields null.
                if (activityDetail != null && issues != null && activityDetail.ComicCount is int comicCount && comicCount > 0 && issues.Count > 0)
                {
                    return string.Format(Strings.Strings.ShowingComics, issues.Count, activityDetail.ComicCount);
                }

                return null;
            }
        }

        public FormattedString Title
        {
            get
            {
                if (activityDetail != null)
                {
                    FormattedString title = new FormattedString();

                    // An unknown activity type or a Date of 0 or less gives an empty
                    // FormattedString rather than null, so the header shows no text until Load
                    // supplies a real activity.
                    if (activityDetail.TypeID != (int)ActivityType.Unknown && activityDetail.Date > 0)
                    {
                        var titleString = activityDetail.Title(true, false);
                        title.Spans.Add(new Span { Text = titleString ?? "" });
                        // The date text is built differently for CreateList activities; when it is
                        // null, only the title span is shown.
                        var date = DateHelper.LocalFriendlyDate(activityDetail.Date, ActivityDetail.TypeID == (int)ActivityType.CreateList);
                        if (date != null)
                        {
                            // The date follows the title after a space, coloured with the
                            // TextLightGray application resource.
                            title.Spans.Add(new Span { Text = $" {date}", ForegroundColor = (Color)Application.Current.Resources["TextLightGray"] });
                        }
                    }

                    return title;
                }

                return null;
            }
        }
        #endregion Properties

        #region Commands

        public Command ShowCommentViewCommand { get; private set; }

        public Command LoadMoreItemCommand { get; private set; }

        public Command ItemSelectedCommand { get; private set; }

        public Command NavigateToUserProfileCommand { get; private set; }

        public Command ShareCommand { get; private set; }

        #endregion Commands

        #region methods
        private void InitializeCommands()
        {
            ShowCommentViewCommand = new Command(async () => await ShowCommentViewCommandExecute());
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            ItemSelectedCommand = new Command<CollectionItem>(async (i) => await SelectedItemCommandExecute(i));
            NavigateToUserProfileCommand = new Command<UserData>(async (user) => await NavigateToUserProfileCommandExecute(user));
            ShareCommand = new Command(async () => await ShareCommandExecute());

        }

        /// <summary>
        /// Seeds the header and the comics list from an activity the caller already holds, before
        /// navigation, so the page is not blank while Preload runs; this activity's Id is what
        /// Preload later fetches.
        /// </summary>
        public void PreloadActivityInfo(Activity activity)
        {
            // To prevent flick, we display the info we already have
            ActivityDetail = activity;
            Issues = new RangeEnabledObservableCollection<CollectionItem>(activity.Content);
        }

        /// <summary>
        /// Always starts again from page 1 and discards earlier fetched data. activityDetail must
        /// already be set, since its Id selects the activity. Returns true only when the fetch
        /// produced data.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);
            pageNumber = 1;
            preloadData = null;
            IsBusy = true;
            await ExecuteAndWaitForLoad(
                async () =>
                {
                    preloadData = await WebApiProvider.GetActivityDetailAsync(activityDetail.Id);
                });

            return preloadData != null;
        }

        public override void Load()
        {
            if (preloadData != null)
            {
                // if ActivityType is not Gallery, we reload information in the header
                // That can happens in the case of a Create List Activity.
                // If we don't do this way, we will see a empty list, because we only have in that moment the info to create a list
                bool refresh = false;
                // refresh becomes true when the shown list is missing, longer than the fetched
                // one, or differs in any Id at the same position. For example, shown Ids 5,8
                // against fetched 5,8,9 keep refresh false, while fetched 5,7,9 set it true.
                if (issues != null && issues.Count <= preloadData.Content.Count)
                {
                    for (int i = 0; i < issues.Count; i++)
                    {
                        if (this.Issues[i].Id != preloadData.Content[i].Id)
                        {
                            refresh = true;
                            break;
                        }
                    }
                }
                else
                {
                    refresh = true;
                }

                if (this.activityDetail.TypeID == (int)ActivityType.Unknown)
                {
                    // Activity has been already obtained when clicking in the More icon, 
                    // so there is no need to reload the header.
                    this.ActivityDetail = this.preloadData;
                }
                else
                {
                    // For a known type only ComicCount is copied from the fetched data, keeping
                    // the seeded header object and raising Title.
                    if (this.activityDetail.ComicCount != this.preloadData.ComicCount)
                    {
                        // I does not look as many information has changed but
                        // actually when loading the information when clicking in the 
                        // activity, the information is different was different
                        //than whay is obtained when clicking on the More link
                        this.activityDetail.ComicCount = this.preloadData.ComicCount;
                        RaisePropertyChanged(nameof(Title));
                    }
                }

                // When the fetched content is empty, Issues keeps whatever PreloadActivityInfo put
                // there.
                if (preloadData.Content.Any()) // At least we always have the header
                {
                    if (Issues != null && Issues.Any())
                    {
                        if (refresh)
                        {
                            this.Issues = new RangeEnabledObservableCollection<CollectionItem>(preloadData.Content);
                        }
                        else
                        {
                            // Without a refresh the shown items are kept, and only their Owned
                            // flags are updated from the fetched items at the same positions.
                            for (int i = 0; i < issues.Count; i++)
                            {
                                Issues[i].Owned = preloadData.Content[i].Owned;
                            }
                            // We remove already added
                            preloadData.Content.RemoveRange(0, issues.Count);

                            // We add the ones that are not present
                            if (preloadData.Content.Any())
                            {
                                Issues.AddRange(preloadData.Content);
                                RaisePropertyChanged(nameof(ShownComicsMessage));
                            }
                        }
                    }
                    else
                    {
                        // An absent or empty shown list is simply replaced with the fetched
                        // content.
                        Issues = new RangeEnabledObservableCollection<CollectionItem>(preloadData.Content);
                    }
                }

                // Comments are replaced only when the fetch returned some, so an empty or null
                // list keeps the earlier Comments.
                if (preloadData.Comments != null && preloadData.Comments.Any())
                {
                    Comments = new ObservableCollection<Comment>(preloadData.Comments);
                }

                MorePages = preloadData.MorePages;

                // Prevent reset if user navigated away and comeback
                preloadData = null;

                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }

            // The Navigate analytics event is logged on every Load, whether or not fetched data
            // was applied.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.ActivityDetail }
            };
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, parameters);
        }

        private async Task LoadMoreItemCommandExecute()
        {
            // pageNumber is increased before the call and rolled back on failure, so a failed
            // page is requested again on the next attempt.
            if (morePages && !IsBusy)
            {
                IEnumerableWithCount<CollectionItem> collectionWithCount = null;
                pageNumber++;
                await ExecuteInternetBoundAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetActivityIssuesAsync(activityDetail.Id, pageNumber);
                });
                if (collectionWithCount != null)
                {
                    // Items are appended on the main thread because the collection is bound to the
                    // UI and raises change notifications.
                    if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Issues.AddRange(collectionWithCount.Items);
                            RaisePropertyChanged(nameof(ShownComicsMessage));
                        });
                    }

                    // When adding a list the number of returned items is 99 and morePages is always TRUE
                    // The problem with this, is that an extra api call is made and the backend has to pay it.
                    // As moderators schedules they can take that extra cost to pay. If they don't and they
                    // didn't change it, we have to be sure it does not enter an infinite loop
                    if (this.Issues.Count == this.activityDetail.ComicCount)
                    {
                        this.MorePages = false;
                    }
                    else
                    {
                        // When ComicCount is null, the equality above is false, so in that case
                        // paging always follows the server's MorePages flag.
                        MorePages = collectionWithCount.MorePages;
                    }
                }
                else
                {
                    pageNumber--;
                }
            }
        }

        private async Task ShowCommentViewCommandExecute()
        {
            // IsSilentlyBusy keeps a second editor, and so a second subscription, from being
            // opened while the push is in progress.
            if (!IsSilentlyBusy && activityDetail != null)
            {
                IsSilentlyBusy = true;

                // The subscription is made before the modal is pushed so the editor's reply is
                // received. The handler unsubscribes after the first reply, so each opening
                // publishes at most one comment, and a null reply publishes nothing.
                MessagingCenter.Subscribe<EditLargeTextViewModel, string>(
                    this,
                    "editLargeText",
                    async (sender, comment) =>
                    {
                        if (comment != null)
                        {
                            await PublishComment(comment);
                        }

                        MessagingCenter.Unsubscribe<EditLargeTextViewModel, string>(this, "editLargeText");
                    });

                await NavigationService.PushModalAsync<EditLargeTextViewModel>((vm) =>
                {
                    // The editor title names the activity's user, or is empty when the activity
                    // has no user.
                    vm.Title = activityDetail.User != null ? string.Format(Strings.Strings.CommentActivity, activityDetail.User.NickName) : string.Empty;
                    vm.Placeholder = Strings.Strings.PlaceholderCommentList;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Skipped while a load is running. The comment is shown locally only when the server
        /// returns a positive Id; it is then completed with the logged-in user's data and the
        /// current UTC time as a Unix date, and inserted at the top, so the newest comment comes
        /// first.
        /// </summary>
        private async Task PublishComment(string comment)
        {
            if (!IsBusy && comment != null)
            {
                var myComment = new Comment { Text = comment };

                await ExecuteInternetBoundAsync(async () =>
                {
                    myComment.Id = await WebApiProvider.CommentActivity(activityDetail.Id, myComment);
                });

                if (myComment.Id > 0)
                {
                    myComment.UserId = CurrentUserLogged.Id;
                    myComment.UserAvatar = CurrentUserLogged.Avatar;
                    myComment.UserName = CurrentUserLogged.NickName;
                    myComment.CreatedAt = CommonFunctions.ToUnixDate(DateTime.UtcNow);
                    if (Comments == null)
                    {
                        Comments = new ObservableCollection<Comment>();
                    }

                    Comments.Insert(0, myComment);
                }

                // The analytics event is logged whether or not the server accepted the comment.
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.CommentActivity);
            }
        }

        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            // Taps are ignored while a previous navigation is still being pushed.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Items of the Collection type open as a series. All other items open as a comic.
                if (selectedItem.TypeId == (int)Models.Enums.CollectionItemType.Collection)
                {
                    await NavigationService.PushAsync<SerieDetailViewModel>((vm) =>
                    {
                        vm.SerieHeader = selectedItem;
                        vm.ForceLoad = true;
                    });
                }
                else
                {
                    await NavigationService.PushAsync<ComicDetailViewModel>((vm) =>
                    {
                        vm.ComicHeader = selectedItem;
                        vm.ForceLoad = true;
                    });
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the given user's profile; user must be non-null, as its Id is read inside the
        /// setup lambda.
        /// </summary>
        private async Task NavigateToUserProfileCommandExecute(UserData user)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<UserProfileViewModel>((vm) =>
                {
                    vm.UserId = user.Id;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Does nothing without an activity or while another silent action runs. The shared text
        /// pairs the user's nickname with the activity's Title() text and links to the activity's
        /// Url under the web base address; afterwards a Share event is logged.
        /// </summary>
        private async Task ShareCommandExecute()
        {
            if (activityDetail == null)
                return;

            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                string action = activityDetail.Title();

                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = $"{CommonSettings.SELRITRO_WEB}{ActivityDetail.Url}",
                    Title = $"{activityDetail.User.NickName} {action}"
                });

                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.Activity }
                };
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, parameters);

                IsSilentlyBusy = false;
            }
        }
        #endregion methods
    }
}
