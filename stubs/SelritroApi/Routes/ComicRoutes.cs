// Stand-in for the app's web API on this machine: the comic page and what it changes (ComicDetailViewModel and
// its sub-pages: owners, lists, reviews, shops, my copy, authors; the scan's owned flag; read and rate).
using Microsoft.AspNetCore.Mvc;

namespace SelritroApi.Routes
{
    public static class ComicRoutes
    {
        /// <summary>Users the viewer may see who own the comic and have not hidden it.</summary>
        static IEnumerable<User> Owners(Store store, Comic comic, User viewer) =>
            store.Data.Users.Where(u => u.Comic(comic.Id) is { Owned: true, Hidden: false } && store.Visible(u, viewer)).OrderBy(u => u.Nickname);

        /// <summary>Lists holding the comic: public ones and the viewer's own.</summary>
        static IEnumerable<UserList> Lists(Store store, Comic comic, User viewer) =>
            store.Data.Lists.Where(l => l.ComicIds.Contains(comic.Id) && (!l.IsPrivate || l.OwnerId == viewer.Id)).OrderBy(l => l.Title);

        /// <summary>Models/ComicDetail.cs.</summary>
        static object Detail(Store store, Comic comic, User user)
        {
            var edition = store.EditionById(comic.SeriesId)!;
            return new
            {
                id = comic.Id,
                idSeries = edition.Id,
                idSerie = edition.SerieId,
                seriesName = edition.Title,
                title = comic.Title,
                summary = comic.Summary ?? edition.Summary,
                seriesImage = edition.Image,
                publisher = Shapes.Publisher(store, edition.PublisherId),
                language = Shapes.Language(store, edition.LanguageId),
                listCount = Lists(store, comic, user).Count(),
                issueOwners = Api.Page(Owners(store, comic, user), 1, u => Shapes.UserData(store, u, user)),
                userStatus = Shapes.ComicUserStatus(store, user, comic),
                reviews = Shapes.ComicReviews(store, comic, user).Take(3).ToList(),
                image = comic.Image,
                pegi = comic.Pegi ?? edition.Pegi,
                // The bare number ("5"), which the app prefixes with '#'; null marks a one-shot (IsOneShot).
                issueNumber = edition.Closed && store.EditionComics(edition.Id).Count() == 1 ? null : comic.IssueNumber,
                myComic = user.Comic(comic.Id)?.Owned == true ? Shapes.MyComic(store, user, comic) : null,
                comingSoonInfo = comic.ReleaseDate > store.Today ? $"Out on {comic.ReleaseDate:d MMMM yyyy}" : null,
                url = Shapes.WebPath("comic", comic.Id, $"{edition.Title} {comic.IssueNumber}"),
                externalReviews = store.Data.ExternalReviews.Where(r => r.ComicId == comic.Id).Select(r => Shapes.ExternalReview(store, r)).ToList(),
                moreEditions = store.SerieEditions(edition.SerieId).Where(e => e.Id != edition.Id).Select(e => Shapes.Edition(store, e)).ToList(),
                otherEditionsCommentCount = Shapes.OtherEditionsCommentCount(store, edition, user),
                minPrice = comic.Offers.Select(o => o.Price).DefaultIfEmpty(0).Min(),
                gallery = store.Data.Gallery.Where(g => g.ComicId == comic.Id && store.UserById(g.UserId) is { } owner && store.Visible(owner, user))
                    .Select(g => Shapes.Dedication(store, g)).ToList(),
                rateStatistics = Shapes.RateStatistics(store.ComicRates(comic.Id)),
                serieRateStatistics = Shapes.SerieRateStatistics(store, edition.Id),
                authors = Shapes.Authors(store, new[] { comic }),
                barcodes = comic.Barcodes,
                pubDate = Api.PubDate(comic.ReleaseDate),
                publishingFormat = edition.Format
            };
        }

        /// <summary>Runs an action on an existing comic, under the store's lock; 404 otherwise.</summary>
        static IResult With(HttpContext http, Store store, int id, Func<User, Comic, IResult> action)
        {
            lock (store.Sync)
            {
                var comic = store.ComicById(id);
                return comic == null ? Api.NotFound($"Comic {id}") : action(http.Me(), comic);
            }
        }

        public static void Map(RouteGroupBuilder authorized)
        {
            #region Reads

            authorized.MapGet("/comic/{id:int}", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, comic) => Results.Json(Detail(store, comic, user))));

            authorized.MapGet("/comic/userstatus", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, comic) => Results.Json(Shapes.ComicUserStatus(store, user, comic))));

            authorized.MapGet("/comic/owners", (HttpContext http, Store store, int id, int page) =>
                With(http, store, id, (user, comic) => Results.Json(Api.Page(Owners(store, comic, user), page, u => Shapes.UserData(store, u, user)))));

            authorized.MapGet("/comic/lists", (HttpContext http, Store store, int id, int page) =>
                With(http, store, id, (user, comic) => Results.Json(Api.Page(Lists(store, comic, user), page, l => Shapes.ListBase(store, l, user)))));

            authorized.MapGet("/comic/reviews", (HttpContext http, Store store, int id, int page) =>
                With(http, store, id, (user, comic) => Results.Json(Api.Page(Shapes.ComicReviews(store, comic, user), page, r => r))));

            // → List<ComicOnSale>, cheapest first.
            authorized.MapGet("/comic/shops", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, comic) => Results.Json(comic.Offers.OrderBy(o => o.Price).Select(o => (Offer: o, Shop: store.ShopById(o.ShopId)))
                    .Select(x => new
                    {
                        shopAvatar = x.Shop?.Avatar,
                        shopName = x.Shop?.Name,
                        price = x.Offer.Price,
                        buyUrl = x.Offer.Url,
                        displayPrice = x.Offer.Price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " €"
                    }).ToList())));

            authorized.MapGet("/comic/mycomic", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, comic) => Results.Json(Shapes.MyComic(store, user, comic))));

            // → ObservableCollection<Author>: each author once with its works.
            authorized.MapGet("/comic/authors", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, comic) => Results.Json(Shapes.Authors(store, new[] { comic }))));

            #endregion

            #region Changes

            // owned/wanted come as True/False → bool.
            authorized.MapPost("/comic/owned", (HttpContext http, Store store, int id, bool owned) =>
                With(http, store, id, (user, comic) =>
                {
                    store.SetOwned(user, comic, owned);
                    return Results.Json(true);
                }));

            authorized.MapPost("/comic/wanted", (HttpContext http, Store store, int id, bool wanted) =>
                With(http, store, id, (user, comic) =>
                {
                    user.ComicEntry(comic.Id).Wanted = wanted;
                    return Results.Json(true);
                }));

            // A scan the user then marked owned: recorded on the copy when the barcode is the comic's.
            authorized.MapPost("/comic/scanned", (HttpContext http, Store store, int id, string? barcode) =>
                With(http, store, id, (user, comic) =>
                {
                    if (barcode == null || !comic.Barcodes.Contains(barcode.Trim()))
                    {
                        return Results.Json(false);
                    }
                    user.ComicEntry(comic.Id).Barcode = barcode.Trim();
                    return Results.Json(true);
                }));

            // ComicRead{ReadDate (Unix seconds, null: unknown), Rate} → true (the app only awaits it).
            authorized.MapPost("/comic/read", (HttpContext http, Store store, int id, ComicReadBody body) =>
                With(http, store, id, (user, comic) =>
                {
                    DateOnly? day = body.ReadDate is double seconds ? DateOnly.FromDateTime(DateTimeOffset.FromUnixTimeSeconds((long)seconds).UtcDateTime) : null;
                    store.SetRead(user, comic, day, body.Rate);
                    return Results.Json(true);
                }));

            authorized.MapPost("/comic/unread", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, comic) =>
                {
                    var entry = user.ComicEntry(comic.Id);
                    entry.Read = false;
                    entry.ReadDate = null;
                    return Results.Json(true);
                }));

            // JSON int 1–5 (0 clears the rate).
            authorized.MapPost("/comic/rate", (HttpContext http, Store store, int id, [FromBody] int rate) =>
                With(http, store, id, (user, comic) =>
                {
                    store.SetRate(user, comic, rate);
                    return Results.Json(true);
                }));

            // JSON string; null or blank removes the review.
            authorized.MapPost("/comic/review", async (HttpContext http, Store store, int id) =>
            {
                var review = await ReadJsonString(http);
                return With(http, store, id, (user, comic) =>
                {
                    var entry = user.ComicEntry(comic.Id);
                    entry.Review = string.IsNullOrWhiteSpace(review) ? null : review.Trim();
                    entry.ReviewedAt = entry.Review == null ? null : Store.Day(store.Today);
                    return Results.Json(true);
                });
            });

            // Place, grade, notes, signatures and visibility of the user's own copy → the saved MyComic.
            authorized.MapPost("/comic/mycomic", (HttpContext http, Store store, int id, MyComicBody body) =>
                With(http, store, id, (user, comic) =>
                {
                    var entry = user.Comic(comic.Id);
                    if (entry?.Owned != true)
                    {
                        return Api.Error(400, "comic_not_owned", "Only a comic in the collection has a copy to edit.");
                    }
                    entry.Place = string.IsNullOrWhiteSpace(body.Place) ? null : body.Place.Trim();
                    entry.Grade = body.Grade;
                    entry.Notes = string.IsNullOrWhiteSpace(body.Notes) ? null : body.Notes.Trim();
                    entry.Signatures = Math.Max(0, body.Signatures);
                    entry.Hidden = body.Hidden;
                    return Results.Json(Shapes.MyComic(store, user, comic));
                }));

            #endregion
        }

        /// <summary>A JSON string body, or null for "null" or no body (minimal APIs refuse a null [FromBody] string).</summary>
        public static async Task<string?> ReadJsonString(HttpContext http)
        {
            using var reader = new StreamReader(http.Request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : System.Text.Json.JsonSerializer.Deserialize<string?>(text);
        }
    }
}
