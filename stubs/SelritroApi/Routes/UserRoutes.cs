// Stand-in for the app's web API on this machine: profiles and the social graph — a user's profile and
// collection summary, follow / unfollow, follow requests to private profiles, block / unblock, following and
// followers, blocked users, and another user's collection and its comics.
namespace SelritroApi.Routes
{
    public static class UserRoutes
    {
        // Models/UserDetail.cs userRelation: 0 visible, 1 hidden (private), 2 follow request pending, 3 the viewer
        // blocked the user, 4 the user blocked the viewer.
        const int RelationVisible = 0, RelationHidden = 1, RelationPending = 2, RelationBlocked = 3, RelationAmBlocked = 4;

        // Models/Enums/MySeriesItemStatus.cs.
        const int StatusCompleted = 0, StatusUpToDate = 1, StatusToComplete = 2, StatusNotComplete = 3;

        // Models/Enums CollectionComics (mode of /user/collection/comics).
        const int ModeOwned = 1, ModeMissing = 2;

        /// <summary>Comics per strip of the profile's summary (UserProfileViewModel.ITEM_COUNT).</summary>
        const int StripSize = 30;

        #region Rules

        public static bool HasBlocked(Store store, User blocker, User blocked) =>
            store.Data.Blocks.Any(b => b.UserId == blocker.Id && b.BlockedId == blocked.Id);

        static Follow? FollowOf(Store store, User follower, User followed) =>
            store.Data.Follows.FirstOrDefault(f => f.FollowerId == follower.Id && f.FollowedId == followed.Id);

        public static int Relation(Store store, User user, User viewer)
        {
            if (user.Id == viewer.Id) return RelationVisible;
            if (HasBlocked(store, viewer, user)) return RelationBlocked;
            if (HasBlocked(store, user, viewer)) return RelationAmBlocked;
            if (!user.Settings.PrivacyPrivateProfile || store.Follows(viewer, user)) return RelationVisible;
            return FollowOf(store, viewer, user) != null ? RelationPending : RelationHidden;
        }

        static IEnumerable<User> Following(Store store, User user) =>
            store.Data.Follows.Where(f => f.FollowerId == user.Id && f.Accepted).Select(f => store.UserById(f.FollowedId)).Where(u => u != null).Select(u => u!);

        static IEnumerable<User> Followers(Store store, User user) =>
            store.Data.Follows.Where(f => f.FollowedId == user.Id && f.Accepted).Select(f => store.UserById(f.FollowerId)).Where(u => u != null).Select(u => u!);

        static IEnumerable<Comic> Owned(Store store, User user) =>
            store.Data.Comics.Where(c => user.Comic(c.Id) is { Owned: true, Hidden: false } && user.Edition(c.SeriesId)?.Hidden != true)
                .OrderByDescending(c => c.ReleaseDate).ThenBy(c => c.Id);

        static IEnumerable<Comic> Wanted(Store store, User user) =>
            store.Data.Comics.Where(c => user.Comic(c.Id)?.Wanted == true).OrderBy(c => c.ReleaseDate).ThenBy(c => c.Id);

        /// <summary>The editions a user has issues of and does not hide, by title.</summary>
        static IEnumerable<Edition> Library(Store store, User user) =>
            store.Data.Series.Where(e => store.OwnedIn(user, e.Id) > 0 && user.Edition(e.Id)?.Hidden != true).OrderBy(e => e.Title).ThenBy(e => e.Id);

        static int Status(Store store, User user, Edition edition)
        {
            var comics = store.EditionComics(edition.Id).ToList();
            var owned = comics.Count(c => user.Comic(c.Id)?.Owned == true);
            if (owned == comics.Count) return edition.Closed ? StatusCompleted : StatusUpToDate;
            if (owned >= comics.Count(c => c.ReleaseDate <= store.Today)) return StatusUpToDate;
            return user.Edition(edition.Id)?.Collecting != false ? StatusToComplete : StatusNotComplete;
        }

        #endregion

        #region Shapes

        /// <summary>Models/UserDetail.cs.</summary>
        static object Detail(Store store, User user, User viewer) => new
        {
            id = user.Id,
            url = Shapes.WebPath("user", user.Id, user.Nickname),
            bio = user.Bio,
            comicsCount = Owned(store, user).Count(),
            collectionsCount = Library(store, user).Count(),
            wantedCount = Wanted(store, user).Count(),
            followingCount = Following(store, user).Count(),
            following = store.Follows(viewer, user),
            name = user.Name,
            nickname = user.Nickname,
            isUnlimited = user.IsUnlimited,
            avatar = user.Avatar,
            isPrivate = user.Settings.PrivacyPrivateProfile,
            userRelation = Relation(store, user, viewer)
        };

        static object Strip(int id, string name, IEnumerable<object> items, string emptyMessage, string? description = null)
        {
            var list = items.ToList();
            return new
            {
                id,
                name,
                description,
                items = list.Take(StripSize).ToList(),
                morePages = list.Count > StripSize,
                emptyMessage = list.Count == 0 ? emptyMessage : null
            };
        }

        /// <summary>A user's list as a profile strip item: rateAvg carries its type, issuesCount its comics.</summary>
        static object ListItem(Store store, UserList list) => new
        {
            id = list.Id,
            title = list.Title,
            typeId = 7,
            image = list.ComicIds.Select(store.ComicById).FirstOrDefault(c => c != null)?.Image,
            rateAvg = (double)list.Type,
            issuesCount = list.ComicIds.Count
        };

        /// <summary>Models/MySeriesItem.cs.</summary>
        static object SeriesItem(Store store, User user, Edition edition) => new
        {
            id = edition.Id,
            typeId = 0,
            image = edition.Image,
            title = edition.Title,
            ownedCount = store.OwnedIn(user, edition.Id),
            issuesCount = store.EditionComics(edition.Id).Count(),
            status = Status(store, user, edition),
            pegi = edition.Pegi
        };

        #endregion

        /// <summary>Runs an action on an existing user, under the store's lock; 404 otherwise.</summary>
        static IResult With(HttpContext http, Store store, int id, Func<User, User, IResult> action)
        {
            lock (store.Sync)
            {
                var user = store.UserById(id);
                return user == null ? Api.NotFound($"User {id}") : action(http.Me(), user);
            }
        }

        /// <summary>As With, for what only viewers who may see the user's profile may read (403 otherwise).</summary>
        static IResult WithVisible(HttpContext http, Store store, int id, Func<User, User, IResult> action) =>
            With(http, store, id, (viewer, user) => store.Visible(user, viewer)
                ? action(viewer, user)
                : Api.Error(StatusCodes.Status403Forbidden, "private_profile", "This profile is private."));

        public static void Map(RouteGroupBuilder authorized)
        {
            #region Profile

            authorized.MapGet("/user/{id:int}", (HttpContext http, Store store, int id) =>
                With(http, store, id, (viewer, user) => Results.Json(Detail(store, user, viewer))));

            // → ObservableCollection<CollectionHeader>: library, wishlist, dedications and lists strips.
            authorized.MapGet("/user/collectionsummary", (HttpContext http, Store store, int id) =>
                WithVisible(http, store, id, (viewer, user) => Results.Json(new[]
                {
                    Strip(500, "Library", Owned(store, user).Select(c => (object)Shapes.ComicItem(store, c, viewer)), $"{user.Nickname} has no comics yet"),
                    Strip(501, "Wanted", Wanted(store, user).Select(c => (object)Shapes.ComicItem(store, c, viewer)), $"{user.Nickname} wants no comics yet"),
                    Strip(300, "Dedications", GalleryRoutes.Photos(store, user).Select(g => GalleryRoutes.Item(store, g)), $"{user.Nickname} has no dedications yet"),
                    Strip(600, "Lists", store.Data.Lists.Where(l => l.OwnerId == user.Id && ListRoutes.CanSee(store, l, viewer)).OrderByDescending(l => ListRoutes.Created(store, l))
                        .Select(l => ListItem(store, l)), $"{user.Nickname} has no lists yet",
                        store.Data.Lists.Count(l => l.Likes.Contains(user.Id) && ListRoutes.CanSee(store, l, viewer)).ToString())
                })));

            authorized.MapGet("/user/collection", (HttpContext http, Store store, int id, int page) =>
                WithVisible(http, store, id, (viewer, user) => Results.Json(Api.Page(Library(store, user), page, e => SeriesItem(store, user, e)))));

            // The user's issues of one edition: all, owned or missing (flags are the user's).
            authorized.MapGet("/user/collection/comics", (HttpContext http, Store store, int id, int seriesId, int mode, int page) =>
                WithVisible(http, store, id, (viewer, user) => Results.Json(Api.Page(
                    store.EditionComics(seriesId).Where(c => mode switch
                    {
                        ModeOwned => user.Comic(c.Id)?.Owned == true,
                        ModeMissing => user.Comic(c.Id)?.Owned != true,
                        _ => true
                    }),
                    page, c => Shapes.ComicItem(store, c, user)))));

            #endregion

            #region Following

            authorized.MapGet("/user/following", (HttpContext http, Store store, int id, int page) =>
                WithVisible(http, store, id, (viewer, user) => Results.Json(Api.Page(Following(store, user), page, u => Shapes.UserData(store, u, viewer)))));

            authorized.MapGet("/user/followers", (HttpContext http, Store store, int id, int page) =>
                WithVisible(http, store, id, (viewer, user) => Results.Json(Api.Page(Followers(store, user), page, u => Shapes.UserData(store, u, viewer)))));

            authorized.MapGet("/user/followrequests", (HttpContext http, Store store, int page) =>
            {
                lock (store.Sync)
                {
                    var me = http.Me();
                    var requests = store.Data.Follows.Where(f => f.FollowedId == me.Id && !f.Accepted).Select(f => store.UserById(f.FollowerId)).Where(u => u != null);
                    return Results.Json(Api.Page(requests, page, u => Shapes.UserData(store, u!, me)));
                }
            });

            authorized.MapGet("/user/followrequests/count", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var me = http.Me();
                    return Results.Json(store.Data.Follows.Count(f => f.FollowedId == me.Id && !f.Accepted));
                }
            });

            // follow=True follows a public profile at once and asks a private one; follow=False unfollows or withdraws
            // the request.
            authorized.MapPost("/user/follow", (HttpContext http, Store store, int id, bool follow) =>
                With(http, store, id, (me, user) =>
                {
                    var existing = FollowOf(store, me, user);
                    if (!follow)
                    {
                        return Results.Json(existing != null && store.Data.Follows.Remove(existing));
                    }
                    if (user.Id == me.Id || HasBlocked(store, me, user) || HasBlocked(store, user, me))
                    {
                        return Api.Error(StatusCodes.Status403Forbidden, "cannot_follow", "This user cannot be followed.");
                    }
                    if (existing == null)
                    {
                        store.Data.Follows.Add(new Follow { FollowerId = me.Id, FollowedId = user.Id, Accepted = !user.Settings.PrivacyPrivateProfile });
                    }
                    return Results.Json(true);
                }));

            authorized.MapPost("/user/followrequests/accept", (HttpContext http, Store store, int id) =>
                With(http, store, id, (me, user) =>
                {
                    var request = FollowOf(store, user, me);
                    if (request == null || request.Accepted)
                    {
                        return Results.Json(false);
                    }
                    request.Accepted = true;
                    return Results.Json(true);
                }));

            authorized.MapPost("/user/followrequests/reject", (HttpContext http, Store store, int id) =>
                With(http, store, id, (me, user) =>
                {
                    var request = FollowOf(store, user, me);
                    return Results.Json(request is { Accepted: false } && store.Data.Follows.Remove(request));
                }));

            #endregion

            #region Blocking

            // Blocking ends following both ways, and any request between the two.
            authorized.MapPost("/user/block", (HttpContext http, Store store, int id) =>
                With(http, store, id, (me, user) =>
                {
                    if (user.Id == me.Id)
                    {
                        return Api.Error(StatusCodes.Status400BadRequest, "cannot_block", "You cannot block yourself.");
                    }
                    if (!HasBlocked(store, me, user))
                    {
                        store.Data.Blocks.Add(new Block { UserId = me.Id, BlockedId = user.Id });
                    }
                    store.Data.Follows.RemoveAll(f => (f.FollowerId == me.Id && f.FollowedId == user.Id) || (f.FollowerId == user.Id && f.FollowedId == me.Id));
                    return Results.Json(true);
                }));

            authorized.MapPost("/user/unblock", (HttpContext http, Store store, int id) =>
                With(http, store, id, (me, user) => Results.Json(store.Data.Blocks.RemoveAll(b => b.UserId == me.Id && b.BlockedId == user.Id) > 0)));

            // → IEnumerableWithCount<UserBlocked>.
            authorized.MapGet("/user/blockedusers", (HttpContext http, Store store, int page) =>
            {
                lock (store.Sync)
                {
                    var me = http.Me();
                    var blocked = store.Data.Blocks.Where(b => b.UserId == me.Id).Select(b => store.UserById(b.BlockedId)).Where(u => u != null);
                    return Results.Json(Api.Page(blocked, page, u => new { id = u!.Id, nickname = u.Nickname, avatar = u.Avatar, name = u.Name }));
                }
            });

            #endregion
        }
    }
}
