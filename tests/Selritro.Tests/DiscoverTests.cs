/*
 * Drives the app from sign-in through Discover, new releases, search and barcode scanning, and
 * checks view model state rather than rendered controls. Each test runs inside Run from the
 * AppTest base and signs in a seeded user. It fetches shared view models with Get, fires their
 * commands with Tap, and then reads the models, the host's current page, dialogs, toasts, settings
 * and analytics. The private helpers exist because several steps finish asynchronously: Back pops
 * and settles, ComicPage waits for background loads, and Type waits out the search pause before
 * results are read.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Services;
using Selritro.Core.ViewModel;
using Selritro.Core.Views;
using Selritro.Core.Views.Modals;
using Selritro.Core.Views.Popups;
using Selritro.Host;
using Xunit;

namespace Selritro.Tests
{
    /// <summary>
    /// Discover, new releases, search and the barcode scan, each from sign-in.
    /// </summary>
    public class DiscoverTests : AppTest
    {
        /// <summary>
        /// Pops through the navigation service rather than a page's own back command, so any page
        /// can be left the same way. Settle then lets the revealed page finish its appearing work
        /// before the next assertion reads it.
        /// </summary>
        private async Task Back()
        {
            await Get<INavigationService>().PopAsync();
            await Settle();
        }

        /// <summary>
        /// Assert.IsType fails the test when the top page is bound to another model, and otherwise
        /// returns it typed. It is used for list pages whose models belong to the page and cannot
        /// be fetched with Get.
        /// </summary>
        private T PageModel<T>() where T : class => Assert.IsType<T>(Host.CurrentPage.BindingContext);

        /// <summary>
        /// The comic page on screen, once the owners it fetches off the UI loop have come in.
        /// </summary>
        private async Task<ComicDetailViewModel> ComicPage()
        {
            // Settle alone can return before the off-loop fetch has posted its results, so the
            // fixed delay comes first. If that fetch grows slower than 500 ms, assertions on Owned
            // and similar values can flake.
            await Task.Delay(500);
            await Settle();
            return PageModel<ComicDetailViewModel>();
        }

        /// <summary>
        /// Types as a user does, then waits out the 300 ms pause and the suggestion calls it starts
        /// (they run off the UI loop, and a search tapped while one is busy is dropped).
        /// </summary>
        private async Task Type(SearchViewModel search, params string[] keystrokes)
        {
            // Each assignment acts as one keystroke. They arrive faster than the pause, so only
            // the last value should start a suggestion call.
            foreach (var text in keystrokes)
            {
                search.TextToSearch = text;
            }

            // Waits the pause plus a 400 ms margin; with the 300 ms pause described above, the
            // first check comes after 700 ms.
            await Task.Delay(CommonSettings.MILISECONDS_TO_WAIT_SEARCH + 400);
            // Polls every 100 ms for at most 50 rounds. A search that stays busy fails the
            // assertion below after about five seconds instead of hanging the test.
            for (var i = 0; i < 50 && search.IsBusy; i++)
            {
                await Task.Delay(100);
            }

            await Settle();
            // A SearchCommand tapped next would be dropped while busy, so the helper insists the
            // model is idle before returning.
            Assert.False(search.IsBusy);
        }

        /// <summary>
        /// Opens pages from Discover and comes back to it. The closing assertion checks that no
        /// dialog was raised on the way.
        /// </summary>
        [Fact]
        public void DiscoverShowsBannerReadingListAndSeeMoreWhereTheOwnedToggleKeeps() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            var discover = Get<DiscoverViewModel>();
            Assert.False(discover.IsVerifyMailVisible);
            Assert.Equal("Starfall Rangers #5 is out", discover.Banner.Title);

            await Tap(discover.BannerTopCommand);
            Assert.Equal(5, (await ComicPage()).Comic.Id);
            await Back();

            // The reading-list widget: the next comic of each edition; marking read is Pro only.
            var readingList = discover.Groups.Single(g => g.Id == (int)WebApiId.CurrentReadingList);
            // The widget holds one next comic per edition being read, so this user's two editions
            // give exactly two ids.
            Assert.Equal(new[] { 4, 11 }, readingList.SummaryItems.Select(c => c.Id));
            // Tap's second argument is the command parameter. For a user without Pro, marking read
            // shows the Pro popup instead of changing anything.
            await Tap(discover.MarkReadCommand, readingList.SummaryItems[0]);
            Assert.IsType<ProPopupView>(Host.CurrentPage);
            // The popup sits on the popup stack, so PopPopupAsync is used here; Back would pop the
            // page stack.
            await Get<INavigationService>().PopPopupAsync();
            await Settle();

            // "See more" lists the whole group; owning a comic there reaches the server.
            var mostOwned = discover.Groups.Single(g => g.Name == "Most owned");
            Assert.True(mostOwned.MorePages);
            await Tap(discover.SeeMoreCommand, mostOwned);
            var list = PageModel<GenericCollectionItemListViewModel>();
            // The full list must be longer than the widget's summary, which is why MorePages is
            // checked first.
            Assert.True(list.CollectionItemList.Count > mostOwned.SummaryItems.Count);
            // Picks an unowned comic, so the tap sets ownership rather than clearing it. First
            // throws if every comic in the list is already owned.
            var comic = list.CollectionItemList.First(c => !c.Owned);
            await Tap(list.IOwnedTapCommand, comic);
            await Back();
            // Reopening builds a fresh list page. Owned being true there shows that the change
            // outlived the first page's local item.
            await Tap(discover.SeeMoreCommand, mostOwned);
            Assert.True(PageModel<GenericCollectionItemListViewModel>().CollectionItemList.Single(c => c.Id == comic.Id).Owned);
            await Tap(PageModel<GenericCollectionItemListViewModel>().ItemTapCommand, comic);
            // The comic page loads ownership on its own, so this checks that the detail view
            // agrees with the list.
            Assert.True((await ComicPage()).Owned);
            Assert.Empty(Host.Dialogs.Shown);
        });

        [Fact]
        public void VerificationMailHidesItsCardForGood() => Run(async () =>
        {
            // This seeded user has not verified the mail address, so the card shows, and the first
            // group carries the address as its name.
            await SignIn("bencomics", "benpass1");
            var discover = Get<DiscoverViewModel>();
            Assert.True(discover.IsVerifyMailVisible);
            Assert.Equal("ben@example.com", discover.Groups.First().Name);

            // "Change it" opens the web account page, signed in.
            await Tap(discover.ChangeMailCommand);
            // WebUtility.UrlEncode escapes the account page's ':' and '/'. The assertion therefore
            // requires the browser URL to end with the encoded ReturnUrl value.
            Assert.EndsWith("ReturnUrl=" + WebUtility.UrlEncode(CommonSettings.SELRITRO_WEB_USER_ACCOUNT), Xamarin.Essentials.Browser.OpenedUrls.Last());

            await Tap(discover.SendVerificationMailCommand);
            // The toast shows the address that the mail went to.
            Assert.Equal(new[] { "ben@example.com" }, Host.Toasts.Shown);
            Assert.True(discover.HideVerifyMail);

            // Sent once from this device: neither a refresh nor a new start brings the card back.
            await Tap(discover.RefreshDiscoverCommand);
            Assert.False(discover.IsVerifyMailVisible);
            Assert.DoesNotContain(discover.Groups, g => g.Id == (int)WebApiId.VerifyEmailInformation);
            // Restart proves that HideVerifyMail is kept on the device and not only in the view
            // model's memory.
            await Restart();
            Assert.DoesNotContain(Get<DiscoverViewModel>().Groups, g => g.Id == (int)WebApiId.VerifyEmailInformation);
        });

        [Fact]
        public void NewReleasesShowCategoriesAndFilterByPublisher() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            var discover = Get<DiscoverViewModel>();
            await Tap(discover.NavigateToNewsCommand);
            var news = Get<ComicNewsViewModel>();
            Assert.IsType<ComicNewsView>(Host.CurrentPage);
            // Opening new releases clears the Discover flag that marks them as new.
            Assert.False(discover.HasNewReleases);
            Assert.Contains("Out this week", news.ComicNews.Select(c => c.Name));
            Assert.Contains("Quill & Ink", news.Publishers.Select(p => p.Name));

            var thisMonth = news.ComicNews.Single(c => c.Name == "This month");
            await Tap(news.SeeMoreCommand, thisMonth);
            // See more for this group lists the same ids in the same order as its summary.
            Assert.Equal(thisMonth.SummaryItems.Select(c => c.Id), PageModel<GenericCollectionItemListViewModel>().CollectionItemList.Select(c => c.Id));
            await Back();

            await Tap(news.FilterNewsCommand, news.Publishers.Single(p => p.Name == "Quill & Ink"));
            var byPublisher = PageModel<GenericCollectionItemListViewModel>();
            Assert.Equal("Quill & Ink", byPublisher.CollectionHeader.Name);
            Assert.NotEmpty(byPublisher.CollectionItemList);
            // Every listed comic must carry the header's publisher, so the filter is really
            // applied and not only shown in the title.
            Assert.All(byPublisher.CollectionItemList, c => Assert.Equal("Quill & Ink", c.Publisher));
        });

        [Fact]
        public void SearchSuggestsFindsFiltersAndOpensAResult() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            var discover = Get<DiscoverViewModel>();
            await Tap(discover.GoToSearchViewCommand);
            var search = Get<SearchViewModel>();
            Assert.IsType<SearchView>(Host.CurrentPage);

            // Only the text left after the pause is suggested.
            await Type(search, "l", "li", "lig");
            Assert.Equal(new[] { "Lighthouse Keepers" }, search.MySuggestions.Select(s => s.Value));

            await Type(search, "star");
            await Tap(search.SearchCommand);
            var result = Get<SearchResultViewModel>();
            Assert.IsType<SearchResultView>(Host.CurrentPage);
            // The count is kept to show later that the series filter strictly shrinks the list.
            var found = result.MySearch.Count;
            Assert.Contains(result.MySearch, c => c.Title == "Starfall Rangers" && c.TypeId == 0);

            // The series filter below leaves only TypeId 0, and a TypeId 1 item opens a comic page
            // with the same id.
            var comic = result.MySearch.First(c => c.TypeId == 1);
            await Tap(result.ItemSelectedCommand, comic);
            Assert.Equal(comic.Id, (await ComicPage()).Comic.Id);
            await Back();

            await Tap(result.SelectedTabCommand, SearchResultViewModel.TAB_USERS);
            // With no matching users, MySearch becomes null rather than an empty list, and the
            // empty-state info carries the message.
            Assert.Null(result.MySearch);
            Assert.Equal("No users", result.EmptyInfoToShow.Title);
            await Tap(result.SelectedTabCommand, SearchResultViewModel.TAB_LISTS);
            Assert.Contains(result.MySearch, l => l.Title == "Best space operas");
            // Switches back to comics before filtering, so the filter acts on the results counted
            // in found.
            await Tap(result.SelectedTabCommand, SearchResultViewModel.TAB_COMICS);

            // The filter modal: series only.
            await Tap(result.ShowFiltersCommand);
            Assert.IsType<SearchFilterView>(Host.CurrentPage);
            await Tap(result.SelectTypeFilterCommand, result.FacetType.Single(f => f.Label == "Series"));
            await Tap(result.ApplyFiltersCommand);
            Assert.IsType<SearchResultView>(Host.CurrentPage);
            Assert.All(result.MySearch, c => Assert.Equal(0, c.TypeId));
            // At least one series remains and at least one item was removed; for example, with 5
            // results the count must fall between 1 and 4.
            Assert.InRange(result.MySearch.Count, 1, found - 1);

            await Back();
            Assert.IsType<SearchView>(Host.CurrentPage);
            // The search for "star" is now at the front of the history.
            Assert.Equal("star", search.MyHistory.First().Value);
        });

        [Fact]
        public void SearchSkipsBlankTextOffersDidYouMeanOtherLanguagesAndKeepsItsHistory() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            var discover = Get<DiscoverViewModel>();
            await Tap(discover.GoToSearchViewCommand);
            var search = Get<SearchViewModel>();
            var history = Get<ISearchHistoryService>();
            // The history count is taken before searching, so a blank search can be shown to add
            // nothing.
            var kept = history.Get().Count;

            await Type(search, "   ");
            await Tap(search.SearchCommand);
            // Text of spaces only neither navigates nor records history.
            Assert.IsType<SearchView>(Host.CurrentPage);
            Assert.Equal(kept, history.Get().Count);

            // Nothing found: the empty result and the nearest name, which searches again.
            await Type(search, "clockwrk gardn");
            await Tap(search.SearchCommand);
            var result = Get<SearchResultViewModel>();
            Assert.Equal("No results", result.EmptyInfoToShow.Title);
            Assert.Equal("The Clockwork Garden", result.DidYouMean);
            // The suggestion command runs the search again using the suggested name.
            await Tap(result.SearchDidYouMeanSuggestion);
            Assert.NotEmpty(result.MySearch);
            Assert.All(result.MySearch, c => Assert.Equal("The Clockwork Garden", c.Title));
            await Back();

            // Ana reads English only; the language counts show more elsewhere, so "all languages" is
            // offered. A repeated search moves to the front; the history is written on sleep.
            await Type(search, "starfall");
            await Tap(search.SearchCommand);
            // result is still usable here because Get returned the shared model, which the new
            // search fills again.
            Assert.DoesNotContain(result.MySearch, c => c.Language.Name != "English");
            Assert.True(result.ShowMoreResultsInOtherLang);
            await Tap(result.ViewResultsInAllLanguages);
            Assert.Contains(result.MySearch, c => c.Language.Name == "Spanish");
            await Back();
            await Type(search, "clockwrk gardn");
            await Tap(search.SearchCommand);
            await Back();
            // The repeated query moves to the front and appears once, so a repeat moves an entry
            // instead of duplicating it.
            Assert.Equal(new[] { "clockwrk gardn", "starfall" }, search.MyHistory.Take(2).Select(h => h.Value));
            Assert.Single(search.MyHistory, h => h.Value == "clockwrk gardn");
            // SendSleep runs the app's sleep handling. The stored history under "SEARCH_HISTORY"
            // must then match the shown one in both content and order.
            Host.App.SendSleep();
            Assert.Equal(search.MyHistory.Select(h => h.Value), Host.Settings.SecureStoreRead<SearchHistory>("SEARCH_HISTORY").History.Select(h => h.Value));
        });

        [Fact]
        public void ScanFromTheMenuOpensTheComicOrTheEmptyResult() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            var discover = Get<DiscoverViewModel>();
            var menu = Get<MasterViewModel>();
            var root = Assert.IsType<MasterDetailRootPage>(Host.App.MainPage);
            // The cast exposes the host's recorded Events list; it throws if another analytics
            // implementation is registered.
            var analytics = (HostFirebaseAnalyticService)Get<IFirebaseAnalyticService>();
            // The local function recounts on each call, and scansBefore is taken here so that
            // events from sign-in are excluded.
            int Scans() => analytics.Events.Count(e => e == FirebaseAnalyticsEvents.Scan);
            var scansBefore = Scans();

            await Tap(discover.OpenHamburgerMenuCommand);
            Assert.True(root.IsPresented);
            // QueueCode supplies the code returned the next time the scanner opens.
            Host.Scanner.QueueCode("9788400000059");
            await Tap(menu.NavigateToBarCodeReaderCommand);
            // Starting a scan from the menu closes the menu.
            Assert.False(root.IsPresented);
            var comic = await ComicPage();
            Assert.Equal(5, comic.Comic.Id);
            // The comic page keeps the scanned code in FromBarcodeSearch.
            Assert.Equal("9788400000059", comic.FromBarcodeSearch);

            Host.Scanner.QueueCode("0000000000000");
            await Tap(menu.NavigateToBarCodeReaderCommand);
            var result = PageModel<SearchResultViewModel>();
            Assert.Null(result.MySearch);
            Assert.Equal("Unknown barcode", result.EmptyInfoToShow.Title);

            // Not Pro: every scan counts; the 7th shows the interstitial, and once it is closed the
            // counter starts again and the scanner opens on the scanned comic.
            for (var i = 0; i < 4; i++)
            {
                // No code is queued for these four taps; they are there only to raise the scan
                // count.
                await Tap(menu.NavigateToBarCodeReaderCommand);
            }

            // The two earlier scans plus these four give 6 in "scan_count", and no ad has been
            // shown yet.
            Assert.Equal(6, Host.Settings.SecureStoreRead<int>("scan_count"));
            Assert.Equal(0, Host.Ads.ShowCount);
            Host.Scanner.QueueCode("9788400000059");
            await Tap(menu.NavigateToBarCodeReaderCommand);
            // The seventh scan shows one interstitial and resets the stored count to 0 rather than
            // leaving it at 7.
            Assert.Equal(1, Host.Ads.ShowCount);
            Assert.Equal(0, Host.Settings.SecureStoreRead<int>("scan_count"));
            Assert.Equal(5, (await ComicPage()).Comic.Id);
            // Analytics records all seven scans, including the one that showed the ad.
            Assert.Equal(scansBefore + 7, Scans());
        });
    }
}
