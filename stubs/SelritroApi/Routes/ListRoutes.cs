// Stand-in for the app's web API on this machine: user lists — the lists home and its categories, a list's
// detail, comics, likes and comments, creating a list, adding a comic, editing info and comics, deleting, and a
// user's created and favourite lists.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;

namespace SelritroApi.Routes
{
    public static class ListRoutes
    {
        /// <summary>The longest comment the app lets a user send (EditLargeTextViewModel.MaxLength).</summary>
        public const int MaxCommentLength = 1000;

        // CommonEnums.ListsCategory, with the names the categories show.
        static readonly (int Id, string Name, string Description)[] Categories =
        {
            (1100, "Popular this month", "The lists with most likes this month"),
            (1101, "Most popular", "The lists with most likes"),
            (1102, "New", "The latest lists"),
            (1103, "Reading guides", "Lists that tell you what to read and in which order"),
            (1104, "Crossovers", "The comics of a crossover"),
            (1105, "Friends", "Lists by the people you follow")
        };

        // CommonEnums.ListType.
        const int TypeCrossover = 2, TypeReadingGuide = 3;

        // CommonEnums.ListFilter.
        const int FilterOwned = 1, FilterWanted = 2, FilterRead = 3, FilterMissing = 4;

        #region Rules

        /// <summary>Public lists, and the viewer's own private ones; none by a user blocked either way.</summary>
        public static bool CanSee(Store store, UserList list, User viewer) =>
            list.OwnerId == viewer.Id
            || (!list.IsPrivate && store.UserById(list.OwnerId) is { } owner && !Blocked(store, owner, viewer));

        static bool Blocked(Store store, User a, User b) =>
            store.Data.Blocks.Any(x => (x.UserId == a.Id && x.BlockedId == b.Id) || (x.UserId == b.Id && x.BlockedId == a.Id));

        public static DateOnly Created(Store store, UserList list) => store.ParseDate(list.Created) ?? store.Today;

        /// <summary>The lists of one home category, as the viewer sees them, best first.</summary>
        static IEnumerable<UserList> InCategory(Store store, int category, User viewer)
        {
            var visible = store.Data.Lists.Where(l => !l.IsPrivate && CanSee(store, l, viewer));
            return category switch
            {
                1100 => visible.Where(l => Created(store, l) >= store.Today.AddDays(-30)).OrderByDescending(l => l.Likes.Count).ThenByDescending(l => Created(store, l)),
                1101 => visible.OrderByDescending(l => l.Likes.Count).ThenBy(l => l.Id),
                1102 => visible.OrderByDescending(l => Created(store, l)).ThenByDescending(l => l.Id),
                1103 => visible.Where(l => l.Type == TypeReadingGuide).OrderByDescending(l => l.Likes.Count),
                1104 => visible.Where(l => l.Type == TypeCrossover).OrderByDescending(l => l.Likes.Count),
                1105 => visible.Where(l => store.UserById(l.OwnerId) is { } owner && store.Follows(viewer, owner)).OrderByDescending(l => Created(store, l)),
                _ => Enumerable.Empty<UserList>()
            };
        }

        /// <summary>A list's comics that pass a ListFilter for the viewer, keeping the list's order.</summary>
        static IEnumerable<(Comic Comic, int Rank)> Issues(Store store, UserList list, User viewer, int filter) =>
            list.ComicIds.Select((id, i) => (Comic: store.ComicById(id), Rank: i + 1)).Where(x => x.Comic != null)
                .Select(x => (x.Comic!, x.Rank))
                .Where(x => filter switch
                {
                    FilterOwned => viewer.Comic(x.Item1.Id)?.Owned == true,
                    FilterWanted => viewer.Comic(x.Item1.Id)?.Wanted == true,
                    FilterRead => viewer.Comic(x.Item1.Id)?.Read == true,
                    FilterMissing => viewer.Comic(x.Item1.Id)?.Owned != true,
                    _ => true
                });

        static IEnumerable<ListComment> NewestComments(UserList list) => list.Comments.OrderByDescending(c => c.Id);

        public static double Unix(Store store, string? date) => Api.UnixSeconds(store.ParseDate(date) ?? store.Today);

        /// <summary>Models/Comment.cs.</summary>
        public static object Comment(Store store, int id, int userId, string text, string? date)
        {
            var author = store.UserById(userId);
            return new { id, userId, username = author?.Nickname, userAvatar = author?.Avatar, createdAt = Unix(store, date), text };
        }

        /// <summary>Models/ListCollectionItem.cs: a comic with its place in the list.</summary>
        static JsonObject Issue(Store store, Comic comic, int rank, User viewer)
        {
            var node = System.Text.Json.JsonSerializer.SerializeToNode(Shapes.ComicItem(store, comic, viewer))!.AsObject();
            node["rank"] = rank;
            return node;
        }

        /// <summary>Models/ListDetail.cs.</summary>
        static JsonObject Detail(Store store, UserList list, User viewer)
        {
            var node = System.Text.Json.JsonSerializer.SerializeToNode(Shapes.ListBase(store, list, viewer))!.AsObject();
            var comics = list.ComicIds.Select(viewer.Comic).ToList();
            node["description"] = list.Description;
            node["comicsIHave"] = comics.Count(c => c?.Owned == true);
            node["comicsIWant"] = comics.Count(c => c?.Wanted == true);
            node["comments"] = System.Text.Json.JsonSerializer.SerializeToNode(NewestComments(list).Take(3).Select(c => Comment(store, c.Id, c.UserId, c.Text, c.Date)).ToList());
            node["moreComments"] = list.Comments.Count > 3;
            node["isRanked"] = list.IsRanked;
            node["creationDate"] = Api.DateTime(Created(store, list));
            node["alsoLikeThisList"] = System.Text.Json.JsonSerializer.SerializeToNode(Api.Page(Likers(store, list), 1, u => Shapes.UserData(store, u, viewer)));
            node["url"] = Shapes.WebPath("list", list.Id, list.Title);
            return node;
        }

        static IEnumerable<User> Likers(Store store, UserList list) =>
            list.Likes.Select(store.UserById).Where(u => u != null).Select(u => u!);

        /// <summary>Models/UserList.cs: one of the viewer's lists to add a comic to.</summary>
        static object OwnList(Store store, UserList list)
        {
            var first = list.ComicIds.Select(store.ComicById).FirstOrDefault(c => c != null);
            return new
            {
                id = list.Id,
                title = list.Title,
                isPrivate = list.IsPrivate,
                type = list.Type,
                cover = first?.Image,
                pegi = first == null ? 0 : first.Pegi ?? store.EditionById(first.SeriesId)?.Pegi ?? 0
            };
        }

        /// <summary>Runs an action on a list the viewer may see, under the store's lock; 404 otherwise.</summary>
        static IResult With(HttpContext http, Store store, int id, Func<User, UserList, IResult> action)
        {
            lock (store.Sync)
            {
                var list = store.Data.Lists.FirstOrDefault(l => l.Id == id);
                var user = http.Me();
                return list == null || !CanSee(store, list, user) ? Api.NotFound($"List {id}") : action(user, list);
            }
        }

        /// <summary>As With, for changes only the list's creator may make (403 for others).</summary>
        static IResult WithOwn(HttpContext http, Store store, int id, Func<User, UserList, IResult> action) =>
            With(http, store, id, (user, list) => list.OwnerId != user.Id
                ? Api.Error(StatusCodes.Status403Forbidden, "not_owner", "Only the list's creator may change it.")
                : action(user, list));

        static IResult WithUser(HttpContext http, Store store, int id, Func<User, User, IResult> action)
        {
            lock (store.Sync)
            {
                var owner = store.UserById(id);
                return owner == null ? Api.NotFound($"User {id}") : action(http.Me(), owner);
            }
        }

        static bool BlankTitle(string? title) => string.IsNullOrWhiteSpace(title) || title.Trim().Length > 100;

        #endregion

        public static void Map(RouteGroupBuilder authorized)
        {
            #region Browse

            // → ListsSummary: the category chips, and the first category's first page as the feed.
            authorized.MapGet("/userlists", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var feed = Categories[0];
                    return Results.Json(new
                    {
                        categories = Categories.Select(c => new { id = c.Id, name = c.Name, description = c.Description }),
                        content = new[]
                        {
                            new
                            {
                                id = feed.Id, name = feed.Name, description = feed.Description,
                                lists = Api.Page(InCategory(store, feed.Id, user), 1, l => Shapes.ListBase(store, l, user))
                            }
                        }
                    });
                }
            });

            authorized.MapGet("/userlists/category", (HttpContext http, Store store, int catid, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return Categories.Any(c => c.Id == catid)
                        ? Results.Json(Api.Page(InCategory(store, catid, user), page, l => Shapes.ListBase(store, l, user)))
                        : Api.NotFound($"List category {catid}");
                }
            });

            authorized.MapGet("/list/{id:int}", (HttpContext http, Store store, int id, int? filter) =>
                With(http, store, id, (user, list) => Results.Json(Detail(store, list, user))));

            authorized.MapGet("/list/issues", (HttpContext http, Store store, int id, int? filter, int page) =>
                With(http, store, id, (user, list) => Results.Json(Api.Page(Issues(store, list, user, filter ?? 0), page, x => Issue(store, x.Comic, x.Rank, user)))));

            authorized.MapGet("/list/alsoliked", (HttpContext http, Store store, int id, int page) =>
                With(http, store, id, (user, list) => Results.Json(Api.Page(Likers(store, list), page, u => Shapes.UserData(store, u, user)))));

            authorized.MapGet("/list/comments", (HttpContext http, Store store, int id, int page) =>
                With(http, store, id, (user, list) => Results.Json(Api.Page(NewestComments(list), page, c => Comment(store, c.Id, c.UserId, c.Text, c.Date)))));

            authorized.MapGet("/list/usercreated", (HttpContext http, Store store, int id, int page) =>
                WithUser(http, store, id, (user, owner) => Results.Json(Api.Page(
                    store.Data.Lists.Where(l => l.OwnerId == owner.Id && CanSee(store, l, user)).OrderByDescending(l => Created(store, l)).ThenByDescending(l => l.Id),
                    page, l => Shapes.ListBase(store, l, user)))));

            authorized.MapGet("/list/userfavorite", (HttpContext http, Store store, int id, int page) =>
                WithUser(http, store, id, (user, owner) => Results.Json(Api.Page(
                    store.Data.Lists.Where(l => l.Likes.Contains(owner.Id) && CanSee(store, l, user)).OrderBy(l => l.Title),
                    page, l => Shapes.ListBase(store, l, user)))));

            // The viewer's own lists, last changed first (adding a comic from the comic page).
            authorized.MapGet("/user/lists/lastupdated", (HttpContext http, Store store, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return Results.Json(Api.Page(
                        store.Data.Lists.Where(l => l.OwnerId == user.Id).OrderByDescending(l => l.Updated).ThenByDescending(l => l.Id),
                        page, l => OwnList(store, l)));
                }
            });

            #endregion

            #region Likes and comments

            // Toggles the viewer's like; true when it changed.
            authorized.MapPost("/list/like", (HttpContext http, Store store, int id) =>
                With(http, store, id, (user, list) =>
                {
                    if (!list.Likes.Remove(user.Id))
                    {
                        list.Likes.Add(user.Id);
                    }
                    return Results.Json(true);
                }));

            // → the new comment's id; a blank text or one over 1000 characters is refused.
            authorized.MapPost("/list/comment", (HttpContext http, Store store, int id, [FromBody] CommentBody? body) =>
                With(http, store, id, (user, list) =>
                {
                    var text = body?.Text?.Trim();
                    if (string.IsNullOrEmpty(text) || text.Length > MaxCommentLength)
                    {
                        return Api.Error(StatusCodes.Status400BadRequest, "invalid_comment", $"A comment has 1 to {MaxCommentLength} characters.");
                    }
                    var comment = new ListComment
                    {
                        Id = store.Data.Lists.SelectMany(l => l.Comments).Select(c => c.Id).DefaultIfEmpty(0).Max() + 1,
                        UserId = user.Id,
                        Text = text,
                        Date = Store.Day(store.Today)
                    };
                    list.Comments.Add(comment);
                    return Results.Json(comment.Id);
                }));

            #endregion

            #region Create, add, edit, delete

            // → ApiResult<int?>: the new list's id; "list_invalid_title" for a blank title.
            authorized.MapPost("/list/create", (HttpContext http, Store store, [FromBody] NewListBody body) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    if (BlankTitle(body.Title))
                    {
                        return Api.Refused("list_invalid_title", "A list needs a title of up to 100 characters.");
                    }
                    var list = new UserList
                    {
                        Id = store.Data.Lists.Select(l => l.Id).DefaultIfEmpty(0).Max() + 1,
                        Title = body.Title!.Trim(),
                        Type = body.Type,
                        OwnerId = user.Id,
                        IsPrivate = body.IsPrivate,
                        IsRanked = body.IsRanked,
                        ComicIds = (body.Comics ?? Array.Empty<int>()).Where(c => store.ComicById(c) != null).Distinct().ToList(),
                        Created = Store.Day(store.Today),
                        Updated = DateTime.UtcNow
                    };
                    store.Data.Lists.Add(list);
                    return Api.Success(list.Id);
                }
            });

            // false when the comic is already in the list.
            authorized.MapPost("/list/addcomic", (HttpContext http, Store store, int id, int comicid) =>
                WithOwn(http, store, id, (user, list) =>
                {
                    if (store.ComicById(comicid) == null)
                    {
                        return Api.NotFound($"Comic {comicid}");
                    }
                    if (list.ComicIds.Contains(comicid))
                    {
                        return Results.Json(false);
                    }
                    list.ComicIds.Add(comicid);
                    list.Updated = DateTime.UtcNow;
                    return Results.Json(true);
                }));

            // → the list's id.
            authorized.MapPost("/list/updateinfo", (HttpContext http, Store store, [FromBody] UpdatedListBody body) =>
                WithOwn(http, store, body.Id, (user, list) =>
                {
                    if (BlankTitle(body.Title))
                    {
                        return Api.Error(StatusCodes.Status400BadRequest, "list_invalid_title", "A list needs a title of up to 100 characters.");
                    }
                    list.Title = body.Title!.Trim();
                    list.Description = body.Description;
                    list.Type = body.Type;
                    list.IsPrivate = body.IsPrivate;
                    list.IsRanked = body.IsRanked;
                    list.Updated = DateTime.UtcNow;
                    return Results.Json(list.Id);
                }));

            // The editor loaded the first `pages` pages of the list and posts them in their new order, without the ones
            // it removed; the comics after those pages stay as they were. → the list's id.
            authorized.MapPost("/list/updatecomics", (HttpContext http, Store store, int id, int pages, [FromBody] List<ListIssueBody>? body) =>
                WithOwn(http, store, id, (user, list) =>
                {
                    var loaded = list.ComicIds.Take(Math.Max(1, pages) * Api.PageSize).ToList();
                    var kept = (body ?? new()).Select(c => c.Id).Where(loaded.Contains).Distinct().ToList();
                    if (kept.Count == 0 && list.ComicIds.Count == loaded.Count)
                    {
                        return Api.Error(StatusCodes.Status400BadRequest, "list_has_no_comics", "A list keeps at least one comic.");
                    }
                    list.ComicIds = kept.Concat(list.ComicIds.Skip(loaded.Count)).ToList();
                    list.Updated = DateTime.UtcNow;
                    return Results.Json(list.Id);
                }));

            authorized.MapPost("/list/delete", (HttpContext http, Store store, int id) =>
                WithOwn(http, store, id, (user, list) => Results.Json(store.Data.Lists.Remove(list))));

            #endregion
        }

        /// <summary>Models/CommentBase.cs.</summary>
        public class CommentBody
        {
            public string? Text { get; set; }
        }

        /// <summary>Models/NewUserList.cs.</summary>
        public class NewListBody
        {
            public string? Title { get; set; }
            public int Type { get; set; }
            public bool IsPrivate { get; set; }
            public bool IsRanked { get; set; }
            public int[]? Comics { get; set; }
        }

        /// <summary>Models/UpdatedUserList.cs.</summary>
        public class UpdatedListBody
        {
            public int Id { get; set; }
            public string? Title { get; set; }
            public string? Description { get; set; }
            public int Type { get; set; }
            public bool IsPrivate { get; set; }
            public bool IsRanked { get; set; }
        }

        /// <summary>The id of a posted ListCollectionItem (the rest is the server's own).</summary>
        public class ListIssueBody
        {
            public int Id { get; set; }
        }
    }
}
