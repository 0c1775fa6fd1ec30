// Stand-in for the app's web API on this machine: the home page (GET /discover → Models/Discovery.cs), its
// comic groups computed from the store for the signed-in user.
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
        /// The others use 5101+, clear of WebApiId's values; the ids DiscoverTemplateSelector gives special
        /// templates (HighlightedBanner, FiftyPercentOffComic, CurrentReadingList, VerifyEmailInformation) have no
        /// value in the app, so no group here uses them: the banner and box go in bannerTop and boxStatus.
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
            authorized.MapGet("/discover", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return Results.Json(new DiscoveryDto
                    {
                        Groups = Groups.Select(g => Header(store, user, g)).ToList(),
                        BannerTop = store.Data.BannerTop,
                        // No box has been made yet in this store: BoxSummaryStatus.NotCreated.
                        BoxStatus = new BoxStatusSummaryDto { Status = 0 },
                        // Someone waits for the user to accept a follow request.
                        NewActivities = store.Data.Follows.Any(f => f.FollowedId == user.Id && !f.Accepted),
                        // An issue of a collected edition came out in the last 7 days and is not owned yet.
                        NewReleases = MyNews(store, user).Any(c => c.ReleaseDate <= store.Today && c.ReleaseDate > store.Today.AddDays(-7))
                    });
                }
            });
        }
    }
}
