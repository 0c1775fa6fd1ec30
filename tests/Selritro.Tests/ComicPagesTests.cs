using System.Linq;
using System.Threading.Tasks;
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
using Xunit.Abstractions;
using AppStrings = Selritro.Core.Strings.Strings;

namespace Selritro.Tests
{
    /// <summary>
    /// J8, J9, J15 and J23: the comic and series pages, the mark-read and rate modals, buying.
    /// </summary>
    public class ComicPagesTests : AppTest
    {
        private readonly ITestOutputHelper output;
        public ComicPagesTests(ITestOutputHelper output) { this.output = output; }

        private IWebApiProvider Server => Get<IWebApiProvider>();

        private T Page<T>() where T : ViewModelBase => Assert.IsType<T>(Host.CurrentPage.BindingContext);

        private async Task SignIn()
        {
            await Tap(Get<StartupViewModel>().NavigateToLoginCommand);
            var login = Get<LoginViewModel>();
            login.UserName = "ana";
            login.Password = "ana12345";
            await Tap(login.SignInWithUsernameCommand);
            Assert.IsType<DiscoverView>(Host.CurrentPage);
        }

        /// <summary>Signs in and taps a comic of a Discover group.</summary>
        private async Task<ComicDetailViewModel> OpenComic(int groupId, int comicId)
        {
            await SignIn();
            var discover = Get<DiscoverViewModel>();
            await Tap(discover.ItemSelectedCommand, discover.Groups.Single(g => g.Id == groupId).SummaryItems.Single(i => i.Id == comicId));
            Assert.IsType<ComicDetailView>(Host.CurrentPage);
            return Page<ComicDetailViewModel>();
        }

        [Fact]
        public void ComicPageOwnsWishesRatesReviewsAndEditsMyCopy() => Run(async () =>
        {
            // Latest releases → Starfall Rangers #5: wanted, not owned.
            var comic = await OpenComic(5101, 5);
            Assert.Equal("#5 · Starfall Rangers", comic.Title);
            Assert.True(comic.Wanted);
            Assert.False(comic.Owned);
            Assert.Equal(0, comic.Comic.IssueOwners.Count);

            await Tap(comic.IHaveItCommand);
            Assert.True(comic.Owned);
            Assert.False(comic.Wanted);
            await Tap(comic.RateCommand, 4.0);
            await Tap(comic.ShowCommentViewCommand);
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
            Assert.Equal(("Study", (int)ComicGrades.VeryGood, "Signed at the fair"), (mine.Place, mine.Grade.Value, mine.Note));

            // The sub-pages show the changes; each comes back to the comic.
            await Tap(comic.NavigateToOwnersListCommand);
            Assert.Equal("ana", Assert.Single(Page<OwnersListViewModel>().UserList).NickName);
            await Tap(Page<OwnersListViewModel>().GoBackCommand);
            await Tap(comic.NavigateToAllReviewsCommand);
            Assert.Equal("Worth the wait", Assert.Single(Page<ComicReviewsViewModel>().ReviewsList).Comment);
            await Tap(Page<ComicReviewsViewModel>().GoBackCommand);
            foreach (var command in new[] { comic.SeeMoreInfoCommand, comic.ShowComicCoverFullScreenCommand, comic.NavigateToComicListsCommand })
            {
                await Tap(command);
                var sub = (ViewModelBase)Host.CurrentPage.BindingContext;
                output.WriteLine(sub.GetType().Name);
                Assert.NotSame(comic, sub);
                await Tap(sub.GoBackCommand);
                Assert.IsType<ComicDetailView>(Host.CurrentPage);
            }
        });
    }
}
