/*
 * Each test drives the app only through its view models. It runs their commands with Tap and then
 * reads the current page's BindingContext to see where navigation landed. The walk goes from a
 * comic on Discover to author, edition, language, publisher, series and review pages, and asserts
 * the ids, titles and order each list holds. Because Page<T> fails on any other view model type,
 * every navigation step also acts as an assertion. Some checks go below the view models: they
 * build list rows from their templates, or find labels by name or StyleId, to confirm what is
 * actually visible.
 */
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Models;
using Selritro.Core.ViewModel;
using Selritro.Core.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using WebApiId = Selritro.Core.Common.CommonEnums.WebApiId;

namespace Selritro.Tests
{
    /// <summary>
    /// Author pages, publisher pages and reading reviews, each reached from Discover
    /// or the menu after signing in.
    /// </summary>
    public class AuthorsPublishersReviewsTests : AppTest
    {
        /// <summary>
        /// Assert.IsType both checks and casts. It demands the exact type, so a page bound to a
        /// subclass or to another view model fails the test here instead of at a later property
        /// read.
        /// </summary>
        private T Page<T>() where T : class
        {
            return Assert.IsType<T>(Host.CurrentPage.BindingContext);
        }

        /// <summary>
        /// Taps a comic shown on Discover.
        /// </summary>
        private async Task<ComicDetailViewModel> OpenComicFromDiscover(int comicId)
        {
            var discover = Get<DiscoverViewModel>();
            // SummaryItems may be null for a group, hence the empty fallback. Only items with
            // TypeId 1 match, so an item of another type that carries the same Id is not picked.
            // First throws if no such item is on Discover.
            var comic = discover.Groups.SelectMany(g => g.SummaryItems ?? Enumerable.Empty<CollectionItem>()).First(i => i.TypeId == 1 && i.Id == comicId);
            await Tap(discover.ItemSelectedCommand, comic);
            return Page<ComicDetailViewModel>();
        }

        /// <summary>
        /// The author is matched by exact name among the comic's authors; First throws if the comic
        /// has no author of that name.
        /// </summary>
        private async Task<AuthorDetailViewModel> OpenAuthor(ComicDetailViewModel comic, string name)
        {
            await Tap(comic.AuthorSelectedCommand, comic.Comic.Authors.First(a => a.Name == name));
            return Page<AuthorDetailViewModel>();
        }

        /// <summary>
        /// Walks one author from a comic's author link through owned comics, all editions, a
        /// language filter, an edition's comics and a publisher tag, returning to the author page
        /// between branches.
        /// </summary>
        [Fact]
        public void AuthorPagesFromAComicsAuthorLink() => Run(async () =>
        {
            await SignIn();
            var author = await OpenAuthor(await OpenComicFromDiscover(5), "Maya Lindqvist");
            Assert.Equal("Maya Lindqvist", author.Title);
            // Author page groups are told apart by their WebApiId cast to int; Single fails if the
            // group is missing or appears twice.
            var owned = author.Groups.Single(g => g.Id == (int)WebApiId.OwnedComicsFromAuthor);
            await Tap(author.SeeMoreCommand, owned);
            Assert.Equal(new[] { 4, 3, 2, 1 }, Page<AuthorComicsViewModel>().Comics.Select(i => i.Id));
            // Going back lands on the same author page, so later taps on author's commands still
            // act on the page that is showing.
            await Tap(Page<AuthorComicsViewModel>().GoBackCommand);

            // All editions, then the Spanish ones through the language picker.
            await Tap(author.SeeMoreCommand, author.Groups.Single(g => g.Id == (int)WebApiId.AllReleasesFromAuthor));
            var editions = Page<AuthorEditionsViewModel>();
            // Three editions are listed before any language filter; after choosing index 2 (the
            // third entry) only edition 2 is left.
            Assert.Equal(new[] { 7, 2, 1 }, editions.Editions.Select(e => e.Id));
            await Tap(editions.SelectLanguageCommand);
            var languages = Page<AuthorLanguagesViewModel>();
            Assert.Equal(new[] { "All languages", "English", "Spanish" }, languages.Languages.Select(l => l.Name));
            await Tap(languages.SelectedItemCommand, languages.Languages[2]);
            // Choosing a language returns to the editions page already open, not a new one, and
            // the filter is applied to its Editions in place.
            Assert.Same(editions, Page<AuthorEditionsViewModel>());
            Assert.Equal(new[] { 2 }, editions.Editions.Select(e => e.Id));

            // That edition's comics by the author: one owned here is still owned in the other order.
            await Tap(editions.SelectedItemCommand, editions.Editions.Single());
            var comics = Page<AuthorEditionComicsViewModel>();
            Assert.Equal(new[] { 7, 8, 9 }, comics.Comics.Select(c => c.Id));
            // Comic 7, first in the default order, is marked owned here; after ChangeOrderCommand
            // with 1 the order is reversed to 9, 8, 7 and the same comic, now at index 2, still
            // reports Owned.
            await Tap(comics.IOwnedTapCommand, comics.Comics[0]);
            await Tap(comics.ShowOrderMenuCommand);
            // The order menu opens on its command and closes again as soon as an order is chosen.
            Assert.True(comics.ShowOrderMenu);
            await Tap(comics.ChangeOrderCommand, 1);
            Assert.False(comics.ShowOrderMenu);
            Assert.Equal(new[] { 9, 8, 7 }, comics.Comics.Select(c => c.Id));
            Assert.True(comics.Comics[2].Owned);
            await Tap(comics.GoBackCommand);
            await Tap(editions.GoBackCommand);

            // A publisher tag: the author's editions there, and on to the publisher's page.
            var publisher = author.Groups.Single(g => g.Id == (int)WebApiId.PublishersFromAuthor).SummaryItems.Single(p => p.Title == "Northwind Comics");
            // The command takes a Category built from the summary item's Id and Title, not the
            // summary item itself.
            await Tap(author.SelectedPublisherCommand, new Category { Id = publisher.Id, Name = publisher.Title });
            var publisherEditions = Page<AuthorPublisherEditionsViewModel>();
            Assert.Equal(new[] { 7, 1 }, publisherEditions.Editions.Select(e => e.Id));
            await Tap(publisherEditions.NavigateToPublisherCommand);
            Assert.Equal("Northwind Comics", Page<PublisherViewModel>().Publisher.Name);
            // No dialog was raised at any step of the walk.
            Assert.Empty(Host.Dialogs.Shown);
        });

        /// <summary>
        /// Checks that the language picker marks only the current choice, that leaving it without a
        /// choice or repeating a choice changes nothing, and that ShowEditionLanguage follows the
        /// filter.
        /// </summary>
        [Fact]
        public void LanguagePickerKeepsOneChoice() => Run(async () =>
        {
            await SignIn();
            var author = await OpenAuthor(await OpenComicFromDiscover(5), "Maya Lindqvist");
            await Tap(author.SeeMoreCommand, author.Groups.Single(g => g.Id == (int)WebApiId.AllReleasesFromAuthor));
            var editions = Page<AuthorEditionsViewModel>();
            // Edition languages are shown while every language is listed; they are hidden once a
            // single language is chosen and shown again after "All languages".
            Assert.True(editions.ShowEditionLanguage);

            // Back without a choice changes nothing; the next visit answers once more.
            await Tap(editions.SelectLanguageCommand);
            await Tap(Page<AuthorLanguagesViewModel>().GoBackCommand);
            // Leaving the picker through its back command keeps all three editions.
            Assert.Equal(3, editions.Editions.Count);
            await Tap(editions.SelectLanguageCommand);
            var languages = Page<AuthorLanguagesViewModel>();
            await Tap(languages.SelectedItemCommand, languages.Languages[1]);
            Assert.Equal(new[] { 7, 1 }, editions.Editions.Select(e => e.Id));
            Assert.False(editions.ShowEditionLanguage);

            // The picker marks the current choice only; the choice again leaves the list as it is.
            await Tap(editions.SelectLanguageCommand);
            languages = Page<AuthorLanguagesViewModel>();
            Assert.Equal(new[] { false, true, false }, languages.Languages.Select(l => l.IsSelected));
            // Each row is made from the ListView's own ItemTemplate and bound to one language, so
            // the check mark's visibility is checked through the XAML binding and not only through
            // IsSelected. The casts expect a ViewCell whose root is a Grid with exactly one Image.
            var rows = Host.CurrentPage.FindByName<ListView>("languages").ItemTemplate;
            Assert.Equal(new[] { false, true, false }, languages.Languages.Select(l =>
            {
                var row = ((ViewCell)rows.CreateContent()).View;
                row.BindingContext = l;
                return ((Grid)row).Children.OfType<Image>().Single().IsVisible;
            }));
            // Picking the language already chosen goes back to the same editions page and leaves
            // its two editions as they were.
            await Tap(languages.SelectedItemCommand, languages.Languages[1]);
            Assert.Same(editions, Page<AuthorEditionsViewModel>());
            Assert.Equal(new[] { 7, 1 }, editions.Editions.Select(e => e.Id));

            await Tap(editions.SelectLanguageCommand);
            languages = Page<AuthorLanguagesViewModel>();
            // Index 0 is "All languages": all three editions return.
            await Tap(languages.SelectedItemCommand, languages.Languages[0]);
            Assert.Equal(new[] { 7, 2, 1 }, editions.Editions.Select(e => e.Id));
            Assert.True(editions.ShowEditionLanguage);
        });

        /// <summary>
        /// Opens the author list of a comic with four credited roles, then a second author's page
        /// reached through a gallery of dedications.
        /// </summary>
        [Fact]
        public void AuthorListByRoleAndTheAuthorsGallery() => Run(async () =>
        {
            await SignIn();
            var comic = await OpenComicFromDiscover(22);
            // The command receives the comic's whole author collection as its parameter.
            await Tap(comic.SeeMoreAuthorsCommand, comic.Comic.Authors);
            var list = Page<AuthorListViewModel>();
            Assert.Equal(new[] { "Script", "Drawing", "Ink", "Color" }, list.AuthorGroups.Select(g => g.GroupName));
            // Each role group must hold exactly one author; Single fails otherwise.
            Assert.Equal(new[] { "Maya Lindqvist", "Tomás Ferrer", "Jonah Okafor", "Élodie Martin" }, list.AuthorGroups.Select(g => g.Single().Name));
            // Index 2 is the third role group, Ink.
            await Tap(list.SelectedAuthorCommand, list.AuthorGroups[2].Single());
            Assert.Equal("Jonah Okafor", Page<AuthorDetailViewModel>().Title);

            // Priya Raman's signature photo, taken by ana: the gallery, its list and the photo.
            await Tap(Page<AuthorDetailViewModel>().GoBackCommand);
            await Tap(list.GoBackCommand);
            await Tap(comic.GoBackCommand);
            var author = await OpenAuthor(await OpenComicFromDiscover(21), "Priya Raman");
            // The dedications group's summary shows one image given as a relative path.
            var gallery = author.Groups.Single(g => g.Id == (int)WebApiId.DedicationsFromAuthor);
            Assert.Equal("/gallery/1.jpg", gallery.SummaryItems.Single().Image);
            await Tap(author.SeeMoreCommand, gallery);
            var dedications = Page<AuthorDedicationsViewModel>();
            var photo = dedications.Dedications.Single();
            Assert.Equal("ana", photo.User.NickName);
            await Tap(dedications.SelectedItemCommand, photo);
            // EndsWith is used because the full-screen page holds a longer URL that ends with the
            // gallery path.
            Assert.EndsWith("/gallery/1.jpg", Page<CoverFullScreenViewModel>().ImageUrl);
        });

        /// <summary>
        /// Opens a publisher from a comic and checks its sections, the visibility of its named XAML
        /// parts, sharing, and its two series lists.
        /// </summary>
        [Fact]
        public void PublisherPageAndItsSeriesLists() => Run(async () =>
        {
            await SignIn();
            var comic = await OpenComicFromDiscover(18);
            await Tap(comic.NavigateToPublisherCommand);
            var publisher = Page<PublisherViewModel>();
            var detail = publisher.Publisher;
            Assert.Equal("Ediciones Faro", detail.Name);
            // Each section holds exactly one item: new series, new one-shots and next releases.
            Assert.Equal(new[] { 2 }, detail.NewSeries.Items.Select(i => i.Id));
            Assert.Equal(new[] { 5 }, detail.NewOneShots.Items.Select(i => i.Id));
            Assert.Equal(new[] { 9 }, detail.NextReleases.Items.Select(i => i.Id));
            // No edition of theirs is rated yet: that section stays hidden; all fit, so no "see more".
            Assert.False(Host.CurrentPage.FindByName<View>("bestSeriesGrid").IsVisible);
            // These named elements are looked up on the page itself, so their IsVisible values
            // come from the page's bindings and not from the view model alone.
            Assert.True(Host.CurrentPage.FindByName<View>("ongoingSeriesGrid").IsVisible);
            Assert.False(Host.CurrentPage.FindByName<View>("seeMoreOngoingSeries").IsVisible);

            await Tap(publisher.ShareCommand);
            // Share.Requests records each share; the last one must carry the publisher's web path
            // ending in its id, 3.
            Assert.EndsWith("/editoriales/3", Share.Requests.Last().Uri);

            await Tap(publisher.NavigateToAllSeriesCommand);
            var series = Page<PublisherSeriesViewModel>();
            Assert.Equal(new[] { "Lighthouse Keepers", "Starfall Rangers" }, series.Series.Select(i => i.Title));
            await Tap(series.SelectedItemCommand, series.Series[0]);
            // Choosing the first series opens the series page, whose header id is 5.
            Assert.Equal(5, Page<SerieDetailViewModel>().SerieHeader.Id);
            await Tap(Page<SerieDetailViewModel>().GoBackCommand);
            await Tap(series.GoBackCommand);

            // The next-releases list reuses PublisherSeriesViewModel, with the publisher's name as
            // subtitle. Choosing its one entry opens a comic page (id 9), not a series page.
            await Tap(publisher.NavigateToNextReleasesCommand);
            series = Page<PublisherSeriesViewModel>();
            Assert.Equal("Ediciones Faro", series.Subtitle);
            await Tap(series.SelectedItemCommand, series.Series.Single());
            Assert.Equal(9, Page<ComicDetailViewModel>().Comic.Id);
        });

        /// <summary>
        /// Taps the element of the page's reviews zone that leads to the reviews of the work's other editions.
        /// </summary>
        private async Task TapOtherEditionsReviews()
        {
            // The label is found anywhere in the page's visual tree by StyleId; Single fails if it
            // is missing or appears more than once.
            var label = Descendants(Host.CurrentPage).OfType<Label>().Single(l => l.StyleId == "otherEditionsReviews");
            // Both the label and its parent must be visible, since a hidden label can still
            // receive a tap sent from code.
            Assert.True(label.IsVisible && label.Parent is VisualElement { IsVisible: true });
            ((TapGestureRecognizer)label.GestureRecognizers.Single()).SendTapped(label);
            // Settle is awaited before returning, because callers read the current page right
            // after this call.
            await Settle();
        }

        /// <summary>
        /// Reaches the reviews of other editions twice: from a series page and from one of its
        /// comics.
        /// </summary>
        [Fact]
        public void ReviewsOfTheOtherEditionsFromASpanishSeriesAndItsComic() => Run(async () =>
        {
            await SignIn();
            var english = await OpenComicFromDiscover(1);
            // Edition 2, found in the English comic's MoreEditions, opens as a series page.
            await Tap(english.EditionSelectedCommand, english.Comic.MoreEditions.Single(e => e.Id == 2));
            var spanish = Page<SerieDetailViewModel>();
            await TapOtherEditionsReviews();
            Assert.Equal("ana", Page<ComicReviewsViewModel>().ReviewsList.Single().UserName);
            await Tap(Page<ComicReviewsViewModel>().GoBackCommand);

            // The series' first comic is comic 7, which has its own link to other editions'
            // reviews.
            await Tap(spanish.ItemSelectedCommand, spanish.Serie.Comics.First());
            Assert.Equal(7, Page<ComicDetailViewModel>().Comic.Id);
            await TapOtherEditionsReviews();
            var reviews = Page<ComicReviewsViewModel>();
            Assert.Equal("Fun space opera that gets better every issue.", reviews.ReviewsList.Single().Comment);
            // TemplatedItems[0] gives the cell built for the first review, so the label check
            // reads the rendered row.
            var cell = (ViewCell)Host.CurrentPage.FindByName<ListView>("reviewList").TemplatedItems[0];
            // The row must show a visible label joining the other edition's title and its
            // language.
            Assert.Contains(Descendants(cell.View).OfType<Label>(), l => l.IsVisible && l.Text == "Starfall Rangers · English");
        });

        /// <summary>
        /// Reaches comic, edition and series reviews from a comic, then the latest reviews on other
        /// sites from the menu.
        /// </summary>
        [Fact]
        public void ReviewsFromTheMenuAComicAndASeries() => Run(async () =>
        {
            await SignIn();
            var comic = await OpenComicFromDiscover(1);
            await Tap(comic.NavigateToAllReviewsCommand);
            // All reviews of comic 1 are two, in this order.
            Assert.Equal(new[] { "bencomics", "ana" }, Page<ComicReviewsViewModel>().ReviewsList.Select(r => r.UserName));
            await Tap(Page<ComicReviewsViewModel>().GoBackCommand);
            await Tap(comic.NavigateToAllEditionsReviewsCommand);
            var reviews = Page<ComicReviewsViewModel>();
            Assert.Equal("Fun space opera that gets better every issue.", reviews.ReviewsList.Single().Comment);
            // NavigateToEditionCommand takes the review and opens the series page of the edition
            // it was written for.
            await Tap(reviews.NavigateToEditionCommand, reviews.ReviewsList.Single());
            await Tap(Page<SerieDetailViewModel>().NavigateToAllReviewsCommand);
            Assert.Equal("ana", Page<ComicReviewsViewModel>().ReviewsList.Single().UserName);

            // The latest reviews on other sites, newest first: a link, and a series' own list.
            await Tap(Get<MasterViewModel>().NavigateToExternalReviewsCommand);
            var latest = Page<ReviewsViewModel>();
            Assert.Equal(new[] { "Longbox TV", "Viñetas", "Panel Beat", "Inkwell Weekly" }, latest.Reviews.Select(r => r.SiteName));
            // Choosing a review's row opens its link in the browser, which Browser.OpenedUrls
            // records; choosing its cover opens the series page instead.
            await Tap(latest.ItemSelectedCommand, latest.Reviews[0]);
            Assert.Equal("https://video.example/longbox/night-market-3", Browser.OpenedUrls.Last());
            await Tap(latest.CoverSelectedCommand, latest.Reviews[3]);
            var serie = Page<SerieDetailViewModel>();
            // The series page's own list of reviews on other sites holds only the review from that
            // site.
            await Tap(serie.NavigateToExternalReviewsCommand);
            var external = Page<ExternalReviewsViewModel>();
            Assert.Equal("Inkwell Weekly", external.ReviewsList.Single().SiteName);
            await Tap(external.ItemSelectedCommand, external.ReviewsList.Single());
            Assert.Equal("https://inkwell.example/clockwork-garden", Browser.OpenedUrls.Last());
            Assert.Empty(Host.Dialogs.Shown);
        });
    }
}
