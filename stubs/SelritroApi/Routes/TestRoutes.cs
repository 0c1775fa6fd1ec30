// Stand-in for the app's web API on this machine: calls only the tests make, never the app. Purchases stay in
// force: no seeded user is Pro, and only a test's own call to /test/pro may make one Pro, to reach the Pro branches.
namespace SelritroApi.Routes
{
    public static class TestRoutes
    {
        public static void Map(WebApplication app)
        {
            // Makes the user with this nickname Pro (UserLogged.isUnlimited) from the next /me on.
            app.MapPost("/test/pro", (Store store, string nickname) =>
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
