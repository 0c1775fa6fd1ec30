// Stand-in for the app's web API on this machine: what only tests call, outside the app's /v1.18 routes. Purchases
// stay in force for the app: no route it calls makes anyone Pro; a test reaches the Pro branches through this.
namespace SelritroApi.Routes
{
    public static class TestingRoutes
    {
        public static void Map(WebApplication app)
        {
            // A test's own subscription for a user (by nickname), as if the store had charged it; the app sees it from
            // its next GET /me (the next sign-in).
            app.MapPost("/testing/pro", (Store store, string nickname) =>
            {
                lock (store.Sync)
                {
                    var user = store.UserByNickname(nickname);
                    if (user == null)
                    {
                        return Api.NotFound($"User {nickname}");
                    }
                    user.IsUnlimited = true;
                    return Results.Json(true);
                }
            });
        }
    }
}
