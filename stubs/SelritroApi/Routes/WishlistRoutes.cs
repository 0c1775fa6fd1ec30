// Stand-in for the app's web API on this machine: a user's wishlist (WantedViewModel: mine or another user's) and the
// order its owner keeps it in (CommonEnums.WishlistOrder: 0 chronological, 1 alphabetical).
namespace SelritroApi.Routes
{
    public static class WishlistRoutes
    {
        const int Chronological = 0, Alphabetical = 1;

        /// <summary>
        /// The wanted comics and editions of a user, as CollectionItems for the viewer. Chronological: by release,
        /// newest first; alphabetical: by title, then issue.
        /// </summary>
        static IEnumerable<CollectionItemDto> Wishlist(Store store, User user, User viewer, int order)
        {
            var comics = store.Data.Comics.Where(c => user.Comic(c.Id)?.Wanted == true)
                .Select(c => (Item: Shapes.ComicItem(store, c, viewer), Released: c.ReleaseDate, Index: c.Index ?? double.MaxValue));
            var editions = store.Data.Series.Where(e => user.Edition(e.Id)?.Wanted == true)
                .Select(e => (Item: Shapes.EditionItem(store, e, viewer), Released: store.FirstRelease(e.Id), Index: 0d));
            var all = comics.Concat(editions);
            return (order == Alphabetical
                    ? all.OrderBy(x => x.Item.Title, StringComparer.OrdinalIgnoreCase).ThenBy(x => x.Index)
                    : all.OrderByDescending(x => x.Released).ThenBy(x => x.Item.Title, StringComparer.OrdinalIgnoreCase))
                .ThenBy(x => x.Item.Id).Select(x => x.Item);
        }

        public static void Map(RouteGroupBuilder authorized)
        {
            // → IEnumerableWithCount<CollectionItem>, with emptyInfo when the list is empty.
            authorized.MapGet("/user/wishlist", (HttpContext http, Store store, int id, int page, int order) =>
            {
                lock (store.Sync)
                {
                    var viewer = http.Me();
                    var user = store.UserById(id);
                    if (user == null)
                    {
                        return Api.NotFound($"User {id}");
                    }
                    if (!store.Visible(user, viewer))
                    {
                        return Api.Error(403, "private_profile", "This user's wishlist is private.");
                    }
                    var items = Wishlist(store, user, viewer, order).ToList();
                    var (pageItems, morePages) = Api.Slice(items, page);
                    var mine = user.Id == viewer.Id;
                    return Results.Json(new
                    {
                        count = items.Count,
                        morePages,
                        items = pageItems,
                        emptyInfo = items.Count > 0 ? null : new
                        {
                            image = "empty_wanted.png",
                            title = mine ? "Your wishlist is empty" : $"{user.Nickname}'s wishlist is empty",
                            message = mine ? "Mark the comics you want and they will wait for you here." : "Nothing wanted yet."
                        }
                    });
                }
            });

            // → ApiResult<WishlistOrder>: the order now kept.
            authorized.MapPost("/user/wishlist/order", (HttpContext http, Store store, int order) =>
            {
                lock (store.Sync)
                {
                    if (order != Chronological && order != Alphabetical)
                    {
                        return Api.Refused("invalid_order", "Unknown wishlist order.");
                    }
                    http.Me().WishlistOrder = order;
                    return Api.Success(order);
                }
            });
        }
    }
}
