// Stand-in for the app's web API on this machine: the reading list (ReadingListViewModel: list, reorder, remove),
// the comics left out of it (ReadingListPendingViewModel: add, set as read), the monthly reading objective and the
// reading history by month (ReadingProgressViewModel, ReadingStatisticsViewModel and a month's read comics), all
// computed from the user's comics in the store. /mycollection/readinglist/add|remove are in SeriesRoutes.
using System.Globalization;
using System.Text.Json.Serialization;

namespace SelritroApi.Routes
{
    public static class ReadingRoutes
    {
        /// <summary>Months in the reading history and in each page of the reading statistics.</summary>
        public const int MonthsPerPage = 12;

        /// <summary>Models/ReadOwnedComicsBatch.cs.</summary>
        public class ReadOwnedComicsBatchBody
        {
            [JsonPropertyName("editionsId")] public List<int>? EditionsId { get; set; }
            [JsonPropertyName("readedAt")] public DateTime? ReadedAt { get; set; }
        }

        #region Shapes

        /// <summary>The user's owned comics of an edition still to read, in issue order.</summary>
        public static List<Comic> Unread(Store store, User user, int editionId) =>
            store.EditionComics(editionId).Where(c => user.Comic(c.Id) is { Owned: true, Read: false }).ToList();

        /// <summary>
        /// Models/ReadingListComic.cs: the next comic to read of an edition, with how many owned comics of it are
        /// left to read (pending), its place in the reading list (readorder, 0 when it is not in it), the comic's rate and
        /// whether the edition is reviewed (the mark-read modal's series step).
        /// </summary>
        public static object ReadingListComic(Store store, User user, Edition edition, Comic next, int pending) => new
        {
            idedition = edition.Id,
            idcomic = next.Id,
            issueNumber = Shapes.IssueNumber(next.IssueNumber),
            readorder = user.ReadingList.IndexOf(edition.Id) + 1,
            pending,
            title = edition.Title,
            image = next.Image,
            isreviewed = !string.IsNullOrEmpty(user.Edition(edition.Id)?.Review),
            pegi = next.Pegi ?? edition.Pegi,
            rate = user.Comic(next.Id)?.Rate ?? 0
        };

        /// <summary>Rows for editions that still have owned comics to read.</summary>
        static IEnumerable<object> Rows(Store store, User user, IEnumerable<int> editionIds) =>
            editionIds.Select(store.EditionById).Where(e => e != null)
                .Select(e => (Edition: e!, Unread: Unread(store, user, e!.Id))).Where(x => x.Unread.Count > 0)
                .Select(x => ReadingListComic(store, user, x.Edition, x.Unread[0], x.Unread.Count));

        /// <summary>Editions of the library left out of the reading list that still have owned comics to read.</summary>
        static IEnumerable<int> PendingEditions(Store store, User user) =>
            store.Data.Series.Where(e => !user.ReadingList.Contains(e.Id) && Unread(store, user, e.Id).Count > 0)
                .OrderBy(e => e.Title).ThenBy(e => e.Id).Select(e => e.Id);

        static DateOnly? ReadDay(Store store, UserComic entry) => entry.Read ? store.ParseDate(entry.ReadDate) : null;

        static DateOnly MonthStart(DateOnly day) => new(day.Year, day.Month, 1);

        /// <summary>The comics the user read in a month (by read date).</summary>
        static List<Comic> ReadIn(Store store, User user, DateOnly month) =>
            user.Comics.Where(c => ReadDay(store, c) is { } d && MonthStart(d) == month)
                .Select(c => store.ComicById(c.ComicId)).Where(c => c != null).Select(c => c!).ToList();

        /// <summary>
        /// Models/ReadingStatisticsMonth.cs: a month's read comics, the change against the month before and the pages
        /// and series read in it.
        /// </summary>
        static object Month(Store store, User user, DateOnly month)
        {
            var read = ReadIn(store, user, month);
            var previous = ReadIn(store, user, month.AddMonths(-1)).Count;
            return new
            {
                date = Api.UnixSeconds(month),
                readComicsCount = read.Count,
                differencePrevMonth = read.Count - previous,
                additionalData = new[]
                {
                    new KeyValuePair<string, string>("Pages", read.Sum(c => c.Pages).ToString(CultureInfo.InvariantCulture)),
                    new KeyValuePair<string, string>("Series", read.Select(c => c.SeriesId).Distinct().Count().ToString(CultureInfo.InvariantCulture))
                }
            };
        }

        /// <summary>One page of months, newest first, from this month back; more follow while older reads exist.</summary>
        static (List<DateOnly> Months, bool MorePages) Months(Store store, User user, int page, int size)
        {
            var first = user.Comics.Select(c => ReadDay(store, c)).Where(d => d.HasValue).Select(d => MonthStart(d!.Value)).DefaultIfEmpty(MonthStart(store.Today)).Min();
            var start = MonthStart(store.Today).AddMonths(-(Math.Max(1, page) - 1) * size);
            var months = Enumerable.Range(0, size).Select(i => start.AddMonths(-i)).ToList();
            return (months, months[^1] > first);
        }

        /// <summary>Models/ReadingStatistics.cs: the last months, newest first, and the totals.</summary>
        public static object History(Store store, User user, int size)
        {
            var months = Months(store, user, 1, size).Months.Select(m => (Month: m, Count: ReadIn(store, user, m).Count)).ToList();
            var days = user.Comics.Select(c => ReadDay(store, c)).Where(d => d.HasValue).Select(d => d!.Value).ToList();
            return new
            {
                monthlyReadComicsCount = months.Select(m => Month(store, user, m.Month)).ToList(),
                maxValue = months.Select(m => m.Count).DefaultIfEmpty(0).Max(),
                firstReadDate = days.Count == 0 ? 0 : Api.UnixSeconds(days.Min()),
                totalRead = user.Comics.Count(c => c.Read),
                readThisYear = days.Count(d => d.Year == store.Today.Year),
                readThisMonth = days.Count(d => MonthStart(d) == MonthStart(store.Today))
            };
        }

        /// <summary>Models/ReadingList.cs.</summary>
        static object ReadingList(Store store, User user)
        {
            var pending = PendingEditions(store, user).ToList();
            return new
            {
                comics = Rows(store, user, user.ReadingList).ToList(),
                suggestions = Rows(store, user, pending).Take(3).ToList(),
                pendingcomics = pending.Sum(id => Unread(store, user, id).Count),
                unreadCount = user.ReadingList.Sum(id => Unread(store, user, id).Count),
                readedThisMonth = user.Comics.Count(c => ReadDay(store, c) is { } d && MonthStart(d) == MonthStart(store.Today))
            };
        }

        /// <summary>The user whose reading is asked for, when the viewer may see it.</summary>
        static IResult ForUser(HttpContext http, Store store, int iduser, Func<User, User, IResult> action)
        {
            lock (store.Sync)
            {
                var viewer = http.Me();
                var user = store.UserById(iduser);
                if (user == null)
                {
                    return Api.NotFound($"User {iduser}");
                }
                return store.Visible(user, viewer) ? action(user, viewer) : Api.Error(403, "private_profile", "This user's reading is private.");
            }
        }

        static double ParseUnix(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        static DateOnly FromUnix(double seconds) => DateOnly.FromDateTime(DateTimeOffset.FromUnixTimeSeconds((long)seconds).UtcDateTime);

        #endregion

        public static void Map(RouteGroupBuilder authorized)
        {
            #region Reading list

            authorized.MapGet("/mycollection/readinglist", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(ReadingList(store, http.Me()));
                }
            });

            // The comics left out of the reading list: one row per edition, its next comic and how many are left.
            authorized.MapGet("/mycollection/readinglist/pending", (HttpContext http, Store store, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return Results.Json(Api.Page(Rows(store, user, PendingEditions(store, user)), page, row => row));
                }
            });

            // Editions the user has something of are added at the end, in the order sent.
            authorized.MapPost("/mycollection/readinglist/addbatch", (HttpContext http, Store store, [Microsoft.AspNetCore.Mvc.FromBody] List<int> editionIds) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    foreach (var id in editionIds.Distinct())
                    {
                        if (store.EditionById(id) != null && store.OwnedIn(user, id) > 0 && !user.ReadingList.Contains(id))
                        {
                            user.ReadingList.Add(id);
                        }
                    }
                    return Results.Json(true);
                }
            });

            authorized.MapPost("/mycollection/readinglist/removebatch", (HttpContext http, Store store, [Microsoft.AspNetCore.Mvc.FromBody] List<int> editionIds) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    return Results.Json(user.ReadingList.RemoveAll(editionIds.Contains) > 0);
                }
            });

            // The sent editions take the order given; editions of the list that were not sent keep theirs, after them.
            authorized.MapPost("/mycollection/readinglist/reorder", (HttpContext http, Store store, [Microsoft.AspNetCore.Mvc.FromBody] List<int> editionIds) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var sent = editionIds.Distinct().Where(user.ReadingList.Contains).ToList();
                    var rest = user.ReadingList.Where(id => !sent.Contains(id)).ToList();
                    user.ReadingList.Clear();
                    user.ReadingList.AddRange(sent.Concat(rest));
                    return Results.Json(true);
                }
            });

            // Every owned, unread comic of the editions is read on that day (none: an unknown day).
            authorized.MapPost("/series/readownedbatch", (HttpContext http, Store store, ReadOwnedComicsBatchBody body) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var day = body.ReadedAt.HasValue ? DateOnly.FromDateTime(body.ReadedAt.Value) : (DateOnly?)null;
                    var comics = (body.EditionsId ?? new List<int>()).Distinct().SelectMany(id => Unread(store, user, id)).ToList();
                    foreach (var comic in comics)
                    {
                        store.SetRead(user, comic, day, null);
                    }
                    return Results.Json(comics.Count > 0);
                }
            });

            // → ApiResult<int>: the objective now kept (0 removes it).
            authorized.MapPost("/mycollection/readingobjective", (HttpContext http, Store store, int objective) =>
            {
                lock (store.Sync)
                {
                    if (objective < 0)
                    {
                        return Api.Refused("invalid_objective", "The reading objective cannot be negative.");
                    }
                    http.Me().ReadingObjective = objective;
                    return Api.Success(objective);
                }
            });

            #endregion

            #region Reading history

            authorized.MapGet("/mycollection/readinghistory", (HttpContext http, Store store, int iduser, int? pagesize) =>
                ForUser(http, store, iduser, (user, viewer) => Results.Json(History(store, user, Math.Max(1, pagesize ?? MonthsPerPage)))));

            // Older months, MonthsPerPage at a time: page 1 is the history's months.
            authorized.MapGet("/mycollection/readingstatistics", (HttpContext http, Store store, int iduser, int page) =>
                ForUser(http, store, iduser, (user, viewer) =>
                {
                    var (months, morePages) = Months(store, user, page, MonthsPerPage);
                    return Results.Json(new { count = months.Count, morePages, items = months.Select(m => Month(store, user, m)).ToList() });
                }));

            // The comics read from start (included) to end (excluded), Unix seconds; latest read first.
            authorized.MapGet("/mycollection/readcomics", (HttpContext http, Store store, int iduser, string start, string end, int page) =>
                ForUser(http, store, iduser, (user, viewer) =>
                {
                    var from = FromUnix(ParseUnix(start));
                    var to = FromUnix(ParseUnix(end));
                    var read = user.Comics.Select(c => (Entry: c, Day: ReadDay(store, c))).Where(x => x.Day >= from && x.Day < to)
                        .OrderByDescending(x => x.Day).ThenBy(x => x.Entry.ComicId)
                        .Select(x => store.ComicById(x.Entry.ComicId)).Where(c => c != null).Select(c => c!);
                    return Results.Json(Api.Page(read, page, c => Shapes.ComicItem(store, c, viewer)));
                }));

            // → the path of the user's public page of that month's reads (the app puts SELRITRO_WEB before it).
            authorized.MapGet("/mycollection/readcomics/share", (HttpContext http, Store store, string date) =>
            {
                lock (store.Sync)
                {
                    var month = MonthStart(FromUnix(ParseUnix(date)));
                    return Results.Json($"/{http.Me().Nickname}/read/{month:yyyy-MM}");
                }
            });

            #endregion
        }
    }
}
