// Stand-in for the app's web API on this machine: the new-releases pages (ComicNewsViewModel and its lists):
// comics grouped by release date, in the languages of the user's "language and region" setting.
namespace SelritroApi.Routes
{
    public static class NextReleasesRoutes
    {
        /// <summary>A release window, in days from today (both ends included).</summary>
        record Window(int Id, string Name, string Description, int From, int To);

        static readonly Window[] Windows =
        {
            new(6001, "Out this week", "Released in the last 7 days", -6, 0),
            new(6002, "Next week", "Due in the next 7 days", 1, 7),
            new(6003, "This month", "Due in 8 to 30 days", 8, 30),
            new(6004, "Further ahead", "Due in more than 30 days", 31, 3650)
        };

        /// <summary>Comics of the user's languages (all when the setting is empty) released from a week ago on.</summary>
        static IEnumerable<Comic> Releases(Store store, User user) =>
            store.Data.Comics.Where(c => c.ReleaseDate >= store.Today.AddDays(-6)
                    && (user.Languages.Count == 0 || user.Languages.Contains(store.EditionById(c.SeriesId)?.LanguageId ?? 0)))
                .OrderBy(c => c.ReleaseDate).ThenBy(c => c.Id);

        static IEnumerable<Comic> In(Store store, User user, Window window) =>
            Releases(store, user).Where(c => c.ReleaseDate >= store.Today.AddDays(window.From) && c.ReleaseDate <= store.Today.AddDays(window.To));

        public static void Map(RouteGroupBuilder authorized)
        {
            // → List<CollectionHeader>, one per window that has releases.
            authorized.MapGet("/nextreleases", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return Results.Json(Windows.Select(w => (Window: w, Comics: In(store, user, w).ToList())).Where(x => x.Comics.Count > 0)
                        .Select(x => new CollectionHeaderDto
                        {
                            Id = x.Window.Id,
                            Name = x.Window.Name,
                            Description = x.Window.Description,
                            ShowTitle = true,
                            ShowAddButton = true,
                            Items = x.Comics.Take(DiscoverRoutes.GroupSize).Select(c => Shapes.ComicItem(store, c, user)).ToList(),
                            MorePages = x.Comics.Count > DiscoverRoutes.GroupSize
                        }).ToList());
                }
            });

            // → List<Publisher>: the publishers with releases.
            authorized.MapGet("/nextreleases/filters", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(Releases(store, http.Me()).Select(c => store.EditionById(c.SeriesId)?.PublisherId).Distinct()
                        .Select(id => store.PublisherById(id ?? 0)).Where(p => p != null).OrderBy(p => p!.Name)
                        .Select(p => new { id = p!.Id, name = p.Name }).ToList());
                }
            });

            authorized.MapGet("/nextreleases/list", (HttpContext http, Store store, int catid, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var window = Windows.FirstOrDefault(w => w.Id == catid);
                    return window == null
                        ? Api.NotFound($"Release group {catid}")
                        : Results.Json(Api.Page(In(store, user, window), page, c => Shapes.ComicItem(store, c, user)));
                }
            });

            authorized.MapGet("/nextreleases/publisher", (HttpContext http, Store store, int publisherid, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return store.PublisherById(publisherid) == null
                        ? Api.NotFound($"Publisher {publisherid}")
                        : Results.Json(Api.Page(Releases(store, user).Where(c => store.EditionById(c.SeriesId)?.PublisherId == publisherid),
                            page, c => Shapes.ComicItem(store, c, user)));
                }
            });
        }
    }
}
