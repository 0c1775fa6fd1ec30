// Stand-in for the app's web API on this machine: the home page (GET /discover → Models/Discovery.cs), its
// comic groups computed from the store for the signed-in user, a group's full list (/discover/list), the
// reading-list widget (/mycollection/readinglist/discover and /next) and the verify-e-mail card.
namespace SelritroApi.Routes
{
    public static class DiscoverRoutes
    {
        /// <summary>Comics shown in a group before "see more" (CollectionHeader.morePages).</summary>
        public const int GroupSize = 10;

        /// <summary>
        /// One Discover group: its CollectionHeader id (also the catid of /discover/list), how it shows, and the
        /// full ordered list of its comics for a user.
        /// </summary>
        public record Group(int Id, string Name, string? Description, bool ShowRate, bool ShowAddButton, string EmptyMessage,
            HighlightContentDto? Highlight, Func<Store, User, IEnumerable<Comic>> Comics);

        /// <summary>
        /// 5000 is WebApiId.AllMyNews (NavigationService opens it as the MyNews list) and 5001 WebApiId.AllWanted.
        /// The others use 5101+, clear of WebApiId's values. The groups DiscoverTemplateSelector draws with its own
        /// templates (WebApiId 7000–7003) are added by /discover itself: see SpecialGroups.
        /// </summary>
        public static readonly IReadOnlyList<Group> Groups = new List<Group>
        {
            new(5000, "My news", "New issues of the series you collect", true, true, "No news in your collections yet.", null,
                (store, user) => MyNews(store, user)),
            new(5001, "Your wishlist", "Comics you want", true, true, "Your wishlist is empty.", null,
                (store, user) => store.Data.Comics.Where(c => user.Comic(c.Id)?.Wanted == true).OrderByDescending(c => c.ReleaseDate).ThenBy(c => c.Id)),
            new(5101, "Latest releases", "Out in the last 30 days", true, true, "No releases in the last 30 days.", null,
                (store, user) => store.Data.Comics.Where(c => c.ReleaseDate <= store.Today && c.ReleaseDate > store.Today.AddDays(-30))
                    .OrderByDescending(c => c.ReleaseDate).ThenBy(c => c.Id)),
            new(5102, "Most owned", "The comics most readers have", true, true, "Nobody owns a comic yet.",
                // The app builds a Uri from this Image as it is, so it must be absolute.
                new HighlightContentDto("https://img.comicshelf.example/discover/most-owned.jpg", "#2E3A59", 0),
                (store, user) => store.Data.Comics.Select(c => (Comic: c, Owners: store.OwnerCount(c.Id))).Where(x => x.Owners > 0)
                    .OrderByDescending(x => x.Owners).ThenByDescending(x => x.Comic.ReleaseDate).ThenBy(x => x.Comic.Id).Select(x => x.Comic)),
            new(5103, "Coming soon", "Due in the next weeks", false, true, "Nothing announced yet.", null,
                (store, user) => store.Data.Comics.Where(c => c.ReleaseDate > store.Today).OrderBy(c => c.ReleaseDate).ThenBy(c => c.Id))
        };

        /// <summary>
        /// Issues from the last 90 days or the next 30 of the editions the user owns something of, that the user
        /// does not own yet; newest first.
        /// </summary>
        public static IEnumerable<Comic> MyNews(Store store, User user)
        {
            var collected = user.Comics.Where(uc => uc.Owned).Select(uc => store.ComicById(uc.ComicId)?.SeriesId).Where(id => id.HasValue).ToHashSet();
            return store.Data.Comics
                .Where(c => collected.Contains(c.SeriesId) && user.Comic(c.Id)?.Owned != true)
                .Where(c => c.ReleaseDate > store.Today.AddDays(-90) && c.ReleaseDate <= store.Today.AddDays(30))
                .OrderByDescending(c => c.ReleaseDate).ThenBy(c => c.Id);
        }

        // WebApiId values DiscoverTemplateSelector gives their own templates.
        const int HighlightedBanner = 7000, FiftyPercentOffComic = 7001, CurrentReadingList = 7002, VerifyEmailInformation = 7003;

        /// <summary>
        /// The groups drawn by their own templates: the verify-e-mail card while the e-mail is not verified (the
        /// card prints the header's name, the address), the banner (drawn from bannerTop), the reading-list widget
        /// while the user has a reading list (its items: the next comic of each edition) and the box widget
        /// (drawn from boxStatus, the user's box in BoxRoutes) while the bag shop is on. Position: the index in Groups each follows (-1: first).
        /// </summary>
        static IEnumerable<(int Position, CollectionHeaderDto Header)> SpecialGroups(Store store, User user)
        {
            if (!user.EmailVerified)
            {
                yield return (-1, new CollectionHeaderDto { Id = VerifyEmailInformation, Name = user.Email });
            }
            if (store.Data.BannerTop != null)
            {
                yield return (-1, new CollectionHeaderDto { Id = HighlightedBanner, Name = store.Data.BannerTop.Title });
            }
            if (user.ReadingList.Count > 0)
            {
                yield return (0, new CollectionHeaderDto
                {
                    Id = CurrentReadingList,
                    Name = "Your reading list",
                    ShowTitle = true,
                    Items = store.NextToRead(user).Select(c => ReadingListItem(store, c, user)).ToList(),
                    EmptyMessage = "Nothing left to read in your reading list."
                });
            }
            if (store.Data.Features.IsBagShopEnabled)
            {
                yield return (3, new CollectionHeaderDto { Id = FiftyPercentOffComic, Name = "Your box" });
            }
        }

        public static CollectionHeaderDto Header(Store store, User user, Group group)
        {
            var comics = group.Comics(store, user).ToList();
            return new CollectionHeaderDto
            {
                Id = group.Id,
                Name = group.Name,
                Description = group.Description,
                ShowRate = group.ShowRate,
                ShowTitle = true,
                ShowAddButton = group.ShowAddButton,
                Items = comics.Take(GroupSize).Select(c => Shapes.ComicItem(store, c, user)).ToList(),
                MorePages = comics.Count > GroupSize,
                EmptyMessage = group.EmptyMessage,
                HighlightContent = group.Highlight
            };
        }

        public static void Map(RouteGroupBuilder authorized)
        {
            authorized.MapGet("/discover", (HttpContext http, Store store, BoxBook boxes) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return Results.Json(new DiscoveryDto
                    {
                        Groups = Groups.Select((g, i) => (Position: i, Header: Header(store, user, g)))
                            .Concat(SpecialGroups(store, user)).OrderBy(g => g.Position).Select(g => g.Header).ToList(),
                        BannerTop = store.Data.BannerTop,
                        BoxStatus = BoxRoutes.Summary(store, boxes, user),
                        // Someone waits for the user to accept a follow request.
                        NewActivities = store.Data.Follows.Any(f => f.FollowedId == user.Id && !f.Accepted),
                        // An issue of a collected edition came out in the last 7 days and is not owned yet.
                        NewReleases = MyNews(store, user).Any(c => c.ReleaseDate <= store.Today && c.ReleaseDate > store.Today.AddDays(-7))
                    });
                }
            });

            // "See more" of a group → IEnumerableWithCount<CollectionItem>.
            authorized.MapGet("/discover/list", (HttpContext http, Store store, int catid, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var group = Groups.FirstOrDefault(g => g.Id == catid);
                    return group == null
                        ? Api.NotFound($"Discover group {catid}")
                        : Results.Json(Api.Page(group.Comics(store, user), page, c => Shapes.ComicItem(store, c, user)));
                }
            });

            // The reading-list widget: the next comic to read of each edition in the list → IEnumerable<CollectionItem>.
            authorized.MapGet("/mycollection/readinglist/discover", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return Results.Json(store.NextToRead(user).Select(c => ReadingListItem(store, c, user)).ToList());
                }
            });

            // The very next comic → ApiResult<ReadingListComic>; refused when nothing is left to read.
            authorized.MapGet("/mycollection/readinglist/next", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var comic = store.NextToRead(user).FirstOrDefault();
                    if (comic == null)
                    {
                        return Api.Refused("reading_list_empty", "There is nothing left to read in the reading list.");
                    }
                    var edition = store.EditionById(comic.SeriesId)!;
                    var entry = user.Edition(edition.Id);
                    return Api.Success(new
                    {
                        idedition = edition.Id,
                        idcomic = comic.Id,
                        issueNumber = Shapes.IssueNumber(comic.IssueNumber),
                        pending = store.EditionComics(edition.Id).Count(c => user.Comic(c.Id) is { Owned: true, Read: false }),
                        title = edition.Title,
                        image = comic.Image,
                        isreviewed = !string.IsNullOrEmpty(entry?.Review),
                        pegi = comic.Pegi ?? edition.Pegi,
                        rate = entry?.Rate ?? 0
                    });
                }
            });

            // → the address the mail went to (no mail is sent here; the request is counted).
            authorized.MapPost("/user/sendverificationmail", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    if (user.EmailVerified)
                    {
                        return Api.Error(400, "email_already_verified", "The e-mail address is already verified.");
                    }
                    user.VerificationMailsSent++;
                    return Results.Json(user.Email);
                }
            });
        }

        /// <summary>
        /// A reading-list entry: the next comic of an edition, counting the owned comics of it still to read.
        /// </summary>
        static CollectionItemDto ReadingListItem(Store store, Comic comic, User user)
        {
            var item = Shapes.ComicItem(store, comic, user);
            item.IssuesCount = store.EditionComics(comic.SeriesId).Count(c => user.Comic(c.Id) is { Owned: true, Read: false });
            return item;
        }
    }
}
