// Stand-in for the app's web API on this machine: search (SearchViewModel, SearchResultViewModel): suggestions,
// catalogue search with type/publisher/language facets and did-you-mean, users, lists and barcodes — all
// computed from the store.
namespace SelritroApi.Routes
{
    public static class SearchRoutes
    {
        #region Matching

        const string Accented = "áàâäãåéèêëíìîïóòôöõúùûüñçœ", Plain = "aaaaaaeeeeiiiiooooouuuuncœ";

        /// <summary>Lower case without accents (the server runs with invariant globalization, so no Normalize).</summary>
        public static string Fold(string? text) =>
            new((text ?? "").ToLowerInvariant().Select(c => Accented.IndexOf(c) is var i and >= 0 ? Plain[i] : c).ToArray());

        static string[] Terms(string? q) => Fold(q).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        /// <summary>Every term of the query appears in one of the texts.</summary>
        static bool Matches(string[] terms, params string?[] texts)
        {
            var haystack = Fold(string.Join(' ', texts));
            return terms.Length > 0 && terms.All(haystack.Contains);
        }

        static int Distance(string a, string b)
        {
            var row = Enumerable.Range(0, b.Length + 1).ToArray();
            for (var i = 1; i <= a.Length; i++)
            {
                var previous = row[0];
                row[0] = i;
                for (var j = 1; j <= b.Length; j++)
                {
                    var current = row[j];
                    row[j] = Math.Min(Math.Min(row[j] + 1, row[j - 1] + 1), previous + (a[i - 1] == b[j - 1] ? 0 : 1));
                    previous = current;
                }
            }
            return row[b.Length];
        }

        /// <summary>The catalogue name nearest to a query that found nothing, if near enough (a typo or two).</summary>
        static string? DidYouMean(Store store, string q)
        {
            var query = Fold(q).Trim();
            var names = store.Data.Series.Select(e => e.Title).Concat(store.Data.Authors.Select(a => a.Name)).Concat(store.Data.Publishers.Select(p => p.Name)).Distinct();
            // A query may be the start of a longer name: compare it with the name's words of the same count too.
            var best = names.Select(n => (Name: n, Distance: Fold(n).Split(' ').Select((_, i) => string.Join(' ', Fold(n).Split(' ').Skip(i).Take(query.Split(' ').Length)))
                    .Append(Fold(n)).Min(part => Distance(query, part))))
                .OrderBy(x => x.Distance).ThenBy(x => x.Name).FirstOrDefault();
            return best.Name != null && best.Distance > 0 && best.Distance <= Math.Max(1, query.Length / 4) ? best.Name : null;
        }

        #endregion

        /// <summary>One catalogue hit with what the facets filter on.</summary>
        record Hit(int Type, int? PublisherId, int? LanguageId, Func<CollectionItemDto> Item);

        static IEnumerable<Hit> Catalogue(Store store, User user, string[] terms)
        {
            foreach (var edition in store.Data.Series.Where(e => Matches(terms, e.Title, e.Format, store.PublisherById(e.PublisherId)?.Name)).OrderBy(e => e.Title).ThenBy(e => e.Id))
            {
                yield return new Hit(0, edition.PublisherId, edition.LanguageId, () => Shapes.EditionItem(store, edition, user));
            }
            foreach (var comic in store.Data.Comics.Select(c => (Comic: c, Edition: store.EditionById(c.SeriesId)))
                .Where(x => Matches(terms, x.Edition?.Title, x.Comic.Title, x.Comic.IssueNumber)).OrderBy(x => x.Edition?.Title).ThenBy(x => x.Comic.Index).ThenBy(x => x.Comic.Id))
            {
                yield return new Hit(1, comic.Edition?.PublisherId, comic.Edition?.LanguageId, () => Shapes.ComicItem(store, comic.Comic, user));
            }
            foreach (var author in store.Data.Authors.Where(a => Matches(terms, a.Name)).OrderBy(a => a.Name))
            {
                yield return new Hit(4, null, null, () => Shapes.AuthorItem(author));
            }
            foreach (var publisher in store.Data.Publishers.Where(p => Matches(terms, p.Name)).OrderBy(p => p.Name))
            {
                yield return new Hit(3, publisher.Id, null, () => Shapes.PublisherItem(store, publisher));
            }
        }

        /// <summary>Models/EmptyInfo.cs: what the results page shows when nothing was found.</summary>
        static object? Empty(int count, string title, string message) => count == 0 ? new { title, message } : null;

        /// <summary>A page of results (IEnumerableWithCount), with the empty-info when there are none.</summary>
        static object Found<T>(IEnumerable<T> all, int page, Func<T, object> shape, string title, string message)
        {
            var list = all.ToList();
            var (items, morePages) = Api.Slice(list, page);
            return new { count = list.Count, morePages, items = items.Select(shape).ToList(), emptyInfo = Empty(list.Count, title, message) };
        }

        static readonly Dictionary<int, string> TypeLabels = new() { [0] = "Series", [1] = "Comics", [3] = "Publishers", [4] = "Authors" };

        static object Facet(IEnumerable<int?> keys, Func<int, string?> label) =>
            keys.Where(k => k.HasValue).GroupBy(k => k!.Value).OrderByDescending(g => g.Count()).ThenBy(g => g.Key)
                .Select(g => new { key = g.Key.ToString(), label = label(g.Key), count = g.Count() }).ToList();

        public static void Map(RouteGroupBuilder authorized)
        {
            // → IEnumerable<SuggestSearch>: series, authors and publishers whose name contains the text, those
            // starting with it first (type 0 = SuggestionType.Search).
            authorized.MapGet("/search/suggest", (Store store, string? q) =>
            {
                lock (store.Sync)
                {
                    var query = Fold(q).Trim();
                    if (query.Length == 0)
                    {
                        return Results.Json(Array.Empty<object>());
                    }
                    var names = store.Data.Series.Select(e => (Name: e.Title, Kind: "Series")).Distinct()
                        .Concat(store.Data.Authors.Select(a => (Name: a.Name, Kind: "Author")))
                        .Concat(store.Data.Publishers.Select(p => (Name: p.Name, Kind: "Publisher")));
                    return Results.Json(names.Where(n => Fold(n.Name).Contains(query)).OrderBy(n => Fold(n.Name).StartsWith(query) ? 0 : 1).ThenBy(n => n.Name)
                        .Take(8).Select(n => new { label = n.Name, value = n.Name, type = 0, description = n.Kind }).ToList());
                }
            });

            // → SearchResult. flang: empty = the user's languages (all when none is set), "0" = all, else a language
            // id; ftype: CollectionItemType; fpub: publisher id. Each facet counts the hits of the other filters, the
            // language facet over all languages (the app compares its total with count to offer "all languages").
            authorized.MapGet("/search", (HttpContext http, Store store, string? q, string? ftype, string? fpub, string? flang, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var hits = Catalogue(store, user, Terms(q)).ToList();
                    int? Key(string? value) => int.TryParse(value, out var n) ? n : null;
                    var type = Key(ftype);
                    var publisher = Key(fpub);
                    var language = Key(flang);
                    bool InLanguage(Hit h) => h.LanguageId == null
                        || (string.IsNullOrEmpty(flang) ? user.Languages.Count == 0 || user.Languages.Contains(h.LanguageId.Value) : language is 0 or null || h.LanguageId == language);
                    bool OfType(Hit h) => type == null || h.Type == type;
                    bool OfPublisher(Hit h) => publisher == null || h.PublisherId == publisher;
                    var results = hits.Where(h => InLanguage(h) && OfType(h) && OfPublisher(h)).ToList();
                    var (items, morePages) = Api.Slice(results, page);
                    return Results.Json(new
                    {
                        count = results.Count,
                        morePages,
                        items = items.Select(h => h.Item()).ToList(),
                        emptyInfo = Empty(results.Count, "No results", $"Nothing matches \"{q}\"."),
                        didYouMean = hits.Count == 0 ? DidYouMean(store, q ?? "") : null,
                        redirectedSearchTo = (string?)null,
                        facetLang = Facet(hits.Where(h => OfType(h) && OfPublisher(h)).Select(h => h.LanguageId), id => store.LanguageById(id)?.Name),
                        facetPub = Facet(hits.Where(h => InLanguage(h) && OfType(h)).Select(h => h.PublisherId), id => store.PublisherById(id)?.Name),
                        facetType = Facet(hits.Where(h => InLanguage(h) && OfPublisher(h)).Select(h => (int?)h.Type), t => TypeLabels[t])
                    });
                }
            });

            // → SearchResult of users (typeId 5) by nickname or name, without those blocked either way.
            authorized.MapGet("/search/users", (HttpContext http, Store store, string? q, int page) =>
            {
                lock (store.Sync)
                {
                    var me = http.Me();
                    var terms = Terms(q);
                    var users = store.Data.Users.Where(u => Matches(terms, u.Nickname, u.Name)
                        && !store.Data.Blocks.Any(b => (b.UserId == u.Id && b.BlockedId == me.Id) || (b.UserId == me.Id && b.BlockedId == u.Id)));
                    return Results.Json(Found(users.OrderBy(u => u.Nickname), page, u => Shapes.UserItem(u), "No users", $"No user matches \"{q}\"."));
                }
            });

            // → SearchResult of lists (typeId 7) by title or description: public ones and the user's own.
            authorized.MapGet("/search/lists", (HttpContext http, Store store, string? q, int page) =>
            {
                lock (store.Sync)
                {
                    var me = http.Me();
                    var terms = Terms(q);
                    var lists = store.Data.Lists.Where(l => (!l.IsPrivate || l.OwnerId == me.Id) && Matches(terms, l.Title, l.Description));
                    return Results.Json(Found(lists.OrderBy(l => l.Title), page, l => Shapes.ListItem(store, l), "No lists", $"No list matches \"{q}\"."));
                }
            });

            // → IEnumerableWithCount<CollectionItem>: the comics printed with this barcode (an empty-info when none).
            authorized.MapGet("/search/barcode", (HttpContext http, Store store, string? q) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var code = (q ?? "").Trim();
                    return Results.Json(Found(store.Data.Comics.Where(c => c.Barcodes.Contains(code)), 1, c => Shapes.ComicItem(store, c, user),
                        "Unknown barcode", $"No comic has the barcode {code} yet."));
                }
            });
        }
    }
}
