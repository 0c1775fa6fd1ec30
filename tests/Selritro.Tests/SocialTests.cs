/*
 * Drives the app's screens end to end through its view models, for dedications, user lists,
 * follows, blocks and the activity feed. Each test signs in as a known account, taps commands on
 * the current page's binding context and asserts which page is shown and what state its view model
 * holds. The helpers all go through the shared Host: Vm reads the current page's view model, Tap
 * lets posted and started work finish, and Until polls for loads the pages start without awaiting.
 * SignInAgain switches accounts mid-test, so one user's action can be checked from another user's
 * view.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Media;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.ViewModel;
using Selritro.Core.Views;
using Selritro.Core.Views.Modals;
using Xamarin.Forms;
using Xunit;
using AppStrings = Selritro.Core.Strings.Strings;

namespace Selritro.Tests
{
    /// <summary>
    /// Dedications, user lists, profiles and the activity feed.
    /// </summary>
    public class SocialTests : AppTest
    {
        /// <summary>The view model of the page shown now.</summary>
        private T Vm<T>() where T : class
        {
            // IsAssignableFrom fails the test when the current page's binding context is not a T,
            // and otherwise returns it cast, so each Vm call also checks which kind of page is
            // shown.
            return Assert.IsAssignableFrom<T>(Host.CurrentPage.BindingContext);
        }

        /// <summary>
        /// A tap, then what it handed to the main thread (Device.BeginInvokeOnMainThread) and any
        /// work that started.
        /// </summary>
        private new async Task Tap(System.Windows.Input.ICommand command, object parameter = null)
        {
            await base.Tap(command, parameter);
            // Yielding lets work the tap posted to the main thread get its turn before Settle, so
            // Settle also waits for whatever that posted work started.
            await Task.Yield();
            await Settle();
        }

        /// <summary>Waits for what a page started without awaiting (such as a list's comics).</summary>
        private static async Task Until(System.Func<bool> done)
        {
            // Polls at most 500 times with a 10 ms delay between checks, so a condition gets
            // roughly five seconds or more to come true.
            for (var i = 0; i < 500 && !done(); i++)
            {
                await Task.Delay(10);
            }

            // The last check makes a condition that never came true fail the test here, instead of
            // the test going on to assert against half-loaded state.
            Assert.True(done());
        }

        /// <summary>Signs out by forgetting the kept login, as a fresh install would, and starts again.</summary>
        private async Task SignInAgain(string user, string password)
        {
            // With the kept login gone, Restart comes up signed out rather than as the previous
            // user, so SignIn really switches accounts.
            Host.Settings.Clear();
            await Restart();
            await SignIn(user, password);
        }

        /// <summary>
        /// Reaches a profile the way a user would: search, the users tab, then the single result
        /// whose title is the nickname. Single fails the test if the nickname is missing or appears
        /// twice.
        /// </summary>
        private async Task<UserProfileViewModel> OpenProfileFromSearch(string nickname)
        {
            await Tap(Vm<Selritro.Core.ViewModel.Base.ViewModelBase>().GoToSearchViewCommand);
            var search = Vm<SearchViewModel>();
            search.TextToSearch = nickname;

            // As a user would, search once the suggestions for the typed text have come.
            await Until(() => search.MySuggestions != null && !search.IsSilentlyBusy);
            await Tap(search.SearchCommand);
            var results = Vm<SearchResultViewModel>();
            // The users tab puts users into MySearch, and a user's nickname is matched against the
            // item's Title.
            await Tap(results.SelectedTabCommand, SearchResultViewModel.TAB_USERS);
            await Tap(results.ItemSelectedCommand, results.MySearch.Single(u => u.Title == nickname));
            Assert.IsType<UserProfileView>(Host.CurrentPage);
            return Vm<UserProfileViewModel>();
        }

        /// <summary>Writes a comment in the large-text editor and presses send, as a user would.</summary>
        private async Task WriteInEditor(string text)
        {
            // Finds the editor and its send button by their names in the page. SendClicked fires
            // the button's Clicked as a real press does, so the page's own handler runs. Settle
            // runs twice with a yield between: the first waits for the send, the yield lets
            // main-thread work it posted run, and the second waits for what that work started,
            // such as going back.
            var editor = Assert.IsType<EditLargeTextView>(Host.CurrentPage);
            editor.FindByName<Editor>("myEditor").Text = text;
            ((IButtonController)editor.FindByName<Button>("sendReview")).SendClicked();
            await Settle();
            await Task.Yield();
            await Settle();
        }

        [Fact]
        public void DedicationsNeedProThenUploadAndEdit() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            await Tap(Get<MasterViewModel>().NavigateToUserProfileCommand);
            await Tap(Vm<UserProfileViewModel>().NavigateToUserDedicationsCommand);
            var gallery = Vm<MyDedicationsViewModel>();
            Assert.IsType<MyDedicationsView>(Host.CurrentPage);
            // Ana starts with one dedication, and while she is not pro, adding one leads to the
            // subscription page instead of the upload page.
            Assert.Single(gallery.MyDedications);
            await Tap(gallery.AddDedicationCommand);
            Assert.IsType<SubscriptionView>(Host.CurrentPage);

            await MakePro("ana");
            // The new sign-in starts a fresh session, so the app loads ana's account as it is
            // after MakePro.
            await SignInAgain("ana", "ana12345");
            await Tap(Get<MasterViewModel>().NavigateToUserProfileCommand);
            var profile = Vm<UserProfileViewModel>();
            await Tap(profile.NavigateToUserDedicationsCommand);
            gallery = Vm<MyDedicationsViewModel>();
            await Tap(gallery.AddDedicationCommand);
            var upload = Vm<UploadPhotoViewModel>();
            await Tap(upload.UploadPhotoCommand);
            Assert.IsType<UploadPhotoView>(Host.CurrentPage);
            ((MediaStandIn)CrossMedia.Current).NextFile = NewPicture(1200, 800);
            await Tap(upload.OptionSelectedCommand, UploadPhotoViewModel.MENU_OPTION_CHOOSE_PHOTO);
            Assert.NotNull(upload.Preview);
            await Tap(upload.UploadPhotoCommand);
            Assert.IsType<MyDedicationsView>(Host.CurrentPage);
            // The gallery view model was taken before the upload, so its count going from 1 to 2
            // shows the upload updated that same gallery.
            Assert.Equal(2, gallery.MyDedications.Count);

            // Edit the signed copy's picture from the comic's "my copy" page.
            await Tap(gallery.GoBackCommand);
            // The profile view model from before the gallery still holds the library; comic 10 is
            // the one whose copy is signed.
            await Tap(profile.ItemSelectedCommand, profile.LibraryComics.Single(c => c.Id == 10));
            await Tap(Vm<ComicDetailViewModel>().EditMyComicCommand);
            var myCopy = Vm<EditMyComicViewModel>();
            // Opening an existing signature from the copy's page puts the upload page into edition
            // mode, with that dedication's description and author ready to change.
            await Tap(myCopy.DedicationSelectedCommand, myCopy.MyComic.SignaturesList.Single());
            upload = Vm<UploadPhotoViewModel>();
            Assert.True(upload.EditionMode);
            upload.Dedication.Description = "Signed twice";
            await Tap(upload.AuthorSelectedCommand, upload.Authors.Single(a => a.Name == "Jonah Okafor"));
            await Tap(upload.UploadPhotoCommand);
            Assert.IsType<EditMyComicView>(Host.CurrentPage);
            var edited = myCopy.MyComic.SignaturesList.Single();
            // The tuple compare checks the new description and that the chosen author's id, 4, was
            // saved.
            Assert.Equal(("Signed twice", 4), (edited.Description, edited.Author.Id));
            // A failed save would show a dialog, so no dialogs at all shows every step went
            // through.
            Assert.Empty(Host.Dialogs.Shown);

            // A first dedication shows in a gallery that was empty.
            await MakePro("bencomics");
            await SignInAgain("bencomics", "benpass1");
            await Tap(Get<DiscoverViewModel>().NavigateToComicLibraryCommand);
            await Tap(Get<MyCollectionViewModel>().NavigateToMyGalleryCommand);
            gallery = Vm<MyDedicationsViewModel>();
            // A gallery without dedications holds null rather than an empty list.
            Assert.Null(gallery.MyDedications);
            await Tap(gallery.AddDedicationCommand);
            upload = Vm<UploadPhotoViewModel>();
            ((MediaStandIn)CrossMedia.Current).NextFile = NewPicture(800, 800);
            await Tap(upload.OptionSelectedCommand, UploadPhotoViewModel.MENU_OPTION_CHOOSE_PHOTO);
            await Tap(upload.UploadPhotoCommand);
            Assert.Single(gallery.MyDedications);
            // After the first upload the list exists and the empty-gallery info is cleared.
            Assert.Null(gallery.EmptyInfoToShow);
        });

        [Fact]
        public void ListsBrowseLikeCommentCreateEditAndDelete() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            await Tap(Get<MasterViewModel>().NavigateToListsCommand);
            var lists = Vm<ListsViewModel>();
            Assert.IsType<ListsView>(Host.CurrentPage);
            Assert.Equal(6, lists.Categories.Count);
            // A row recycled from a crossover list to a personal one shows no badge.
            var row = (ViewCell)Host.CurrentPage.FindByName<ListView>("lists").TemplatedItems[0];
            var personal = (ListBase)row.BindingContext;
            row.BindingContext = new ListBase { Type = (int)ListType.Crossover, Creator = personal.Creator, SampleIssues = personal.SampleIssues };
            row.BindingContext = personal;
            Assert.DoesNotContain(Descendants(row.View).OfType<Label>(), l => l.Text == AppStrings.Crossover);
            await Tap(lists.CategorySelectedCommand, lists.Categories.Single(c => c.Id == 1102));
            var category = Vm<CategorizedListsViewModel>();
            Assert.IsType<CategorizedListsView>(Host.CurrentPage);
            await Tap(category.ItemSelectedCommand, category.Lists.Single(l => l.Title == "To read this summer"));

            var detail = Vm<ListDetailViewModel>();
            Assert.IsType<ListDetailView>(Host.CurrentPage);
            // The list's comics load without being awaited, so the test polls the busy flag before
            // counting them.
            await Until(() => !detail.IsBusyComics);
            Assert.Equal(2, detail.Comics.Count);
            await Tap(detail.LikeListCommand);
            // The like raises the count from 0 to 1, and the same like later puts this list in
            // ana's favorites tab.
            Assert.Equal(1, detail.LikeCount);

            await Tap(detail.NavigateToCommentsCommand);
            var comments = Vm<ListCommentsViewModel>();
            await Tap(comments.ShowCommentViewCommand);
            // A 1001-character comment is refused and the editor stays open, while the short one
            // is sent and the page returns to the comments, newest first.
            await WriteInEditor(new string('a', 1001));
            Assert.IsType<EditLargeTextView>(Host.CurrentPage);
            await WriteInEditor("Great summer picks");
            Assert.IsType<ListCommentsView>(Host.CurrentPage);
            Assert.Equal("Great summer picks", comments.Comments.First().Text);

            // From a comic of the list: create a list with it (a title is needed), then add it to another.
            await Tap(comments.GoBackCommand);
            await Tap(detail.ItemSelectedCommand, detail.Comics.Single(c => c.Id == 10));
            await Tap(Vm<ComicDetailViewModel>().AddToListCommand);
            var addTo = Vm<AddComicToListViewModel>();
            await Tap(addTo.CreateNewListCommand);
            var create = Vm<CreateNewListViewModel>();
            await Tap(create.CreateNewListCommand);
            // Creating with no title shows the no-title error and creates nothing; once a title is
            // set the new list is created with the comic, and the page goes back to the comic.
            Assert.Contains(Host.Dialogs.Shown, d => d.Contains(AppStrings.NewListNoTitleError));
            create.NewList.Title = "Gardens";
            await Tap(create.CreateNewListCommand);
            Assert.IsType<ComicDetailView>(Host.CurrentPage);
            await Tap(Vm<ComicDetailViewModel>().AddToListCommand);
            addTo = Vm<AddComicToListViewModel>();
            // The new list comes before the older one, and the comic then goes to the older list,
            // with a toast naming it.
            Assert.Equal(new[] { "Gardens", "Best space operas" }, addTo.Lists.Select(l => l.Title));
            await Tap(addTo.AddComicToListCommand, addTo.Lists.Single(l => l.Title == "Best space operas"));
            Assert.Contains(string.Format(AppStrings.ComicAddedToList, "Best space operas"), Host.Toasts.Shown);

            // My lists: edit one's info and comics, then delete the new one after the confirmation.
            await Tap(Get<MasterViewModel>().NavigateToUserProfileCommand);
            await Tap(Vm<UserProfileViewModel>().NavigateToCreatedListsCommand);
            var mine = Vm<UserListsViewModel>();
            // Only the set of titles is checked here, so they are sorted before comparing.
            Assert.Equal(new[] { "Best space operas", "Gardens" }, mine.List.Select(l => l.Title).OrderBy(t => t));
            await Tap(mine.ItemSelectedCommand, mine.List.Single(l => l.Title == "Best space operas"));
            detail = Vm<ListDetailViewModel>();
            await Tap(detail.EditListCommand);
            var edit = Vm<EditListViewModel>();
            edit.UpdatedList.Title = "Space operas";
            await Tap(edit.UpdateListCommand);
            // Saving the edit updates the open detail's header in place.
            Assert.Equal("Space operas", detail.ListHeader.Title);
            await Tap(detail.EditListComicsCommand);
            var editComics = Vm<EditListComicsViewModel>();
            Assert.Equal(4, editComics.ListIssues.Count);
            await Tap(editComics.RemoveFromListCommand, editComics.ListIssues.First());
            await Tap(editComics.GoBackCommand);
            await Until(() => !detail.IsBusyComics);
            // Removing the first of the four comics leaves the other three in their earlier order
            // once the detail reloads.
            Assert.Equal(new[] { 2, 14, 10 }, detail.Comics.Select(c => c.Id));

            await Tap(detail.GoBackCommand);
            await Tap(mine.ItemSelectedCommand, mine.List.Single(l => l.Title == "Gardens"));
            await Tap(Vm<ListDetailViewModel>().EditListCommand);
            await Tap(Vm<EditListViewModel>().DeleteListCommand);
            // The confirmation dialog is shown and the test goes on as if it were confirmed:
            // reloading the created tab lists only the renamed list.
            Assert.Contains(Host.Dialogs.Shown, d => d.Contains(AppStrings.DeleteListConfirmation));
            await Tap(Vm<UserListsViewModel>().SelectedTabCommand, UserListsViewModel.TAB_CREATED);
            Assert.Equal(new[] { "Space operas" }, Vm<UserListsViewModel>().List.Select(l => l.Title));
            await Tap(Vm<UserListsViewModel>().SelectedTabCommand, UserListsViewModel.TAB_FAVORITE);
            // The favorite tab holds exactly the list ana liked earlier in this test.
            Assert.Equal(new[] { "To read this summer" }, Vm<UserListsViewModel>().List.Select(l => l.Title));
        });

        [Fact]
        public void ProfilesFollowRequestBlockAndCollections() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            await Tap(Get<MasterViewModel>().NavigateToUserProfileCommand);
            await Tap(Vm<UserProfileViewModel>().NavigateToFollowingCommand);
            var following = Vm<UserFollowingViewModel>();
            await Tap(following.ItemSelectedCommand, following.UserList.Single(u => u.NickName == "bencomics"));
            var ben = Vm<UserProfileViewModel>();
            // Ana follows ben, and the user button toggles from following to none.
            Assert.Equal(UserProfileViewModel.STATE_FOLLOWING_FOLLOWING, ben.FollowState);
            await Tap(ben.UserButtonCommand);
            Assert.Equal(UserProfileViewModel.STATE_FOLLOWING_NONE, ben.FollowState);
            await Tap(ben.GoBackCommand);
            await Tap(following.SelectedTabCommand, UserFollowingViewModel.TAB_FOLLOWING);
            // With no one followed, the following tab's list is null.
            Assert.Null(following.UserList);
            await Tap(following.SelectedTabCommand, UserFollowingViewModel.TAB_FOLLOWERS);
            // Ben still follows ana, so he is found in her followers and the same button follows
            // him back.
            await Tap(following.ItemSelectedCommand, following.UserList.Single(u => u.NickName == "bencomics"));
            ben = Vm<UserProfileViewModel>();
            await Tap(ben.UserButtonCommand);
            Assert.Equal(UserProfileViewModel.STATE_FOLLOWING_FOLLOWING, ben.FollowState);

            // Ben's collection, then one series' comics.
            await Tap(ben.NavigateToUserLibraryCommand);
            var library = Vm<UserProfileCollectionViewModel>();
            await Tap(library.ItemSelectedCommand, library.UserCollection.Single(s => s.Title == "Night Market"));
            var comics = Vm<UserProfileComicsViewModel>();
            // The series' comics are listed as ids 14, 15 and 16, in that order.
            Assert.Equal(new[] { 14, 15, 16 }, comics.ComicsList.Select(c => c.Id));
            await Tap(comics.GoBackCommand);
            await Tap(library.GoBackCommand);

            // Block after the confirmation, then unblock from the settings' blocked users.
            await Tap(ben.OptionSelectedCommand, UserProfileViewModel.BLOCK_MENU_OPTION);
            // The block option asks for confirmation, and the state is blocked only after it goes
            // through.
            Assert.Equal(UserProfileViewModel.STATE_FOLLOWING_BLOCKED, ben.FollowState);
            await Tap(Get<MasterViewModel>().NavigateToSettingsCommand);
            await Tap(Vm<SettingsViewModel>().NavigationCommand, (int)Selritro.Core.Common.CommonEnums.SettingsSection.Privacy);
            await Tap(Vm<SettingsViewModel>().ManageBlockedUsersCommand);
            var blocked = Vm<BlockedUsersViewModel>();
            var blockedBen = blocked.BlockedUsers.Single();
            await Tap(blocked.UnblockCommand, blockedBen);
            // Unblocking clears the flag on the listed user itself; reopening the page then shows
            // no blocked users at all, as null.
            Assert.False(blockedBen.IsBlocked);
            await Tap(blocked.GoBackCommand);
            await Tap(Vm<SettingsViewModel>().ManageBlockedUsersCommand);
            Assert.Null(Vm<BlockedUsersViewModel>().BlockedUsers);

            // Chloé is private: ana's request is pending; she withdraws it and asks again.
            var chloe = await OpenProfileFromSearch("chloe_d");
            // Ana's request to the private profile is pending, so the library is withheld as null.
            Assert.Equal(UserProfileViewModel.STATE_FOLLOWING_PENDING, chloe.FollowState);
            Assert.Null(chloe.LibraryComics);
            // Tapping while pending withdraws the request, and tapping again sends a new one,
            // announced with a toast naming the user.
            await Tap(chloe.UserButtonCommand);
            Assert.Equal(UserProfileViewModel.STATE_FOLLOWING_NONE, chloe.FollowState);
            await Tap(chloe.UserButtonCommand);
            Assert.Contains(string.Format(AppStrings.SentFollowRequestToUser, "chloe_d"), Host.Toasts.Shown);

            // Chloé accepts it; ana then sees her library.
            await SignInAgain("chloe_d", "chloe2024");
            await Tap(Get<MasterViewModel>().NavigateToUserProfileCommand);
            await Tap(Vm<UserProfileViewModel>().NavigateToFollowingCommand);
            following = Vm<UserFollowingViewModel>();
            await Tap(following.SelectedTabCommand, UserFollowingViewModel.TAB_FOLLOWERS);
            // The pending count is read from the followers tab before the requests page is opened.
            Assert.Equal(1, following.PendingRequests);
            await Tap(following.NavigateToFollowRequestsCommand);
            var requests = Vm<FollowRequestsViewModel>();
            await Tap(requests.AcceptRequestCommand, requests.Requests.Single(u => u.NickName == "ana"));
            await SignInAgain("ana", "ana12345");
            chloe = await OpenProfileFromSearch("chloe_d");
            Assert.Equal(UserProfileViewModel.STATE_FOLLOWING_FOLLOWING, chloe.FollowState);
            // Once the request is accepted, ana sees chloe_d's library, including comic 19, and
            // her dedication gallery.
            Assert.Contains(chloe.LibraryComics, c => c.Id == 19);
            await Tap(chloe.NavigateToUserDedicationsCommand);
            Assert.Equal("/gallery/2.jpg", Vm<MyDedicationsViewModel>().MyDedications.Single().Image);
            // Splitting at the first brace keeps the text before the name placeholder, so block
            // and unblock confirmations for any user match by that prefix; every other dialog must
            // be absent.
            Assert.Empty(Host.Dialogs.Shown.Where(d => !d.Contains(AppStrings.BlockConfirmation.Split('{')[0]) && !d.Contains(AppStrings.UnblockConfirmation.Split('{')[0])));
        });

        [Fact]
        public void ActivityFeedDetailAndComment() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            await Tap(Get<DiscoverViewModel>().NavigateToActivityCommand);
            var feed = Vm<ActivityViewModel>();
            Assert.IsType<ActivityView>(Host.CurrentPage);
            // Only ana and bencomics appear in the feed, each counted once whatever their number
            // of activities.
            Assert.Equal(new[] { "ana", "bencomics" }, feed.Activities.Select(a => a.User.NickName).Distinct().OrderBy(n => n));
            var benRead = feed.Activities.First(a => a.User.NickName == "bencomics" && a.TypeID == 6);
            Assert.NotEmpty(benRead.Title());

            await Tap(feed.SelectedItemCommand, benRead);
            var detail = Vm<ActivityDetailViewModel>();
            Assert.IsType<ActivityDetailView>(Host.CurrentPage);
            // The chosen activity's detail shows a single issue, id 14.
            Assert.Equal(14, detail.Issues.Single().Id);
            await Tap(detail.ShowCommentViewCommand);
            await WriteInEditor("Night Market is great");
            Assert.Equal("Night Market is great", detail.Comments.First().Text);
            await Tap(detail.GoBackCommand);
            await Tap(feed.SelectedItemCommand, benRead);
            // Reopening the activity loads the comment again exactly once, so it was saved and is
            // not duplicated.
            Assert.Equal("Night Market is great", Vm<ActivityDetailViewModel>().Comments.Single().Text);

            await Tap(Vm<ActivityDetailViewModel>().GoBackCommand);
            // Selecting the activity with TypeID 4 opens a list's detail page rather than an
            // activity detail.
            await Tap(feed.SelectedItemCommand, feed.Activities.Single(a => a.User.NickName == "bencomics" && a.TypeID == 4));
            Assert.Equal("To read this summer", Vm<ListDetailViewModel>().Details.Title);
            Assert.Empty(Host.Dialogs.Shown);
        });

        [Fact]
        public void ListRulesRefuseDuplicatesAndBlankTitlesAndHidePrivateLists() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            await Tap(Get<MasterViewModel>().NavigateToListsCommand);
            var lists = Vm<ListsViewModel>();
            // The lists page shows exactly these two titles, sorted before comparing.
            Assert.Equal(new[] { "Best space operas", "To read this summer" }, lists.Lists.Select(l => l.Title).OrderBy(t => t));
            await Tap(lists.ItemSelectedCommand, lists.Lists.Single(l => l.Title == "Best space operas"));
            var detail = Vm<ListDetailViewModel>();
            await Until(() => !detail.IsBusyComics);
            await Tap(detail.ItemSelectedCommand, detail.Comics.First());
            await Tap(Vm<ComicDetailViewModel>().AddToListCommand);
            var addTo = Vm<AddComicToListViewModel>();
            await Tap(addTo.AddComicToListCommand, addTo.Lists.Single(l => l.Title == "Best space operas"));
            // Adding a comic to a list that already holds it only shows a toast.
            Assert.Contains(AppStrings.ComicAlreadyInList, Host.Toasts.Shown);

            await Tap(addTo.CreateNewListCommand);
            var create = Vm<CreateNewListViewModel>();
            create.NewList.Title = "   ";
            await Tap(create.CreateNewListCommand);
            // A title of spaces gets a different error than an empty one, and the page stays open.
            Assert.Contains(Host.Dialogs.Shown, d => d.Contains(AppStrings.NewListTitleError));
            Assert.IsType<CreateNewListView>(Host.CurrentPage);
        });

        [Fact]
        public void BlockingEndsFollowingAndRejectedRequestsAreDropped() => Run(async () =>
        {
            await SignIn("bencomics", "benpass1");
            await Tap(Get<MasterViewModel>().NavigateToUserProfileCommand);
            await Tap(Vm<UserProfileViewModel>().NavigateToFollowingCommand);
            var following = Vm<UserFollowingViewModel>();
            await Tap(following.ItemSelectedCommand, following.UserList.Single(u => u.NickName == "ana"));
            // Ben blocks ana from her profile in his following list.
            await Tap(Vm<UserProfileViewModel>().OptionSelectedCommand, UserProfileViewModel.BLOCK_MENU_OPTION);

            // Ana no longer follows ben nor is followed by him, and cannot find him.
            await SignInAgain("ana", "ana12345");
            await Tap(Get<MasterViewModel>().NavigateToUserProfileCommand);
            await Tap(Vm<UserProfileViewModel>().NavigateToFollowingCommand);
            following = Vm<UserFollowingViewModel>();
            Assert.Null(following.UserList);
            await Tap(following.SelectedTabCommand, UserFollowingViewModel.TAB_FOLLOWERS);
            // The block removed the follow both ways, so both tabs are null for ana.
            Assert.Null(following.UserList);
            await Tap(following.GoToSearchViewCommand);
            var search = Vm<SearchViewModel>();
            search.TextToSearch = "bencomics";
            await Until(() => search.MySuggestions != null && !search.IsSilentlyBusy);
            await Tap(search.SearchCommand);
            var results = Vm<SearchResultViewModel>();
            await Tap(results.SelectedTabCommand, SearchResultViewModel.TAB_USERS);
            // Search results may be null when nothing matches, so an empty sequence stands in for
            // the check.
            Assert.DoesNotContain(results.MySearch ?? Enumerable.Empty<CollectionItem>(), u => u.Title == "bencomics");

            // Chloé rejects ana's pending request: it is gone, and ana may ask again.
            await SignInAgain("chloe_d", "chloe2024");
            await Tap(Get<MasterViewModel>().NavigateToUserProfileCommand);
            await Tap(Vm<UserProfileViewModel>().NavigateToFollowingCommand);
            following = Vm<UserFollowingViewModel>();
            await Tap(following.SelectedTabCommand, UserFollowingViewModel.TAB_FOLLOWERS);
            await Tap(following.NavigateToFollowRequestsCommand);
            var requests = Vm<FollowRequestsViewModel>();
            // The rejected request is chloe_d's only one.
            await Tap(requests.RejectRequestCommand, requests.Requests.Single());
            await Tap(requests.GoBackCommand);
            await Tap(following.SelectedTabCommand, UserFollowingViewModel.TAB_FOLLOWERS);
            // After the rejection there are no pending requests and no followers left.
            Assert.Equal(0, following.PendingRequests);
            Assert.Null(following.UserList);
            await SignInAgain("ana", "ana12345");
            var chloe = await OpenProfileFromSearch("chloe_d");
            // The dropped request leaves ana's state at none, not pending, so she can ask again.
            Assert.Equal(UserProfileViewModel.STATE_FOLLOWING_NONE, chloe.FollowState);
        });
    }
}
