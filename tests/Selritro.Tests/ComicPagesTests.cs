/*
 * The tests drive the comic and series pages through their commands. Most results are checked
 * twice: on the view model and by reading state back through IWebApiProvider. Pro-only features
 * are unlocked by setting IsUnlimited on the logged-in user directly. Confirmation dialogs and the
 * date picker get their answers queued on Host before the tap that raises them. The Discover group
 * id passed to OpenComic chooses which list a comic is opened from.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.Providers;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views;
using Selritro.Core.Views.Modals;
using Selritro.Core.Views.Popups;
using Xunit;
using AppStrings = Selritro.Core.Strings.Strings;

namespace Selritro.Tests
{
    /// <summary>
    /// The comic and series pages, the mark-read and rate modals, buying.
    /// </summary>
    public class ComicPagesTests : AppTest
    {
        /// <summary>
        /// Resolved through Get on each use, so server reads go through the provider the app itself
        /// uses.
        /// </summary>
        private IWebApiProvider Server => Get<IWebApiProvider>();

        /// <summary>
        /// This Page&lt;T&gt; only accepts view model types, and Assert.IsType requires the exact
        /// type.
        /// </summary>
        private T Page<T>() where T : ViewModelBase => Assert.IsType<T>(Host.CurrentPage.BindingContext);

        /// <summary>Signs in and taps a comic of a Discover group.</summary>
        private async Task<ComicDetailViewModel> OpenComic(int groupId, int comicId)
        {
            // OpenComic signs in itself, so a test that opens a second comic taps it on Discover
            // directly.
            await SignIn();
            var discover = Get<DiscoverViewModel>();
            // Single fails if the group or the comic is missing from Discover.
            await Tap(discover.ItemSelectedCommand, discover.Groups.Single(g => g.Id == groupId).SummaryItems.Single(i => i.Id == comicId));
            Assert.IsType<ComicDetailView>(Host.CurrentPage);
            return Page<ComicDetailViewModel>();
        }

        /// <summary>
        /// Runs one comic through wanting, owning, rating and reviewing, then the Pro offers,
        /// editing the user's copy, and each sub-page.
        /// </summary>
        [Fact]
        public void ComicPageOwnsWishesRatesReviewsAndEditsMyCopy() => Run(async () =>
        {
            // Latest releases → Starfall Rangers #5: wanted, not owned.
            var comic = await OpenComic(5101, 5);
            Assert.Equal("#5 · Starfall Rangers", comic.Title);
            Assert.True(comic.Wanted);
            Assert.False(comic.Owned);
            Assert.Equal(0, comic.Comic.IssueOwners.Count);

            // The comic starts wanted, so the first tap clears the wish, as the server confirms.
            // The second restores it, and owning it then clears it again.
            await Tap(comic.IWantItCommand);
            Assert.False((await Server.GetComicUserStatusAsync(5)).Wanted);
            await Tap(comic.IWantItCommand);
            await Tap(comic.IHaveItCommand);
            Assert.True(comic.Owned);
            Assert.False(comic.Wanted);
            await Tap(comic.RateCommand, 4.0);
            await Tap(comic.ShowCommentViewCommand);
            // The review is sent with padding; the server holds it trimmed.
            await Tap(Page<EditLargeTextViewModel>().DoneCommand, "  Worth the wait  ");
            Assert.IsType<ComicDetailView>(Host.CurrentPage);
            await Tap(comic.OptionSelectedCommand, ComicDetailViewModel.REMOVE_FROM_READING_LIST_MENU_OPTION);

            var status = await Server.GetComicUserStatusAsync(5);
            Assert.True(status.Owned);
            Assert.False(status.Wanted);
            Assert.Equal(4, status.Rate);
            Assert.Equal("Worth the wait", status.Review);
            Assert.False(status.InReadingList);

            // Not Pro: marking read and editing my copy lead to the offers.
            await Tap(comic.IReadItCommand);
            Assert.IsType<ProPopupView>(Host.CurrentPage);
            await Tap(Page<ProPopupViewModel>().CloseCommand);
            await Tap(comic.EditMyComicCommand);
            Assert.IsType<SubscriptionView>(Host.CurrentPage);
            await Tap(Page<SubscriptionViewModel>().GoBackCommand);
            Assert.IsType<ComicDetailView>(Host.CurrentPage);

            // Pro (the test's own call): edit my copy and save it.
            CommonSettings.CurrentUserLogged.IsUnlimited = true;
            await Tap(comic.EditMyComicCommand);
            var edit = Page<EditMyComicViewModel>();
            await Tap(edit.PlaceSelectedCommand, "Study");
            edit.MyComicGrade = edit.ComicGradeList.First(g => g.Grade == ComicGrades.VeryGood);
            edit.MyComic.Note = "Signed at the fair";
            await Tap(edit.SaveCommand);
            Assert.IsType<ComicDetailView>(Host.CurrentPage);
            Assert.Equal("Study", comic.MyComic.Place);
            var mine = await Server.GetMyComicAsync(5);
            // Place, grade and note are compared in one tuple; Grade is nullable, hence .Value.
            Assert.Equal(("Study", (int)ComicGrades.VeryGood, "Signed at the fair"), (mine.Place, mine.Grade.Value, mine.Note));

            // The sub-pages show the changes; each comes back to the comic.
            await Tap(comic.NavigateToOwnersListCommand);
            Assert.Equal("ana", Assert.Single(Page<OwnersListViewModel>().UserList).NickName);
            await Tap(Page<OwnersListViewModel>().GoBackCommand);
            await Tap(comic.NavigateToAllReviewsCommand);
            Assert.Equal("Worth the wait", Assert.Single(Page<ComicReviewsViewModel>().ReviewsList).Comment);
            await Tap(Page<ComicReviewsViewModel>().GoBackCommand);
            // Each of the three commands must open a page with a different binding context whose
            // back command returns to the comic page.
            foreach (var command in new[] { comic.SeeMoreInfoCommand, comic.ShowComicCoverFullScreenCommand, comic.NavigateToComicListsCommand })
            {
                await Tap(command);
                var sub = (ViewModelBase)Host.CurrentPage.BindingContext;
                Assert.NotSame(comic, sub);
                await Tap(sub.GoBackCommand);
                Assert.IsType<ComicDetailView>(Host.CurrentPage);
            }
        });

        /// <summary>Signs in, opens a comic of the reading-list group and taps its series.</summary>
        private async Task<SerieDetailViewModel> OpenSeries(int comicId)
        {
            // Group 7002 is the Discover group that holds the comic; its series link opens the
            // series page.
            var comic = await OpenComic(7002, comicId);
            await Tap(comic.NavigateToSeriesDetailCommand);
            Assert.IsType<SerieDetailView>(Host.CurrentPage);
            return Page<SerieDetailViewModel>();
        }

        [Fact]
        public void SeriesPageCollectsWishesRatesMarksReadAndRemoves() => Run(async () =>
        {
            // Starfall Rangers: issues 1–4 owned, 1–3 read; 5 out, 6 coming soon.
            var series = await OpenSeries(4);
            Assert.Equal("Starfall Rangers", series.Serie.Title);
            Assert.Equal((4, 3, 6), (series.OwnedIssues, series.ReadIssues, series.TotalIssues));

            // Owning the whole series needs Pro and shows the popup.
            await Tap(series.IHaveItCommand);
            Assert.IsType<ProPopupView>(Host.CurrentPage);
            await Tap(Page<ProPopupViewModel>().CloseCommand);
            await Tap(series.IWantItCommand);
            // Owning a single issue works without Pro and raises the owned count from 4 to 5.
            await Tap(series.IOwnedTapCommand, series.Comics.Single(c => c.Id == 5));
            Assert.Equal(5, series.OwnedIssues);
            await Tap(series.StopCollectingSerieCommand);
            await Tap(series.OptionSelectedCommand, SerieDetailViewModel.MAKE_PRIVATE_MENU_OPTION);
            var status = (await Server.RefreshSeriesAsync(1)).UserStatus;
            Assert.True(status.Wanted);
            Assert.Equal(5, status.OwnedIssues);
            // Stopping collection and making the series private reach the server as Collecting
            // false and Hidden true; the wish stays.
            Assert.Equal((false, true), (status.MySerie.Collecting, status.MySerie.Hidden));

            // Collect from: a number of an issue of the edition.
            await Tap(series.OptionSelectedCommand, SerieDetailViewModel.COLLECT_FROM_MENU_OPTION);
            var collectFrom = Page<CollectFromViewModel>();
            collectFrom.CollectFrom = "two";
            await Tap(collectFrom.SaveCollectFromCommand);
            // A non-numeric value gets the format error. Issue 9, which the edition does not have,
            // gets the error formatted with 9. Issue 2 saves and returns to the series.
            Assert.Contains(AppStrings.CollectingFromFormatError, Host.Dialogs.Shown.Last());
            collectFrom.CollectFrom = "9";
            await Tap(collectFrom.SaveCollectFromCommand);
            Assert.Contains(string.Format(AppStrings.CollectingFromError, 9), Host.Dialogs.Shown.Last());
            collectFrom.CollectFrom = "2";
            await Tap(collectFrom.SaveCollectFromCommand);
            Assert.IsType<SerieDetailView>(Host.CurrentPage);
            Assert.Equal(2, series.MySerie.StartAt);

            // Rate (leaving the steps at once) and review.
            await Tap(series.RateSeriesCommand, 3.0);
            Assert.IsType<RateSeriesView>(Host.CurrentPage);
            // Leaving the rate steps at once still keeps the 3 stars, as MyRate shows later.
            await Tap(Page<RateSeriesViewModel>().GoBackCommand);
            await Tap(series.NavigateToCommentViewCommand);
            await Tap(Page<EditLargeTextViewModel>().DoneCommand, "Space opera done right.");

            // Pro (the test's own call): mark read what I have.
            CommonSettings.CurrentUserLogged.IsUnlimited = true;
            // Marking all read asks first, so Yes is queued before the tap; all five owned issues
            // become read.
            Host.Dialogs.QueueAnswer(MessageBoxResult.Yes);
            await Tap(series.OptionSelectedCommand, SerieDetailViewModel.MARK_ALL_READ_MENU_OPTION);
            Assert.Equal(5, series.ReadIssues);

            // My comics: owned tab, then missing, newest first.
            await Tap(series.SeeOwnedComicsCommand);
            var issues = Page<MySerieComicsCollectionViewModel>();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, issues.MyCollections.Select(c => c.Id));
            await Tap(issues.SelectedTabCommand, "All");
            await Tap(issues.ChangeOrderCommand, (int)ListOrder.Descending);
            // On the All tab with descending order, the unowned issue 6 is listed first.
            Assert.Equal(new[] { 6, 5, 4, 3, 2, 1 }, issues.MyCollections.Select(c => c.Id));
            await Tap(issues.GoBackCommand);

            // Private: ana is not among the owners others see.
            await Tap(series.NavigateToSerieOwnersListCommand);
            // Because the series is private, only the other user is listed among its owners.
            Assert.Equal("bencomics", Assert.Single(Page<OwnersListViewModel>().UserList).NickName);
            await Tap(Page<OwnersListViewModel>().GoBackCommand);
            await Tap(series.NavigateToAllReviewsCommand);
            Assert.Contains(Page<ComicReviewsViewModel>().ReviewsList, r => r.Comment == "Space opera done right." && r.Rate == 3);
            await Tap(Page<ComicReviewsViewModel>().GoBackCommand);
            Assert.Equal((3, "Space opera done right."), (series.MyRate, series.MyReview));

            // Removing the series clears owned issues both on the page and on the server.
            await Tap(series.OptionSelectedCommand, SerieDetailViewModel.REMOVE_MENU_OPTION);
            Assert.Equal(0, series.OwnedIssues);
            Assert.Equal(0, (await Server.RefreshSeriesAsync(1)).UserStatus.OwnedIssues);
        });

        /// <summary>
        /// Marks a comic read with a chosen date and rate, un-reads it through the confirmation,
        /// then rates a one-shot's series step by step.
        /// </summary>
        [Fact]
        public void MarkReadAndRateSeriesModalsSendDateRateAndSteps() => Run(async () =>
        {
            // Pro (the test's own call). Starfall Rangers #4: owned, not read, not rated.
            var comic = await OpenComic(7002, 4);
            CommonSettings.CurrentUserLogged.IsUnlimited = true;
            await Tap(comic.IReadItCommand);
            var markRead = Page<MarkReadViewModel>();
            // The modal opens on ThisMonth. The queued date, 20 days back, is what the custom-date
            // picker returns, and it switches the choice to Custom.
            Assert.Equal(DateReadAt.ThisMonth, markRead.SelectedDate);
            var day = DateTime.Today.AddDays(-20);
            Host.DatePicker.QueueAnswer(day);
            await Tap(markRead.SelectCustomDateCommand);
            Assert.Equal(DateReadAt.Custom, markRead.SelectedDate);
            markRead.Rate = 4;
            await Tap(markRead.MarkReadCommand);
            Assert.IsType<ComicDetailView>(Host.CurrentPage);
            Assert.True(comic.Readed);
            var status = await Server.GetComicUserStatusAsync(4);
            // Only the date part of ReadedAt is compared, so the time of day stored does not
            // matter.
            Assert.Equal((true, day, 4), (status.Readed, status.ReadedAt.Value.Date, status.Rate));

            // Un-read asks first: "better not" keeps it read.
            Host.Dialogs.QueueAnswer(MessageBoxResult.No);
            // The first un-read gets No and changes nothing. The second has no queued answer,
            // shows the ConfirmUnread dialog and goes ahead.
            await Tap(comic.UnreadCommand);
            Assert.True((await Server.GetComicUserStatusAsync(4)).Readed);
            await Tap(comic.UnreadCommand);
            Assert.Contains(AppStrings.ConfirmUnread, Host.Dialogs.Shown.Last());
            Assert.False(comic.Readed);
            Assert.False((await Server.GetComicUserStatusAsync(4)).Readed);

            // A one-shot's rate leads on to rating its series step by step; Continue waits for each rate.
            await Tap(comic.GoBackCommand);
            var discover = Get<DiscoverViewModel>();
            await Tap(discover.ItemSelectedCommand, discover.Groups.Single(g => g.Id == 5101).SummaryItems.Single(i => i.Id == 18));
            var oneShot = Page<ComicDetailViewModel>();
            // Rating a one-shot opens the series rating modal at its Default step.
            await Tap(oneShot.RateCommand, 4.0);
            var rate = Page<RateSeriesViewModel>();
            Assert.Equal(SeriesRateStep.Default, rate.CurrentStep);
            await Tap(rate.NextStepCommand);
            foreach (var (step, stars) in new[] { (SeriesRateStep.Script, 5), (SeriesRateStep.Drawing, 4), (SeriesRateStep.Publishing, 2) })
            {
                Assert.Equal(step, rate.CurrentStep);
                Assert.False(rate.AllowContinue);
                // RatingSteps is indexed by the step's enum value, and the rate is also sent
                // through ChangeRateCommand; only after that does AllowContinue turn true.
                rate.RatingSteps[(int)step].Rate = stars;
                await Tap(rate.ChangeRateCommand, (double)stars);
                Assert.True(rate.AllowContinue);
                await Tap(rate.NextStepCommand);
            }
            Assert.Equal(SeriesRateStep.Review, rate.CurrentStep);
            await Tap(rate.ShowCommentViewCommand);
            // The padded review is stored trimmed, as the server read below shows.
            await Tap(rate.FinishReviewCommand, "  Quiet and cold, in a good way. ");
            Assert.True(rate.ShowThanksView);
            await Tap(rate.GoBackCommand);
            Assert.IsType<ComicDetailView>(Host.CurrentPage);
            Assert.Equal((4, 5, 4, 2), (oneShot.Comic.UserStatus.Rate, oneShot.Comic.UserStatus.RateScript, oneShot.Comic.UserStatus.RateDrawing, oneShot.Comic.UserStatus.RatePublishing));

            var detail = await Server.GetComicDetailAsync(18);
            Assert.Equal((4, "Quiet and cold, in a good way."), (detail.UserStatus.Rate, detail.UserStatus.Review));
            // The averages equal this one rating, which is the only rating counted in them.
            Assert.Equal(4, detail.RateStatistics.RateAvg);
            Assert.Equal((5.0, 4.0, 2.0), (detail.SerieRateStatistics.RateScriptAvg, detail.SerieRateStatistics.RateDrawingAvg, detail.SerieRateStatistics.RatePublishingAvg));
        });

        [Fact]
        public void BuyComicListsTheShopsAndOpensTheChosenOne() => Run(async () =>
        {
            var comic = await OpenComic(5101, 5);
            await Tap(comic.NavigateToBuyComicCommand);
            var buy = Page<BuyComicViewModel>();
            // Two shops are listed in this order; choosing one opens its product link, recorded in
            // Browser.OpenedUrls.
            Assert.Equal(new[] { "Planet Panels", "Comicshelf Store" }, buy.Shops.Select(s => s.ShopName));
            Assert.False(buy.IsEmpty);
            await Tap(buy.ItemSelectedCommand, buy.Shops[0]);
            Assert.Equal("https://planet-panels.example/p/9788400000059", Xamarin.Essentials.Browser.OpenedUrls.Last());
        });

        /// <summary>
        /// Covers three rules: adding a coming-soon comic asks first, reading a read comic again
        /// with an unknown date keeps its rate, and a blank review removes the review.
        /// </summary>
        [Fact]
        public void ComicPageRulesComingSoonReReadAndBlankReview() => Run(async () =>
        {
            // Coming soon: adding asks first; "cancel" adds nothing.
            var comic = await OpenComic(5103, 6);
            // No is queued for the coming-soon question, so nothing is added either on the page or
            // on the server.
            Host.Dialogs.QueueAnswer(MessageBoxResult.No);
            await Tap(comic.IHaveItCommand);
            Assert.Contains(AppStrings.AddingComicComingSoon, Host.Dialogs.Shown.Last());
            Assert.False(comic.Owned);
            Assert.False((await Server.GetComicUserStatusAsync(6)).Owned);

            // A read comic read again with an unknown date keeps its rate; a blank review removes the review.
            await Tap(comic.GoBackCommand);
            var discover = Get<DiscoverViewModel>();
            // Comic 1 of group 5102 is already read, so the modal opens on Custom.
            await Tap(discover.ItemSelectedCommand, discover.Groups.Single(g => g.Id == 5102).SummaryItems.Single(i => i.Id == 1));
            comic = Page<ComicDetailViewModel>();
            CommonSettings.CurrentUserLogged.IsUnlimited = true;
            await Tap(comic.IReadItCommand);
            var markRead = Page<MarkReadViewModel>();
            Assert.Equal(DateReadAt.Custom, markRead.SelectedDate);
            await Tap(markRead.SelectDateUnknownCommand);
            // A rate of 1 is entered, yet the server keeps the earlier 4, and ReadedAt becomes
            // null from the unknown date.
            markRead.Rate = 1;
            await Tap(markRead.MarkReadCommand);
            Assert.Null(comic.ReadedAt);
            await Tap(comic.ShowCommentViewCommand);
            await Tap(Page<EditLargeTextViewModel>().DoneCommand, "   ");
            var status = await Server.GetComicUserStatusAsync(1);
            // A review of only spaces leaves the stored review null.
            Assert.Equal((true, (DateTime?)null, 4, (string)null), (status.Readed, status.ReadedAt, status.Rate, status.Review));
        });
    }
}
