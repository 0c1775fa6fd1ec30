/*
 * Runs the library flows end to end: the collection hub, series and comic lists with their
 * filters, the wishlist, the reading list and its pending comics, the reading objective, and
 * monthly progress and statistics. Tests sign in a seeded user, move by tapping view model
 * commands, and then check the models, the current page, settings stored on the device, share
 * requests, toasts and dialogs. Features gated behind Pro show a popup, which ClosePopup asserts
 * and dismisses; the Pro test calls MakePro before sign-in instead. ServerMe reads the account
 * back over HTTP so a test can show that a change reached the server.
 */
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.Models.Enums;
using Selritro.Core.ViewModel;
using Selritro.Core.Views;
using Selritro.Core.Views.Modals;
using Selritro.Core.Views.Popups;
using Xamarin.Essentials;
using Xunit;
using AppStrings = Selritro.Core.Strings.Strings;

namespace Selritro.Tests
{
    /// <summary>
    /// My collection, the wishlist, the reading list and what hangs from it (pending comics, progress,
    /// statistics, the reading objective). Seed: ana owns Starfall Rangers #1–#4 (read #1–#3) and The Clockwork
    /// Garden #1–#4 (read #1), wants Starfall #5 and Night Market #1, reads editions 1 and 3 in that order.
    /// </summary>
    public class MyLibraryTests : AppTest
    {
        /// <summary>The view model of the page on top (pages of view models that are not singletons get their own).</summary>
        private T Shown<T>() where T : class
        {
            // Reads the model from the top page's BindingContext, so it fails when another page is
            // on top.
            return Assert.IsType<T>(Host.CurrentPage.BindingContext);
        }

        /// <summary>GET /me as the API stand-in now answers it for the signed-in user.</summary>
        private async Task<JsonElement> ServerMe()
        {
            // Makes a new client per call, disposed by using. The bearer token is the access token
            // saved under the login setting, so the request runs as the user who signed in.
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Host.Settings.SecureStoreRead<LoginData>(CommonSettings.SETTING_LOGIN_DATA).Access_token);
            return JsonDocument.Parse(await client.GetStringAsync($"{Api.Url}/v1.18/me")).RootElement;
        }

        private async Task ClosePopup()
        {
            // Checking the page type first means a feature that skipped its Pro gate fails here,
            // not at the close tap.
            Assert.IsType<ProPopupView>(Host.CurrentPage);
            await Tap(Get<ProPopupViewModel>().CloseCommand);
        }

        [Fact]
        public void MyCollectionShowsCountsAndKeepsFiltersForPro() => Run(async () =>
        {
            // Without Pro, the statistics, the reading list opened from the hub, the series title
            // search and the comic quick filter each open the Pro popup.
            await SignIn("ana", "ana12345");
            await Tap(Get<DiscoverViewModel>().NavigateToComicLibraryCommand);
            var hub = Get<MyCollectionViewModel>();
            Assert.IsType<MyCollectionView>(Host.CurrentPage);
            // The seed's four owned issues of each of two series give 8 comics and 2 collections.
            Assert.Equal(8, hub.Statistics.Comics);
            Assert.Equal(2, hub.Statistics.Collections);
            // The basic banner section is expected here; with Pro, the next test finds the reading
            // statistics section instead.
            Assert.Contains(hub.Sections, s => s.Type == MyCollectionSectionType.BasicBanner);
            await Tap(hub.ShowStatisticsProPopupCommand);
            await ClosePopup();
            await Tap(hub.NavigateToReadingListCommand);
            await ClosePopup();
            await Tap(hub.ShareCommand);
            Assert.EndsWith("/ana/collection", Share.Requests.Last().Uri);

            await Tap(hub.NavigateToMyCollectionsCommand);
            var series = Get<MyCollectionsViewModel>();
            Assert.IsType<MyCollectionsView>(Host.CurrentPage);
            Assert.Equal(new[] { "Starfall Rangers", "The Clockwork Garden" }, series.Collections.Select(c => c.Title));
            await Tap(series.SearchTitleCommand);
            await ClosePopup();
            // Returns to the hub so that the hub's next command is tapped from its own page.
            await Tap(series.GoBackCommand);

            await Tap(hub.NavigateToMyComicsCommand);
            var comics = Get<ComicMyCollectionViewModel>();
            Assert.IsType<ComicMyCollectionView>(Host.CurrentPage);
            Assert.Equal(8, comics.MyCollection.Count);
            await Tap(comics.FilterSelectedCommand, comics.QuickFilters.First());
            await ClosePopup();
        });

        [Fact]
        public void ProFiltersMyComicsByASuggestedAuthorAndMySeriesByStatus() => Run(async () =>
        {
            // MakePro runs before sign-in, so the session starts with Pro already set.
            await MakePro("ana");
            await SignIn("ana", "ana12345");
            await Tap(Get<DiscoverViewModel>().NavigateToComicLibraryCommand);
            var hub = Get<MyCollectionViewModel>();
            Assert.Contains(hub.Sections, s => s.Type == MyCollectionSectionType.ReadingStatistics);

            await Tap(hub.NavigateToMyComicsCommand);
            var comics = Get<ComicMyCollectionViewModel>();
            // The quick filter with Id -1 opens the full filter page rather than applying a filter
            // directly.
            await Tap(comics.FilterSelectedCommand, comics.QuickFilters.Single(f => f.Id == -1));
            Assert.IsType<MyCollectionFilterView>(Host.CurrentPage);
            await Tap(Shown<MyCollectionFilterViewModel>().FilterSelectedCommand, (int)MyCollectionFilterType.Author);
            var selector = Shown<MyCollectionSearchSelectorViewModel>();
            Assert.IsType<MyCollectionSearchSelectorView>(Host.CurrentPage);
            selector.TextToSearch = "ram";
            // Waits the search pause plus 200 ms and then settles, so the suggestion call has
            // finished before MySuggestions is read.
            await Task.Delay(CommonSettings.MILISECONDS_TO_WAIT_SEARCH + 200);
            await Settle();
            // Exactly one author matches the text. Filtering by that author leaves the four owned
            // issues of the second series.
            var priya = Assert.Single(selector.MySuggestions);
            Assert.Equal("Priya Raman", priya.Label);
            await Tap(selector.SuggestSelectedCommand, priya);
            await Tap(selector.SearchCommand);
            Assert.IsType<ComicMyCollectionView>(Host.CurrentPage);
            Assert.Equal(new[] { "#1", "#2", "#3", "#4" }, comics.MyCollection.Select(c => c.IssueNumber).OrderBy(n => n));
            Assert.All(comics.MyCollection, c => Assert.Equal("The Clockwork Garden", c.Title));
            await Tap(comics.GoBackCommand);

            // To buy: still collecting and missing an issue already out (Starfall #5); the garden is complete.
            await Tap(hub.NavigateToMyCollectionsCommand);
            var series = Get<MyCollectionsViewModel>();
            await Tap(series.FilterSelectedCommand, series.QuickFilters.Single(f => f.Id == (int)MyCollectionFilterType.EditionStatus));
            // The edition status quick filter opens an options page, and setting SelectedItem
            // picks an option the way a tap would.
            var options = Shown<MyCollectionSearchOptionsViewModel>();
            Assert.IsType<MyCollectionSearchOptionsView>(Host.CurrentPage);
            options.SelectedItem = options.Options.Single(o => o.Value == "5");
            await Tap(options.SearchCommand);
            Assert.IsType<MyCollectionsView>(Host.CurrentPage);
            // Only the series that is still collecting and missing a released issue remains.
            Assert.Equal(new[] { "Starfall Rangers" }, series.Collections.Select(c => c.Title));
        });

        [Fact]
        public void WishlistChangesOrderAndIsShared() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            await Tap(Get<DiscoverViewModel>().NavigateToWantedCommand);
            var wanted = Shown<WantedViewModel>();
            Assert.IsType<WantedView>(Host.CurrentPage);
            // The default order puts 5 first; alphabetical order puts 14 first.
            Assert.Equal(new[] { 5, 14 }, wanted.CollectionItemList.Select(c => c.Id));

            await Tap(wanted.ChangeOrderCommand, (int)WishlistOrder.Alphabetical);
            Assert.Equal(new[] { 14, 5 }, wanted.CollectionItemList.Select(c => c.Id));
            // The chosen order is saved in the stored user data, so it outlasts the page.
            Assert.Equal(WishlistOrder.Alphabetical, Host.Settings.SecureStoreRead<UserLogged>(CommonSettings.SETTING_USER_DATA).WishlistOrder);

            await Tap(wanted.ShareCommand);
            Assert.EndsWith("/ana/wanted", Share.Requests.Last().Uri);
        });

        [Fact]
        public void AnotherUsersWishlistIsAlphabeticalUnsharedAndPrivateWhenHidden() => Run(async () =>
        {
            await SignIn("bencomics", "benpass1");
            // As the profile's Wanted link opens it.
            await Get<Selritro.Core.Services.INavigationService>().PushAsync<WantedViewModel>(vm => vm.Header = new WantedHeader { Id = 1, NickName = "ana" });
            await Settle();
            var wanted = Shown<WantedViewModel>();
            // Another user's list comes in alphabetical order, as after the change in the previous
            // test.
            Assert.Equal(new[] { 14, 5 }, wanted.CollectionItemList.Select(c => c.Id));
            // With no share action, ShareCommand does nothing, which the unchanged request count
            // proves.
            Assert.Null(wanted.ShareAction);
            var shared = Share.Requests.Count;
            await Tap(wanted.ShareCommand);
            Assert.Equal(shared, Share.Requests.Count);

            await Tap(wanted.GoBackCommand);
            await Get<Selritro.Core.Services.INavigationService>().PushAsync<WantedViewModel>(vm => vm.Header = new WantedHeader { Id = 3, NickName = "chloe_d" });
            await Settle();
            // A hidden wishlist leaves the list null and raises a dialog.
            Assert.Null(Shown<WantedViewModel>().CollectionItemList);
            Assert.NotEmpty(Host.Dialogs.Shown);
        });

        [Fact]
        public void ReadingListIsReorderedTrimmedAndRefilledFromPending() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            await Tap(Get<DiscoverViewModel>().NavigateToReadingListCommand);
            var list = Get<ReadingListViewModel>();
            Assert.IsType<ReadingListView>(Host.CurrentPage);
            // The next unread issue of each edition, in reading order: #4 of the first series
            // (#1–#3 read) and #2 of the second (#1 read).
            Assert.Equal(new[] { "#4", "#2" }, list.ReadingList.Comics.Select(c => c.IssueNumber));
            // The add-more button stays hidden while the list holds comics.
            Assert.False(list.ShowAddMoreComicsButton);
            await Tap(list.MarkReadCommand, list.ReadingList.Comics[0]);
            await ClosePopup();

            // Move reorders the collection locally, as a drag would, and ReorderListCommand sends
            // the new order. Leaving and reopening reloads the list, so 3 before 1 shows that the
            // order was saved.
            list.ReadingList.Comics.Move(1, 0);
            await Tap(list.ReorderListCommand);
            await Tap(list.GoBackCommand);
            await Tap(Get<DiscoverViewModel>().NavigateToReadingListCommand);
            Assert.Equal(new[] { 3, 1 }, list.ReadingList.Comics.Select(c => c.IdEdition));

            await Tap(list.ShowComicMenuCommand, list.ReadingList.Comics[0]);
            await Tap(list.OptionSelectedCommand, ReadingListViewModel.REMOVE_MENU_OPTION);
            Assert.Equal(new[] { 1 }, list.ReadingList.Comics.Select(c => c.IdEdition));
            // Removing edition 3 makes its three unread owned issues, #2 to #4, pending.
            Assert.Equal(3, list.ReadingList.PendingComics);

            await Tap(list.NavigateToPendingCommand);
            var pending = Get<ReadingListPendingViewModel>();
            Assert.IsType<ReadingListPendingView>(Host.CurrentPage);
            var garden = Assert.Single(pending.PendingComicsList);
            Assert.Equal(3, garden.Pending);
            // Sets the flag and fires the command together, as a tap on the item's checkbox would.
            garden.IsSelected = true;
            await Tap(pending.SelectItemCommand, garden);
            await Tap(pending.AddToReadingListCommand);
            Assert.IsType<ReadingListView>(Host.CurrentPage);
            // An edition added from pending goes to the end of the list, after edition 1.
            Assert.Equal(new[] { 1, 3 }, list.ReadingList.Comics.Select(c => c.IdEdition));
            Assert.False(list.ShowAddMoreComicsButton);
        });

        [Fact]
        public void DiscoverReadingListWidgetFollowsAnEditionAddedFromPending() => Run(async () =>
        {
            await SignIn("chloe_d", "chloe2024");
            var discover = Get<DiscoverViewModel>();
            var widget = discover.Groups.Single(g => g.Id == (int)WebApiId.CurrentReadingList);
            // This user's widget starts with comic 20 only.
            Assert.Equal(new[] { 20 }, widget.SummaryItems.Select(c => c.Id));
            await Tap(discover.NavigateToReadingListCommand);
            var list = Get<ReadingListViewModel>();
            await Tap(list.NavigateToPendingCommand);
            var pending = Get<ReadingListPendingViewModel>();
            var starfall = pending.PendingComicsList.Single(c => c.IdComic == 1);
            starfall.IsSelected = true;
            await Tap(pending.SelectItemCommand, starfall);
            await Tap(pending.AddToReadingListCommand);
            await Tap(list.GoBackCommand);
            Assert.IsType<DiscoverView>(Host.CurrentPage);
            // The widget object captured before leaving is updated in place, with the added
            // edition's comic after the existing one.
            Assert.Equal(new[] { 20, 1 }, widget.SummaryItems.Select(c => c.Id));
        });

        [Fact]
        public void PendingComicsAreSetAsReadOnlyWhenSelectedAndConfirmed() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            await Tap(Get<DiscoverViewModel>().NavigateToReadingListCommand);
            var list = Get<ReadingListViewModel>();
            // Removing the second entry, edition 3, puts its comics on the pending list.
            await Tap(list.ShowComicMenuCommand, list.ReadingList.Comics[1]);
            await Tap(list.OptionSelectedCommand, ReadingListViewModel.REMOVE_MENU_OPTION);
            await Tap(list.NavigateToPendingCommand);
            var pending = Get<ReadingListPendingViewModel>();

            // With nothing selected, set-as-read does nothing and asks no question.
            await Tap(pending.SetAsReadCommand);
            Assert.Empty(Host.Dialogs.Shown);

            var garden = pending.PendingComicsList.Single();
            garden.IsSelected = true;
            await Tap(pending.SelectItemCommand, garden);
            // A queued No answers the confirmation, so the pending list keeps its single entry.
            Host.Dialogs.QueueAnswer(MessageBoxResult.No);
            await Tap(pending.SetAsReadCommand);
            Assert.Single(Host.Dialogs.Shown);
            Assert.Single(pending.PendingComicsList);

            // No answer is queued this time, and the list empties, so the host's reply to an
            // unanswered dialog confirms.
            await Tap(pending.SetAsReadCommand);
            Assert.Empty(pending.PendingComicsList);
            await Tap(pending.GoBackCommand);
            Assert.Equal(0, list.ReadingList.PendingComics);
            // The only unread comic left is the one remaining in the reading list.
            Assert.Equal(1, list.ReadingList.UnreadCount);
        });

        [Fact]
        public void ReadingObjectiveTakesACustomNumberAboveZeroOrElseThePreset() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            // StartApp with the reading list page number opens that page directly instead of going
            // through Discover.
            Host.StartApp((int)AppPages.ReadingList);
            await Settle();
            var list = Get<ReadingListViewModel>();
            Assert.IsType<ReadingListView>(Host.CurrentPage);

            await Tap(list.EditReadingObjectiveCommand);
            var objective = Get<EditReadingObjectiveViewModel>();
            Assert.IsType<EditReadingObjectiveView>(Host.CurrentPage);
            // A custom value of "0" is not accepted, so the preset 10 tapped next is saved.
            objective.CustomReadingObjective = "0";
            await Tap(objective.SetCommand, 10);
            await Tap(objective.SaveReadingObjectiveCommand);
            Assert.IsType<ReadingListView>(Host.CurrentPage);
            Assert.Equal(10, Host.Settings.SecureStoreRead<UserLogged>(CommonSettings.SETTING_USER_DATA).ReadingObjective);

            await Tap(list.EditReadingObjectiveCommand);
            // objective is the same shared model reused for the second edit.
            objective.CustomReadingObjective = "15";
            await Tap(objective.SaveReadingObjectiveCommand);
            // The title is built from this month's read count and the new objective of 15.
            Assert.Equal(string.Format(AppStrings.ReadingObjectiveProgressTitle, list.ReadThisMonth, 15), list.ReadingObjectiveMotivationalTitle);
            Assert.Contains(AppStrings.ReadingObjectiveSet, Host.Toasts.Shown);

            // ServerMe shows that the objective reached the server as well as the local settings.
            Assert.Equal(15, (await ServerMe()).GetProperty("readingObjective").GetInt32());
        });

        [Fact]
        public void ProgressAndStatisticsOpenAMonthsReadComics() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            await Tap(Get<DiscoverViewModel>().NavigateToReadingListCommand);
            await Tap(Get<ReadingListViewModel>().NavigateToReadingProgressCommand);
            var progress = Shown<ReadingProgressViewModel>();
            // The progress page shows 12 months.
            Assert.Equal(12, progress.Months.Count);
            // FindIndex returns the first month with reads, and SelectMonth takes that index.
            var read = progress.Months.FindIndex(m => m.ReadComicsCount > 0);
            progress.SelectMonth(read);
            await Tap(progress.NavigateToReadComicsListCommand);
            var month = Shown<GenericCollectionItemListViewModel>();
            Assert.Single(month.CollectionItemList);
            await Tap(month.NavBarActionCommand);
            // The share URI ends with the user's read path and a four-digit, two-digit month key.
            Assert.Matches(@"/ana/read/\d{4}-\d{2}$", Share.Requests.Last().Uri);

            Host.StartApp((int)AppPages.ReadingStatistics);
            await Settle();
            var statistics = Shown<ReadingStatisticsViewModel>();
            Assert.Equal(12, statistics.ChartBars.Count);
            // The page starts with 12 bars, and each load adds 12 more: 12 + 12 + 12 = 36.
            await Tap(statistics.LoadMoreItemsCommand);
            await Tap(statistics.LoadMoreItemsCommand);
            Assert.Equal(36, statistics.ChartBars.Count);
            // TagData on each bar holds its month. Single fails if the chosen year has no month
            // with reads, or more than one.
            var january = statistics.ChartBars.Select(b => (ReadingStatisticsMonth)b.TagData).Single(m => m.ReadComicsCount > 0 && m.MonthYear.EndsWith("2024"));
            await Tap(statistics.SelectedMonthCommand, january);
            await Tap(statistics.NavigateToReadComicsListCommand);
            // That month holds one read comic, id 10.
            Assert.Equal(10, Assert.Single(Shown<GenericCollectionItemListViewModel>().CollectionItemList).Id);
        });
    }
}
