// Stand-in for the app's web API on this machine: the activity feed, made from what the viewer and the users
// they follow did in the store — lists created, dedications added, comics read (one item per user and month) — with
// each item's detail, its comics and its comments.
using Microsoft.AspNetCore.Mvc;

namespace SelritroApi.Routes
{
    public static class ActivityRoutes
    {
        // Models/Activity.cs typeId (CommonEnums.ActivityType).
        const int TypeGallery = 2, TypeCreateList = 4, TypeComicRead = 6;

        /// <summary>Activity ids, handed out as items are first seen and stable while the server runs.</summary>
        static readonly Dictionary<string, int> Ids = new();

        /// <summary>One thing a user did: what it is about and when.</summary>
        record Item(string Key, int Type, User User, DateOnly Date, List<object> Content, int? GroupId);

        static int IdOf(string key)
        {
            if (!Ids.TryGetValue(key, out var id))
            {
                id = Ids.Count + 1;
                Ids[key] = id;
            }
            return id;
        }

        /// <summary>Everything a user did that the feed shows.</summary>
        static IEnumerable<Item> Done(Store store, User user, User viewer)
        {
            foreach (var list in store.Data.Lists.Where(l => l.OwnerId == user.Id && !l.IsPrivate))
            {
                var cover = list.ComicIds.Select(store.ComicById).FirstOrDefault(c => c != null);
                yield return new Item($"list:{list.Id}", TypeCreateList, user, ListRoutes.Created(store, list),
                    new List<object> { new { id = list.Id, title = list.Title, typeId = 7, image = cover?.Image, issuesCount = list.ComicIds.Count, pegi = cover?.Pegi ?? 0 } }, null);
            }
            foreach (var photo in GalleryRoutes.Photos(store, user))
            {
                yield return new Item($"gallery:{photo.Id}", TypeGallery, user, GalleryRoutes.Date(store, photo), new List<object> { GalleryRoutes.Item(store, photo) }, null);
            }
            var reads = user.Comics.Where(c => c.Read && store.ParseDate(c.ReadDate) != null && store.ComicById(c.ComicId) != null)
                .Select(c => (Comic: store.ComicById(c.ComicId)!, Day: store.ParseDate(c.ReadDate)!.Value))
                .GroupBy(x => x.Day.Year * 100 + x.Day.Month);
            foreach (var month in reads)
            {
                var comics = month.OrderByDescending(x => x.Day).ThenBy(x => x.Comic.Id).ToList();
                yield return new Item($"read:{user.Id}:{month.Key}", TypeComicRead, user, comics[0].Day,
                    comics.Select(x => (object)Shapes.ComicItem(store, x.Comic, viewer)).ToList(), month.Key);
            }
        }

        /// <summary>The viewer's feed: their own activity and that of the users they follow, newest first.</summary>
        static List<Item> Feed(Store store, User viewer) =>
            store.Data.Users.Where(u => u.Id == viewer.Id || (store.Follows(viewer, u) && store.Visible(u, viewer)))
                .SelectMany(u => Done(store, u, viewer))
                .OrderByDescending(i => i.Date).ThenByDescending(i => i.Key, StringComparer.Ordinal).ToList();

        static IEnumerable<ActivityComment> Comments(Store store, Item item) =>
            store.Data.ActivityComments.Where(c => c.Key == item.Key).OrderByDescending(c => c.Id);

        /// <summary>Models/Activity.cs: the first page of its comics and its newest comments.</summary>
        static object Shape(Store store, Item item, User viewer, int comments)
        {
            var (content, morePages) = Api.Slice(item.Content, 1);
            var all = Comments(store, item).ToList();
            return new
            {
                typeId = item.Type,
                id = IdOf(item.Key),
                user = Shapes.UserData(store, item.User, viewer),
                date = Api.UnixSeconds(item.Date),
                content,
                comments = all.Take(comments).Select(c => ListRoutes.Comment(store, c.Id, c.UserId, c.Text, c.Date)).ToList(),
                commentsCount = all.Count,
                url = $"/activity/{IdOf(item.Key)}",
                morePages,
                comicCount = item.Content.Count,
                groupId = item.GroupId
            };
        }

        /// <summary>Runs an action on a feed item of the viewer, under the store's lock; 404 otherwise.</summary>
        static IResult With(HttpContext http, Store store, int id, Func<User, Item, IResult> action)
        {
            lock (store.Sync)
            {
                var viewer = http.Me();
                var item = Feed(store, viewer).FirstOrDefault(i => IdOf(i.Key) == id);
                return item == null ? Api.NotFound($"Activity {id}") : action(viewer, item);
            }
        }

        public static void Map(RouteGroupBuilder authorized)
        {
            authorized.MapGet("/notifications/activity/all", (HttpContext http, Store store, int page) =>
            {
                lock (store.Sync)
                {
                    var viewer = http.Me();
                    return Results.Json(Api.Page(Feed(store, viewer), page, i => Shape(store, i, viewer, 2)));
                }
            });

            authorized.MapGet("/notifications/activity", (HttpContext http, Store store, int id) =>
                With(http, store, id, (viewer, item) => Results.Json(Shape(store, item, viewer, int.MaxValue))));

            authorized.MapGet("/notifications/activity/issues", (HttpContext http, Store store, int id, int page) =>
                With(http, store, id, (viewer, item) => Results.Json(Api.Page(item.Content, page, c => c))));

            // → the new comment's id; a blank text or one over 1000 characters is refused.
            authorized.MapPost("/notifications/activity/comment", (HttpContext http, Store store, int id, [FromBody] ListRoutes.CommentBody? body) =>
                With(http, store, id, (viewer, item) =>
                {
                    var text = body?.Text?.Trim();
                    if (string.IsNullOrEmpty(text) || text.Length > ListRoutes.MaxCommentLength)
                    {
                        return Api.Error(StatusCodes.Status400BadRequest, "invalid_comment", $"A comment has 1 to {ListRoutes.MaxCommentLength} characters.");
                    }
                    var comment = new ActivityComment
                    {
                        Id = store.Data.ActivityComments.Select(c => c.Id).DefaultIfEmpty(0).Max() + 1,
                        Key = item.Key,
                        UserId = viewer.Id,
                        Text = text,
                        Date = Store.Day(store.Today)
                    };
                    store.Data.ActivityComments.Add(comment);
                    return Results.Json(comment.Id);
                }));
        }
    }
}
