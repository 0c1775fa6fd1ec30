// Stand-in for the app's web API on this machine: the public raffles — WebApiProvider.GetPublicRafflesAsync
// and ChangeParticipationAsync.
namespace SelritroApi.Routes
{
    public static class RaffleRoutes
    {
        public static void Map(RouteGroupBuilder authorized)
        {
            // RaffleList: the raffles open today, and those that ended in the last month with their winner.
            authorized.MapGet("/raffle/public", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var me = http.Me();
                    var raffles = store.Data.Raffles.Select(r => (Raffle: r, Start: store.ParseDate(r.DateStart)!.Value, End: store.ParseDate(r.DateEnd)!.Value)).ToList();
                    return Results.Json(new
                    {
                        activeRaffles = raffles.Where(r => r.Start <= store.Today && store.Today <= r.End)
                            .OrderBy(r => r.End).Select(r => Shape(store, r.Raffle, r.Start, r.End, me)).ToList(),
                        lastMonthRaffles = raffles.Where(r => r.End < store.Today && r.End >= store.Today.AddMonths(-1))
                            .OrderByDescending(r => r.End).Select(r => Shape(store, r.Raffle, r.Start, r.End, me)).ToList()
                    });
                }
            });

            // ?id → whether the caller takes part now. Entering is for Pro users in an open raffle of a comic they do
            // not own yet; taking part again leaves it.
            authorized.MapPost("/raffle/changeparticipation", (HttpContext http, Store store, int id) =>
            {
                lock (store.Sync)
                {
                    var me = http.Me();
                    var raffle = store.Data.Raffles.FirstOrDefault(r => r.Id == id);
                    if (raffle == null)
                    {
                        return Api.NotFound("The raffle");
                    }
                    if (raffle.Participants.Remove(me.Id))
                    {
                        return Results.Json(false);
                    }
                    var open = store.ParseDate(raffle.DateStart) <= store.Today && store.Today <= store.ParseDate(raffle.DateEnd);
                    if (open && me.IsUnlimited && me.Comic(raffle.ComicId)?.Owned != true)
                    {
                        raffle.Participants.Add(me.Id);
                        return Results.Json(true);
                    }
                    return Results.Json(false);
                }
            });
        }

        /// <summary>Models/Raffle.cs.</summary>
        static object Shape(Store store, RaffleEntry raffle, DateOnly start, DateOnly end, User viewer)
        {
            var winner = raffle.WinnerId is int winnerId ? store.UserById(winnerId) : null;
            var comic = store.ComicById(raffle.ComicId);
            return new
            {
                id = raffle.Id,
                winner = winner == null ? null : Shapes.UserData(store, winner, viewer),
                comic = comic == null ? null : Shapes.ComicItem(store, comic, viewer),
                dateStart = Api.DateTime(start),
                dateEnd = Api.DateTime(end),
                isParticipating = raffle.Participants.Contains(viewer.Id),
                alreadyHasIt = viewer.Comic(raffle.ComicId)?.Owned == true
            };
        }
    }
}
