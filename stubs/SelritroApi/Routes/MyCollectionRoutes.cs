// Stand-in for the app's web API on this machine: the user's library (MyCollectionViewModel's counts and widgets, my
// series in MyCollectionsViewModel and my comics in ComicMyCollectionViewModel, plain or filtered), the places the
// user keeps comics in, and the author/publisher suggestions of the filter pages (MyCollectionSearchSelectorViewModel).
using System.Text.Json.Serialization;

namespace SelritroApi.Routes
{
    public static class MyCollectionRoutes
    {
        #region Request bodies

        /// <summary>Models/MyCollectionSearchEditionsFilter.cs (Newtonsoft, C# names). Order: 0 title A–Z, 1 Z–A.</summary>
        public class EditionsFilterBody
        {
            public string? Title { get; set; }
            public int Status { get; set; }
            public bool? OnlyHidden { get; set; }
            public int? PublisherId { get; set; }
            public int Order { get; set; }
        }

        /// <summary>Models/MyCollectionSearchComicsFilter.cs (Newtonsoft, C# names), with the comics filter's codes.</summary>
        public class ComicsFilterBody
        {
            public string? Title { get; set; }
            public int Status { get; set; }
            public int Review { get; set; }
            public int Rate { get; set; }
            public int? PublisherId { get; set; }
            public int? AuthorId { get; set; }
            public int? Conservation { get; set; }
            public int? PlaceId { get; set; }
            public string? Notes { get; set; }
            public int Order { get; set; }
        }

        #endregion

        #region Library rules

        // Models/Enums/MySeriesItemStatus.
        const int Completed = 0, UpToDate = 1, ToComplete = 2, NotComplete = 3;

        /// <summary>The editions the user owns something of, by title.</summary>
        static IEnumerable<Edition> Library(Store store, User user) =>
            store.Data.Series.Where(e => store.OwnedIn(user, e.Id) > 0).OrderBy(e => e.Title, StringComparer.OrdinalIgnoreCase).ThenBy(e => e.Id);

        /// <summary>
        /// Completed: a closed edition owned whole; up to date: every issue out so far (from the collect-from issue)
        /// owned; to complete: collecting and missing some; not complete: no longer collecting and missing some.
        /// </summary>
        static int Status(Store store, User user, Edition edition)
        {
            var comics = store.EditionComics(edition.Id).ToList();
            var mine = user.Edition(edition.Id) ?? new UserEdition();
            if (edition.Closed && comics.All(c => user.Comic(c.Id)?.Owned == true))
            {
                return Completed;
            }
            var expected = comics.Where(c => c.ReleaseDate <= store.Today && (mine.StartAt == null || c.Index == null || c.Index >= mine.StartAt));
            if (expected.All(c => user.Comic(c.Id)?.Owned == true))
            {
                return UpToDate;
            }
            return mine.Collecting ? ToComplete : NotComplete;
        }

        static bool OneShot(Store store, Edition edition) => store.EditionComics(edition.Id).Count() == 1;

        /// <summary>Models/MySeriesItem.cs: an edition, or its only comic for a one-shot (typeId 1).</summary>
        static object SeriesItem(Store store, User user, Edition edition)
        {
            var comics = store.EditionComics(edition.Id).ToList();
            var oneShot = comics.Count == 1;
            return new
            {
                id = oneShot ? comics[0].Id : edition.Id,
                typeId = oneShot ? 1 : 0,
                image = oneShot ? comics[0].Image : edition.Image,
                title = edition.Title,
                ownedCount = store.OwnedIn(user, edition.Id),
                issuesCount = comics.Count,
                status = Status(store, user, edition),
                pegi = edition.Pegi
            };
        }

        /// <summary>
        /// The editions filter's status codes: 1 completed, 2 incomplete, 3 in progress (collecting an open
        /// edition), 4 stopped, 5 to buy (collecting and missing issues out already); 0 any.
        /// </summary>
        static bool HasStatus(Store store, User user, Edition edition, int status)
        {
            var current = Status(store, user, edition);
            var collecting = user.Edition(edition.Id)?.Collecting ?? true;
            return status switch
            {
                1 => store.EditionComics(edition.Id).All(c => user.Comic(c.Id)?.Owned == true),
                2 => store.EditionComics(edition.Id).Any(c => user.Comic(c.Id)?.Owned != true),
                3 => collecting && !edition.Closed,
                4 => !collecting,
                5 => current == ToComplete,
                _ => true
            };
        }

        /// <summary>The user's owned comics, last added first (by the day added, then by when the user first had them).</summary>
        static IEnumerable<Comic> MyComics(Store store, User user) =>
            user.Comics.Select((entry, index) => (Entry: entry, Index: index)).Where(x => x.Entry.Owned)
                .OrderByDescending(x => store.ParseDate(x.Entry.AddedAt) ?? DateOnly.MinValue).ThenByDescending(x => x.Index)
                .Select(x => store.ComicById(x.Entry.ComicId)).Where(c => c != null).Select(c => c!);

        /// <summary>Models/MyPlace.cs: the places the user keeps comics in, by name; ids are their positions from 1.</summary>
        static List<(int Id, string Name)> Places(User user) =>
            user.Comics.Select(c => c.Place).Where(p => !string.IsNullOrEmpty(p)).Select(p => p!).Distinct()
                .OrderBy(p => p, StringComparer.OrdinalIgnoreCase).Select((p, i) => (i + 1, p)).ToList();

        static bool Contains(string? text, string? part) => text != null && text.Contains(part!, StringComparison.OrdinalIgnoreCase);

        /// <summary>The comics filter: status 1 any, 2 read, 3 to read; review 1 with, 2 without; rate 1 rated, 2 not, 3–7 one to five stars.</summary>
        static IEnumerable<Comic> Filter(Store store, User user, ComicsFilterBody f)
        {
            var places = Places(user);
            var place = f.PlaceId is int placeId ? places.FirstOrDefault(p => p.Id == placeId).Name ?? "" : null;
            var comics = MyComics(store, user).Where(c =>
            {
                var mine = user.Comic(c.Id)!;
                var edition = store.EditionById(c.SeriesId);
                return (string.IsNullOrWhiteSpace(f.Title) || Contains(edition?.Title, f.Title.Trim()) || Contains(c.Title, f.Title.Trim()))
                    && f.Status switch { 2 => mine.Read, 3 => !mine.Read, _ => true }
                    && f.Review switch { 1 => !string.IsNullOrEmpty(mine.Review), 2 => string.IsNullOrEmpty(mine.Review), _ => true }
                    && f.Rate switch { 1 => mine.Rate.HasValue, 2 => !mine.Rate.HasValue, >= 3 and <= 7 => mine.Rate == f.Rate - 2, _ => true }
                    && (f.PublisherId == null || edition?.PublisherId == f.PublisherId)
                    && (f.AuthorId == null || c.Authors.Any(a => a.Id == f.AuthorId))
                    && (f.Conservation == null || mine.Grade == f.Conservation)
                    && (place == null || mine.Place == place)
                    && (string.IsNullOrWhiteSpace(f.Notes) || Contains(mine.Notes, f.Notes.Trim()));
            });
            string Title(Comic c) => store.EditionById(c.SeriesId)?.Title ?? c.Title ?? "";
            return f.Order switch
            {
                1 => comics.OrderBy(Title, StringComparer.OrdinalIgnoreCase).ThenBy(c => c.Index ?? double.MaxValue),
                2 => comics.OrderByDescending(Title, StringComparer.OrdinalIgnoreCase).ThenByDescending(c => c.Index ?? double.MaxValue),
                3 => comics.OrderByDescending(c => c.ReleaseDate),
                4 => comics.OrderBy(c => c.ReleaseDate),
                5 => comics.OrderByDescending(c => user.Comic(c.Id)!.Rate ?? 0),
                _ => comics
            };
        }

        static DateOnly MonthStart(DateOnly day) => new(day.Year, day.Month, 1);

        /// <summary>Models/MyStatistics.cs MyCollectionHome: the comics, gallery and reading-list widgets.</summary>
        static object Home(Store store, User user)
        {
            var comics = MyComics(store, user).ToList();
            var added = user.Comics.Where(c => c.Owned).Select(c => store.ParseDate(c.AddedAt)).Where(d => d.HasValue).Select(d => d!.Value).ToList();
            var photos = store.Data.Gallery.Where(g => g.UserId == user.Id).OrderByDescending(g => g.Id).ToList();
            var next = store.NextToRead(user).FirstOrDefault();
            return new
            {
                comic = comics.Count == 0 ? null : new
                {
                    lastAdded = comics.Take(10).Select(c => Shapes.ComicItem(store, c, user)).ToList(),
                    // ChartEntry<double, int> has no JsonProperty: its C# names.
                    addings = Enumerable.Range(0, ReadingRoutes.MonthsPerPage).Select(i => MonthStart(store.Today).AddMonths(-i))
                        .Select(m => new { Label = Api.UnixSeconds(m), Value = added.Count(d => MonthStart(d) == m) }).ToList(),
                    addedThisYear = added.Count(d => d.Year == store.Today.Year),
                    addedThisMonth = added.Count(d => MonthStart(d) == MonthStart(store.Today))
                },
                gallery = photos.Count == 0 ? null : new
                {
                    lastAdded = photos.Take(10).Select(g => new CollectionItemDto
                    {
                        Id = g.Id,
                        Title = store.AuthorById(g.AuthorId)?.Name,
                        TypeId = 2,
                        Image = g.Photo,
                        Pegi = store.ComicById(g.ComicId) is { } c ? c.Pegi ?? store.EditionById(c.SeriesId)?.Pegi ?? 0 : 0
                    }).ToList()
                },
                readingList = new
                {
                    statistics = ReadingRoutes.History(store, user, ReadingRoutes.MonthsPerPage),
                    unreadCount = user.ReadingList.Sum(id => ReadingRoutes.Unread(store, user, id).Count),
                    nextReading = next == null ? null
                        : ReadingRoutes.ReadingListComic(store, user, store.EditionById(next.SeriesId)!, next, ReadingRoutes.Unread(store, user, next.SeriesId).Count)
                }
            };
        }

        /// <summary>Models/SuggestSearch.cs (type 0: a search suggestion; value: the id).</summary>
        static object Suggestion(int id, string name) => new { label = name, value = id.ToString(), type = 0, description = (string?)null };

        #endregion

        public static void Map(RouteGroupBuilder authorized)
        {
            #region Library

            // Models/MyCollectionStadistics.cs.
            authorized.MapGet("/mycollection/stadistics", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var library = Library(store, user).ToList();
                    return Results.Json(new
                    {
                        comics = user.Comics.Count(c => c.Owned),
                        collections = library.Count,
                        incompleteCollections = library.Count(e => Status(store, user, e) is ToComplete or NotComplete),
                        oneShots = library.Count(e => OneShot(store, e)),
                        unread = user.Comics.Count(c => c.Owned && !c.Read)
                    });
                }
            });

            authorized.MapGet("/mycollection", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(Home(store, http.Me()));
                }
            });

            authorized.MapGet("/mycollection/series", (HttpContext http, Store store, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return Results.Json(Api.Page(Library(store, user), page, e => SeriesItem(store, user, e)));
                }
            });

            authorized.MapPost("/mycollection/series/search", (HttpContext http, Store store, int page, EditionsFilterBody filter) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var editions = Library(store, user).Where(e =>
                        (string.IsNullOrWhiteSpace(filter.Title) || Contains(e.Title, filter.Title.Trim()))
                        && HasStatus(store, user, e, filter.Status)
                        && (filter.OnlyHidden != true || user.Edition(e.Id)?.Hidden == true)
                        && (filter.PublisherId == null || e.PublisherId == filter.PublisherId));
                    if (filter.Order == 1)
                    {
                        editions = editions.Reverse();
                    }
                    return Results.Json(Api.Page(editions, page, e => SeriesItem(store, user, e)));
                }
            });

            authorized.MapGet("/mycollection/comics", (HttpContext http, Store store, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return Results.Json(Api.Page(MyComics(store, user), page, c => Shapes.ComicItem(store, c, user)));
                }
            });

            authorized.MapPost("/mycollection/comics/search", (HttpContext http, Store store, int page, ComicsFilterBody filter) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return Results.Json(Api.Page(Filter(store, user, filter), page, c => Shapes.ComicItem(store, c, user)));
                }
            });

            authorized.MapGet("/mycollection/myplaces", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(Places(http.Me()).Select(p => new { id = p.Id, name = p.Name }).ToList());
                }
            });

            #endregion

            #region Filter suggestions

            authorized.MapGet("/search/suggest/author", (Store store, string? q) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(store.Data.Authors.Where(a => !string.IsNullOrWhiteSpace(q) && Contains(a.Name, q.Trim()))
                        .OrderBy(a => a.Name).Take(10).Select(a => Suggestion(a.Id, a.Name)).ToList());
                }
            });

            authorized.MapGet("/search/suggest/publisher", (Store store, string? q) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(store.Data.Publishers.Where(p => !string.IsNullOrWhiteSpace(q) && Contains(p.Name, q.Trim()))
                        .OrderBy(p => p.Name).Take(10).Select(p => Suggestion(p.Id, p.Name)).ToList());
                }
            });

            #endregion
        }
    }
}
