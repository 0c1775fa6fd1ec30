using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Models;
using Selritro.Core.ViewModel;
using Selritro.Core.Views;
using Xamarin.Essentials;
using Xunit;
using Xunit.Abstractions;
using WebApiId = Selritro.Core.Common.CommonEnums.WebApiId;

namespace Selritro.Tests
{
    /// <summary>
    /// J10 author pages, J11 publisher pages and J20 reading reviews.
    /// </summary>
    public class AuthorsPublishersReviewsTests : AppTest
    {
        private readonly ITestOutputHelper output;

        public AuthorsPublishersReviewsTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        private T Page<T>() where T : class
        {
            return Assert.IsType<T>(Host.CurrentPage.BindingContext);
        }

        private void W(string s) => output.WriteLine(Host.CurrentPage.GetType().Name + " | " + s + " | dialogs " + string.Join(";", Host.Dialogs.Shown));

        /// <summary>
        /// Signs ana in and opens a comic from Discover.
        /// </summary>
        private async Task<ComicDetailViewModel> SignInAndOpenComic(int comicId)
        {
            await Tap(Get<StartupViewModel>().NavigateToLoginCommand);
            var login = Get<LoginViewModel>();
            login.UserName = "ana";
            login.Password = "ana12345";
            await Tap(login.SignInWithUsernameCommand);
            var discover = Get<DiscoverViewModel>();
            W(string.Join(";", discover.Groups.Select(g => g.Id + ":" + string.Join(",", g.SummaryItems?.Select(i => i.TypeId + "/" + i.Id) ?? new string[0]))));
            var comic = discover.Groups.SelectMany(g => g.SummaryItems ?? Enumerable.Empty<CollectionItem>()).First(i => i.TypeId == 1 && i.Id == comicId);
            await Tap(discover.ItemSelectedCommand, comic);
            return Page<ComicDetailViewModel>();
        }

        [Fact]
        public void AuthorPagesFromAComicsAuthorLink() => Run(async () =>
        {
            var comic = await SignInAndOpenComic(5);
            await Tap(comic.AuthorSelectedCommand, comic.Comic.Authors.First(a => a.Name == "Maya Lindqvist"));
            var author = Page<AuthorDetailViewModel>();
            Assert.Equal("Maya Lindqvist", author.Title);
            var owned = author.Groups.Single(g => g.Id == (int)WebApiId.OwnedComicsFromAuthor);
            Assert.Equal(new[] { 4, 3, 2, 1 }, owned.SummaryItems.Select(i => i.Id));

            await Tap(author.SeeMoreCommand, owned);
            Assert.Equal(new[] { 4, 3, 2, 1 }, Page<AuthorComicsViewModel>().Comics.Select(i => i.Id));
            await Tap(Page<AuthorComicsViewModel>().GoBackCommand);

            // All editions, then only the Spanish ones through the language picker.
            await Tap(author.SeeMoreCommand, author.Groups.Single(g => g.Id == (int)WebApiId.AllReleasesFromAuthor));
            var editions = Page<AuthorEditionsViewModel>();
            Assert.Equal(new[] { 7, 2, 1 }, editions.Editions.Select(e => e.Id));
            Assert.True(editions.ShowEditionLanguage);
            await Tap(editions.SelectLanguageCommand);
            var languages = Page<AuthorLanguagesViewModel>();
            Assert.Equal(new[] { "All languages", "English", "Spanish" }, languages.Languages.Select(l => l.Name));
            await Tap(languages.SelectedItemCommand, languages.Languages.Single(l => l.Name == "Spanish"));
            Assert.Same(editions, Page<AuthorEditionsViewModel>());
            Assert.Equal(new[] { 2 }, editions.Editions.Select(e => e.Id));
            Assert.False(editions.ShowEditionLanguage);

            // The edition's comics by the author: owning one is kept when the order changes.
            await Tap(editions.SelectedItemCommand, editions.Editions.Single());
            var comics = Page<AuthorEditionComicsViewModel>();
            Assert.Equal(new[] { 7, 8, 9 }, comics.Comics.Select(c => c.Id));
            await Tap(comics.IOwnedTapCommand, comics.Comics.First());
            await Tap(comics.ChangeOrderCommand, 1);
            Assert.Equal(new[] { 9, 8, 7 }, comics.Comics.Select(c => c.Id));
            Assert.True(comics.Comics.Last().Owned);
            await Tap(comics.GoBackCommand);
            await Tap(editions.GoBackCommand);

            // The author's editions at one publisher.
            var publishers = author.Groups.Single(g => g.Id == (int)WebApiId.PublishersFromAuthor);
            await Tap(author.SelectedItemCommand, publishers.SummaryItems.Single(p => p.Title == "Northwind Comics"));
            Assert.Equal(new[] { 7, 1 }, Page<AuthorPublisherEditionsViewModel>().Editions.Select(e => e.Id));
        });

        [Fact]
        public void AuthorListAndGallery() => Run(async () =>
        {
            var comic = await SignInAndOpenComic(22);
            await Tap(comic.SeeMoreAuthorsCommand, comic.Comic.Authors);
            var list = Page<AuthorListViewModel>();
            W(string.Join(";", list.AuthorGroups.Select(g => g.GroupName + ":" + string.Join(",", g.Select(a => a.Name)))));
            await Tap(list.SelectedAuthorCommand, list.AuthorGroups.First().First());
            var author = Page<AuthorDetailViewModel>();
            await Tap(author.GoBackCommand);
            await Tap(list.GoBackCommand);
            await Tap(comic.GoBackCommand);
            var discover = Get<DiscoverViewModel>();
            await Tap(discover.ItemSelectedCommand, discover.Groups.SelectMany(g => g.SummaryItems ?? Enumerable.Empty<CollectionItem>()).First(i => i.TypeId == 1 && i.Id == 21));
            comic = Page<ComicDetailViewModel>();
            await Tap(comic.AuthorSelectedCommand, comic.Comic.Authors.First(a => a.Name == "Priya Raman"));
            author = Page<AuthorDetailViewModel>();
            var gallery = author.Groups.Single(g => g.Id == (int)WebApiId.DedicationsFromAuthor);
            W(string.Join(",", gallery.SummaryItems.Select(i => i.Id + "/" + i.Image + "/" + i.Pegi)));
            await Tap(author.SeeMoreCommand, gallery);
            var dedications = Page<AuthorDedicationsViewModel>();
            W(string.Join(",", dedications.Dedications.Select(i => i.Id + "/" + i.Photo + "/" + i.User?.NickName + "/" + i.Author?.Name)));
            await Tap(dedications.SelectedItemCommand, dedications.Dedications.First());
            W("tapped");
            await Tap(author.SelectedItemCommand, gallery.SummaryItems.First());
            W("tapped2");
        });
    }
}
