// Stand-in for the app's web API on this machine: the series page (one edition of a work) and what it changes
// (SerieDetailViewModel, MySerieComicsCollectionViewModel, CollectFromViewModel, owners and reviews; the series'
// rates), the reading-list add/remove of the comic and series pages and removing an edition from the library.
using System.Globalization;

namespace SelritroApi.Routes
{
    public static class SeriesRoutes
    {
        /// <summary>Owners the viewer may see, of one edition or (global) of any edition of its work.</summary>
        static IEnumerable<User> Owners(Store store, Edition edition, User viewer, bool editionOnly) =>
            (editionOnly ? new[] { edition } : store.SerieEditions(edition.SerieId)).SelectMany(e => store.EditionOwners(e.Id))
                .Distinct().Where(u => store.Visible(u, viewer)).OrderBy(u => u.Nickname);

        /// <summary>Models/SerieHeader.cs.</summary>
        static object Detail(Store store, Edition edition, User user, BoxBook boxes)
        {
            var comics = store.EditionComics(edition.Id).ToList();
            // Main authors write or pencil; the others only ink or colour.
            static bool Main(List<int> works) => works.Any(w => w <= 1);
            return new
            {
                id = edition.Id,
                serieId = edition.SerieId,
                title = edition.Title,
                summary = edition.Summary,
                seriesSummary = store.SerieEditions(edition.SerieId).OrderBy(e => e.Id).First().Summary,
                userStatus = Shapes.SerieUserStatus(store, user, edition),
                moreEditions = store.SerieEditions(edition.SerieId).Where(e => e.Id != edition.Id).Select(e => Shapes.Edition(store, e)).ToList(),
                seriesOwners = Api.Page(Owners(store, edition, user, true), 1, u => Shapes.UserData(store, u, user)),
                globalOwners = Api.Page(Owners(store, edition, user, false), 1, u => Shapes.UserData(store, u, user)),
                comics = comics.Select(c => Shapes.ComicItem(store, c, user)).ToList(),
                reviews = Shapes.EditionReviews(store, edition, user).Take(3).ToList(),
                otherEditionsCommentCount = Shapes.OtherEditionsCommentCount(store, edition, user),
                publishingFormat = edition.Format,
                language = Shapes.Language(store, edition.LanguageId),
                issuesCount = comics.Count,
                closed = edition.Closed,
                image = edition.Image,
                pegi = edition.Pegi,
                publisher = Shapes.Publisher(store, edition.PublisherId),
                url = Shapes.WebPath("series", edition.Id, edition.Title),
                externalReviews = store.Data.ExternalReviews.Where(r => r.EditionId == edition.Id).Select(r => Shapes.ExternalReview(store, r)).ToList(),
                rateStatistics = Shapes.SerieRateStatistics(store, edition.Id),
                box = BoxRoutes.EditionBox(store, boxes, user, edition),
                mainAuthors = Shapes.Authors(store, comics, Main),
                otherAuthors = Shapes.Authors(store, comics, w => !Main(w))
            };
        }

        /// <summary>Runs an action on an existing edition, under the store's lock; 404 otherwise.</summary>
        static IResult With(HttpContext http, Store store, int id, Func<User, Edition, IResult> action)
        {
            lock (store.Sync)
            {
                var edition = store.EditionById(id);
                return edition == null ? Api.NotFound($"Series {id}") : action(http.Me(), edition);
            }
        }

        /// <summary>CommonEnums.ListOrder: 0 ascending, 1 descending issue order.</summary>
        static IEnumerable<Comic> Ordered(IEnumerable<Comic> comics, int order) => order == 1 ? comics.Reverse() : comics;

        public static void Map(RouteGroupBuilder authorized)
        {
            #region Reads

            authorized.MapGet("/series/{id:int}", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, edition) => Results.Json(Detail(store, edition, user, http.RequestServices.GetRequiredService<BoxBook>()))));

            authorized.MapGet("/series/refresh", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, edition) => Results.Json(Shapes.SeriesRefresh(store, user, edition))));

            // mode: CommonEnums.SeriesComics All, Owned, Missing, Read, Unread (owned, not read).
            authorized.MapGet("/series/issues", (HttpContext http, Store store, int id, int mode, int order, int page) =>
                With(http, store, id, (user, edition) =>
                {
                    bool Keep(Comic c) => mode switch
                    {
                        1 => user.Comic(c.Id)?.Owned == true,
                        2 => user.Comic(c.Id)?.Owned != true,
                        3 => user.Comic(c.Id)?.Read == true,
                        4 => user.Comic(c.Id) is { Owned: true, Read: false },
                        _ => true
                    };
                    return Results.Json(Api.Page(Ordered(store.EditionComics(edition.Id).Where(Keep), order), page, c => Shapes.ComicItem(store, c, user)));
                }));

            // The Unread tab of an edition the user owns nothing of: every issue not read.
            authorized.MapGet("/series/unreadissues", (HttpContext http, Store store, int id, int order, int page) =>
                With(http, store, id, (user, edition) => Results.Json(Api.Page(
                    Ordered(store.EditionComics(edition.Id).Where(c => user.Comic(c.Id)?.Read != true), order), page, c => Shapes.ComicItem(store, c, user)))));

            // edition True: owners of this edition; False: of any edition of the work.
            authorized.MapGet("/series/owners", (HttpContext http, Store store, int id, int page, bool edition) =>
                With(http, store, id, (user, found) => Results.Json(Api.Page(Owners(store, found, user, edition), page, u => Shapes.UserData(store, u, user)))));

            authorized.MapGet("/series/reviews", (HttpContext http, Store store, int id, int page) =>
                With(http, store, id, (user, edition) => Results.Json(Api.Page(Shapes.EditionReviews(store, edition, user), page, r => r))));

            // Reviews of every edition of a work, the given edition's first.
            authorized.MapGet("/series/allreviews", (HttpContext http, Store store, int idserie, int idedition, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var editions = store.SerieEditions(idserie).OrderBy(e => e.Id == idedition ? 0 : 1).ThenBy(e => e.Id).ToList();
                    return editions.Count == 0
                        ? Api.NotFound($"Work {idserie}")
                        : Results.Json(Api.Page(editions.SelectMany(e => Shapes.EditionReviews(store, e, user, true)), page, r => r));
                }
            });

            #endregion

            #region Changes

            // "I have it all": every issue out so far (from the collect-from issue, when set) → SeriesRefresh.
            authorized.MapPost("/series/ownedall", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, edition) =>
                {
                    var startAt = user.Edition(edition.Id)?.StartAt;
                    foreach (var comic in store.EditionComics(edition.Id).Where(c => c.ReleaseDate <= store.Today && (startAt == null || c.Index == null || c.Index >= startAt)))
                    {
                        store.SetOwned(user, comic, true);
                    }
                    return Results.Json(Shapes.SeriesRefresh(store, user, edition));
                }));

            authorized.MapPost("/series/wanted", (HttpContext http, Store store, int id, bool wanted) =>
                With(http, store, id, (user, edition) =>
                {
                    user.EditionEntry(edition.Id).Wanted = wanted;
                    return Results.Json(true);
                }));

            // MySerie{collecting, startAt, hidden} → ApiResult<MySerie>; refused (200, success false) with
            // user_edition_not_owned or comic_not_in_edition, which CollectFromViewModel shows.
            authorized.MapPost("/series/myseries", (HttpContext http, Store store, int id, MySerieBody body) =>
                With(http, store, id, (user, edition) =>
                {
                    if (store.OwnedIn(user, edition.Id) == 0)
                    {
                        return Api.Refused("user_edition_not_owned", "The user owns no issue of this edition.");
                    }
                    if (body.StartAt.HasValue && !store.EditionComics(edition.Id).Any(c => c.Index == body.StartAt))
                    {
                        return Api.Refused("comic_not_in_edition", $"The edition has no issue {body.StartAt}.");
                    }
                    var entry = user.EditionEntry(edition.Id);
                    entry.Collecting = body.Collecting;
                    entry.StartAt = body.StartAt;
                    entry.Hidden = body.Hidden;
                    return Api.Success(Shapes.MySerie(store, user, edition.Id));
                }));

            // category: CommonEnums.ApiSeriesRate Default 0, Drawing 1, Script 2, Publishing 3; rate 0–5 (the app
            // formats a double in its own culture, so "3,5" is read too).
            authorized.MapPost("/series/rate", (HttpContext http, Store store, int id, int category, string rate) =>
                With(http, store, id, (user, edition) =>
                {
                    if (!double.TryParse(rate.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) || category is < 0 or > 3)
                    {
                        return Api.Error(400, "validation_error", "category must be 0–3 and rate a number.");
                    }
                    var stars = (int)Math.Clamp(Math.Round(value, MidpointRounding.AwayFromZero), 0, 5);
                    var entry = user.EditionEntry(edition.Id);
                    switch (category)
                    {
                        case 0: entry.Rate = stars; break;
                        case 1: entry.RateDrawing = stars; break;
                        case 2: entry.RateScript = stars; break;
                        default: entry.RatePublishing = stars; break;
                    }
                    entry.RatedAt = Store.Day(store.Today);
                    return Results.Json(true);
                }));

            // JSON string; null or blank removes the review.
            authorized.MapPost("/series/review", async (HttpContext http, Store store, int id) =>
            {
                var review = await ComicRoutes.ReadJsonString(http);
                return With(http, store, id, (user, edition) =>
                {
                    var entry = user.EditionEntry(edition.Id);
                    entry.Review = string.IsNullOrWhiteSpace(review) ? null : review.Trim();
                    entry.ReviewedAt = entry.Review == null ? null : Store.Day(store.Today);
                    return Results.Json(true);
                });
            });

            // Marks read today the owned issues (all False) or every issue out so far (all True) → SerieUserStatus.
            authorized.MapPost("/series/readcomics", (HttpContext http, Store store, int id, bool all) =>
                With(http, store, id, (user, edition) =>
                {
                    foreach (var comic in store.EditionComics(edition.Id).Where(c => user.Comic(c.Id)?.Read != true
                        && (all ? c.ReleaseDate <= store.Today : user.Comic(c.Id)?.Owned == true)))
                    {
                        store.SetRead(user, comic, store.Today, null);
                    }
                    return Results.Json(Shapes.SerieUserStatus(store, user, edition));
                }));

            // Gives up every issue of the edition and forgets its library settings → SeriesRefresh.
            authorized.MapPost("/mycollection/series/remove", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, edition) =>
                {
                    foreach (var comic in store.EditionComics(edition.Id).Where(c => user.Comic(c.Id)?.Owned == true))
                    {
                        store.SetOwned(user, comic, false);
                    }
                    var entry = user.EditionEntry(edition.Id);
                    (entry.Collecting, entry.StartAt, entry.Hidden) = (true, null, false);
                    return Results.Json(Shapes.SeriesRefresh(store, user, edition));
                }));

            authorized.MapPost("/mycollection/readinglist/add", (HttpContext http, Store store, int idedition) =>
                With(http, store, idedition, (user, edition) =>
                {
                    if (!user.ReadingList.Contains(edition.Id))
                    {
                        user.ReadingList.Add(edition.Id);
                    }
                    return Results.Json(true);
                }));

            authorized.MapPost("/mycollection/readinglist/remove", (HttpContext http, Store store, int idedition) =>
                With(http, store, idedition, (user, edition) => Results.Json(user.ReadingList.Remove(edition.Id))));

            #endregion
        }
    }
}
