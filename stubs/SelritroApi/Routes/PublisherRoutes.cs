// Stand-in for the app's web API on this machine: the publisher page (PublisherViewModel: newest series and
// one-shots, ongoing, best rated, next releases) and its "see all" lists (PublisherSeriesViewModel).
namespace SelritroApi.Routes
{
    public static class PublisherRoutes
    {
        /// <summary>A one-shot: a closed edition of a single comic.</summary>
        static bool OneShot(Store store, Edition edition) => edition.Closed && store.EditionComics(edition.Id).Count() == 1;

        /// <summary>
        /// The lists of CommonEnums.PublisherCollection (All 0, NewSeries 1, NewOneShots 2, Ongoing 3, NextReleases 4),
        /// plus best rated (5), as shaped CollectionItems: editions (typeId 0) or, for next releases, comics.
        /// </summary>
        static IEnumerable<object> Collection(Store store, Publisher publisher, User user, int mode)
        {
            var editions = store.Data.Series.Where(e => e.PublisherId == publisher.Id).ToList();
            IEnumerable<Edition> Newest(bool oneShots) => editions.Where(e => OneShot(store, e) == oneShots).OrderByDescending(e => store.FirstRelease(e.Id)).ThenBy(e => e.Id);
            var list = mode switch
            {
                1 => Newest(false),
                2 => Newest(true),
                3 => editions.Where(e => !e.Closed).OrderByDescending(e => store.EditionComics(e.Id).Max(c => (DateOnly?)c.ReleaseDate)).ThenBy(e => e.Id),
                4 => null,
                5 => editions.Select(e => (Edition: e, Rates: store.EditionRates(e.Id, u => u.Rate))).Where(x => x.Rates.Count > 0)
                    .OrderByDescending(x => x.Rates.Average()).ThenByDescending(x => x.Rates.Count).Select(x => x.Edition),
                _ => editions.OrderBy(e => e.Title).ThenBy(e => e.Id)
            };
            return list?.Select(e => (object)Shapes.EditionItem(store, e, user))
                ?? store.Data.Comics.Where(c => c.ReleaseDate > store.Today && editions.Any(e => e.Id == c.SeriesId))
                    .OrderBy(c => c.ReleaseDate).ThenBy(c => c.Id).Select(c => (object)Shapes.ComicItem(store, c, user));
        }

        /// <summary>The first n of a list in IEnumerableWithCount form.</summary>
        static object Top(IEnumerable<object> all, int n)
        {
            var list = all.ToList();
            return new { count = list.Count, morePages = list.Count > n, items = list.Take(Math.Max(0, n)).ToList() };
        }

        public static void Map(RouteGroupBuilder authorized)
        {
            // Each query value is how many items of that section to send → PublisherDetail.
            authorized.MapGet("/publisher/{id:int}", (HttpContext http, Store store, int id, int newestseries, int newestoneshots, int ongoing, int best, int nextreleases) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var publisher = store.PublisherById(id);
                    if (publisher == null)
                    {
                        return Api.NotFound($"Publisher {id}");
                    }
                    return Results.Json(new
                    {
                        id = publisher.Id,
                        name = publisher.Name,
                        image = publisher.Image,
                        comicCount = store.Data.Comics.Count(c => store.EditionById(c.SeriesId)?.PublisherId == id),
                        newSeries = Top(Collection(store, publisher, user, 1), newestseries),
                        newOneShots = Top(Collection(store, publisher, user, 2), newestoneshots),
                        nextReleases = Top(Collection(store, publisher, user, 4), nextreleases),
                        ongoingSeries = Top(Collection(store, publisher, user, 3), ongoing),
                        bestSeries = Top(Collection(store, publisher, user, 5), best)
                    });
                }
            });

            authorized.MapGet("/publisher/{id:int}/series", (HttpContext http, Store store, int id, int mode, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var publisher = store.PublisherById(id);
                    return publisher == null
                        ? Api.NotFound($"Publisher {id}")
                        : Results.Json(Api.Page(Collection(store, publisher, user, mode), page, item => item));
                }
            });
        }
    }
}
