// Stand-in for the app's web API on this machine: the author pages (AuthorDetailViewModel and its lists:
// owned comics, gallery, editions by language or publisher, an edition's comics by the author).
namespace SelritroApi.Routes
{
    public static class AuthorRoutes
    {
        static IEnumerable<Comic> ComicsBy(Store store, Author author) =>
            store.Data.Comics.Where(c => c.Authors.Any(a => a.Id == author.Id));

        /// <summary>Editions with a comic by the author, newest first.</summary>
        static IEnumerable<Edition> EditionsBy(Store store, Author author) =>
            ComicsBy(store, author).Select(c => c.SeriesId).Distinct().Select(store.EditionById).Where(e => e != null).Select(e => e!)
                .OrderByDescending(e => store.FirstRelease(e.Id)).ThenBy(e => e.Id);

        /// <summary>Photos of the author's signatures that the viewer may see.</summary>
        static IEnumerable<GalleryPhoto> Gallery(Store store, Author author, User viewer) =>
            store.Data.Gallery.Where(g => g.AuthorId == author.Id && store.UserById(g.UserId) is { } owner && store.Visible(owner, viewer)).OrderByDescending(g => g.Id);

        static IEnumerable<Comic> Owned(Store store, Author author, User user) =>
            ComicsBy(store, author).Where(c => user.Comic(c.Id)?.Owned == true).OrderByDescending(c => c.ReleaseDate).ThenBy(c => c.Id);

        /// <summary>Runs an action on an existing author, under the store's lock; 404 otherwise.</summary>
        static IResult With(HttpContext http, Store store, int id, Func<User, Author, IResult> action)
        {
            lock (store.Sync)
            {
                var author = store.AuthorById(id);
                return author == null ? Api.NotFound($"Author {id}") : action(http.Me(), author);
            }
        }

        public static void Map(RouteGroupBuilder authorized)
        {
            // → AuthorDetail: first pages of releases of the last 90 days and to come, the viewer's comics by the
            // author, the publishers and editions the author worked on, and the gallery.
            authorized.MapGet("/author/{id:int}", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, author) => Results.Json(new
                {
                    id = author.Id,
                    name = author.Name,
                    url = Shapes.WebPath("author", author.Id, author.Name),
                    newReleases = Api.Page(ComicsBy(store, author).Where(c => c.ReleaseDate > store.Today.AddDays(-90)).OrderByDescending(c => c.ReleaseDate).ThenBy(c => c.Id),
                        1, c => Shapes.ComicItem(store, c, user)),
                    ownedComics = Api.Page(Owned(store, author, user), 1, c => Shapes.ComicItem(store, c, user)),
                    publishers = Api.Page(EditionsBy(store, author).Select(e => e.PublisherId).Distinct().Select(store.PublisherById).Where(p => p != null).OrderBy(p => p!.Name),
                        1, p => Shapes.PublisherItem(store, p!)),
                    allEditions = Api.Page(EditionsBy(store, author), 1, e => Shapes.EditionItem(store, e, user)),
                    gallery = Api.Page(Gallery(store, author, user), 1, g => Shapes.DedicationDetail(store, g))
                })));

            authorized.MapGet("/author/{id:int}/comics/owned", (HttpContext http, Store store, int id, int page) =>
                With(http, store, id, (user, author) => Results.Json(Api.Page(Owned(store, author, user), page, c => Shapes.ComicItem(store, c, user)))));

            // → IEnumerableWithCount<DedicationDetail>.
            authorized.MapGet("/author/{id:int}/gallery", (HttpContext http, Store store, int id, int page) =>
                With(http, store, id, (user, author) => Results.Json(Api.Page(Gallery(store, author, user), page, g => Shapes.DedicationDetail(store, g)))));

            // → AuthorEditionsDetail: the editions and the languages they come in (the language filter's choices).
            authorized.MapGet("/author/{id:int}/editions", (HttpContext http, Store store, int id, int page) =>
                With(http, store, id, (user, author) => Results.Json(new
                {
                    editions = Api.Page(EditionsBy(store, author), page, e => Shapes.EditionItem(store, e, user)),
                    languages = EditionsBy(store, author).Select(e => e.LanguageId).Distinct().Select(l => Shapes.Language(store, l)).Where(l => l != null).OrderBy(l => l!.Name).ToList()
                })));

            // The editions in one language (idlang) or of one publisher (idpub), or all.
            authorized.MapGet("/author/{id:int}/editions/list", (HttpContext http, Store store, int id, int? idlang, int? idpub, int page) =>
                With(http, store, id, (user, author) => Results.Json(Api.Page(
                    EditionsBy(store, author).Where(e => (idlang == null || e.LanguageId == idlang) && (idpub == null || e.PublisherId == idpub)),
                    page, e => Shapes.EditionItem(store, e, user)))));

            // The author's comics in one edition; order is CommonEnums.ListOrder (0 ascending issue order).
            authorized.MapGet("/author/{id:int}/comics", (HttpContext http, Store store, int id, int idedition, int order, int page) =>
                With(http, store, id, (user, author) =>
                {
                    var comics = store.EditionComics(idedition).Where(c => c.Authors.Any(a => a.Id == author.Id));
                    return Results.Json(Api.Page(order == 1 ? comics.Reverse() : comics, page, c => Shapes.ComicItem(store, c, user)));
                }));
        }
    }
}
