// Stand-in for the app's web API on this machine: the latest reviews published on other sites (ReviewsViewModel).
namespace SelritroApi.Routes
{
    public static class ReviewRoutes
    {
        public static void Map(RouteGroupBuilder authorized)
        {
            // → IEnumerableWithCount<ExternalReview>, newest first.
            authorized.MapGet("/reviews", (Store store, int page) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(Api.Page(store.Data.ExternalReviews.OrderByDescending(r => store.ParseDate(r.Date)).ThenBy(r => r.Title),
                        page, r => Shapes.ExternalReview(store, r)));
                }
            });
        }
    }
}
