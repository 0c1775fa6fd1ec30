// Stand-in for the app's web API on this machine: projections of the store's entities into the JSON shapes of
// the app's Models, as seen by one signed-in user (owned/wanted/read flags are the viewer's). Shapes without a
// class in Models.cs are anonymous objects whose member names are the app's [JsonProperty] names.
using SelritroApi.Routes;

namespace SelritroApi
{
    public static class Shapes
    {
        /// <summary>Models/UserLogged.cs for GET /me.</summary>
        public static UserLoggedDto UserLogged(Store store, User user) => new()
        {
            Id = user.Id,
            Name = user.Name,
            NickName = user.Nickname,
            Avatar = user.Avatar,
            ReadingObjective = user.ReadingObjective,
            IsUnlimited = user.IsUnlimited,
            Settings = user.Settings,
            WishlistOrder = user.WishlistOrder,
            IsRafflesEnabled = store.Data.Features.IsRafflesEnabled,
            IsBagShopEnabled = store.Data.Features.IsBagShopEnabled,
            IsLastExternalReviewsEnabled = store.Data.Features.IsLastExternalReviewsEnabled
        };

        /// <summary>"#7" for numbered issues; words such as "Tomo único" are kept as they are (CollectionItem.CloneComic).</summary>
        public static string? IssueNumber(string? number) =>
            string.IsNullOrEmpty(number) ? number : char.IsDigit(number[0]) ? "#" + number : number;

        /// <summary>Models/CollectionItem.cs for a comic (typeId 1).</summary>
        public static CollectionItemDto ComicItem(Store store, Comic comic, User? viewer)
        {
            var edition = store.EditionById(comic.SeriesId);
            var language = edition == null ? null : store.LanguageById(edition.LanguageId);
            var rates = store.ComicRates(comic.Id);
            var mine = viewer?.Comic(comic.Id);
            return new CollectionItemDto
            {
                Id = comic.Id,
                Title = edition?.Title ?? comic.Title,
                Subtitle = comic.Title,
                Publisher = edition == null ? null : store.PublisherById(edition.PublisherId)?.Name,
                TypeId = 1,
                IssueNumber = IssueNumber(comic.IssueNumber),
                Image = comic.Image,
                Language = language == null ? null : new ComicLanguageDto(language.Id, language.Name),
                Owned = mine?.Owned == true,
                Wanted = mine?.Wanted == true,
                Readed = mine?.Read == true,
                RateAverage = rates.Count == 0 ? 0 : Math.Round(rates.Average(), 2),
                RateCount = rates.Count,
                OwnedCount = store.OwnerCount(comic.Id),
                PubDate = Api.PubDate(comic.ReleaseDate),
                Index = comic.Index,
                Pegi = comic.Pegi ?? edition?.Pegi ?? 0
            };
        }

        #region Catalogue items (CollectionItem)

        /// <summary>Models/CollectionItem.cs for an edition (typeId 0): owned when the viewer has any issue.</summary>
        public static CollectionItemDto EditionItem(Store store, Edition edition, User viewer)
        {
            var rates = store.EditionRates(edition.Id, e => e.Rate);
            return new CollectionItemDto
            {
                Id = edition.Id,
                Title = edition.Title,
                Subtitle = edition.Format,
                Publisher = store.PublisherById(edition.PublisherId)?.Name,
                TypeId = 0,
                Image = edition.Image,
                Language = Language(store, edition.LanguageId),
                Owned = store.OwnedIn(viewer, edition.Id) > 0,
                Wanted = viewer.Edition(edition.Id)?.Wanted == true,
                RateAverage = rates.Count == 0 ? 0 : Math.Round(rates.Average(), 2),
                RateCount = rates.Count,
                OwnedCount = store.EditionOwners(edition.Id).Count(),
                IssuesCount = store.EditionComics(edition.Id).Count(),
                PubDate = Api.PubDate(store.FirstRelease(edition.Id)),
                Pegi = edition.Pegi
            };
        }

        /// <summary>An author as a search result (typeId 4).</summary>
        public static CollectionItemDto AuthorItem(Author author) =>
            new() { Id = author.Id, Title = author.Name, TypeId = 4, Image = author.Image };

        /// <summary>A publisher as a search result or an author's publisher (typeId 3).</summary>
        public static CollectionItemDto PublisherItem(Store store, Publisher publisher) => new()
        {
            Id = publisher.Id,
            Title = publisher.Name,
            TypeId = 3,
            Image = publisher.Image,
            IssuesCount = store.Data.Comics.Count(c => store.EditionById(c.SeriesId)?.PublisherId == publisher.Id)
        };

        /// <summary>A user as a search result (typeId 5).</summary>
        public static CollectionItemDto UserItem(User user) =>
            new() { Id = user.Id, Title = user.Nickname, Subtitle = user.Name, TypeId = 5, Image = user.Avatar };

        /// <summary>A list as a search result (typeId 7); the app reads its comic count from rateCount.</summary>
        public static CollectionItemDto ListItem(Store store, UserList list) => new()
        {
            Id = list.Id,
            Title = list.Title,
            Subtitle = store.UserById(list.OwnerId)?.Nickname,
            TypeId = 7,
            Image = list.ComicIds.Select(store.ComicById).FirstOrDefault(c => c != null)?.Image,
            RateCount = list.ComicIds.Count
        };

        #endregion

        #region Small shapes

        public static ComicLanguageDto? Language(Store store, int languageId) =>
            store.LanguageById(languageId) is { } l ? new ComicLanguageDto(l.Id, l.Name) : null;

        /// <summary>Models/Publisher.cs.</summary>
        public static object? Publisher(Store store, int publisherId) =>
            store.PublisherById(publisherId) is { } p ? new { id = p.Id, name = p.Name } : null;

        /// <summary>Unix seconds of a stored day, or null.</summary>
        public static double? Unix(Store store, string? day) => store.ParseDate(day) is { } d ? Api.UnixSeconds(d) : null;

        /// <summary>Models/UserData.cs: following is whether the viewer follows the user.</summary>
        public static object UserData(Store store, User user, User viewer) => new
        {
            id = user.Id,
            nickname = user.Nickname,
            avatar = user.Avatar,
            name = user.Name,
            isUnlimited = user.IsUnlimited,
            following = store.Follows(viewer, user)
        };

        /// <summary>CommonEnums.AuthorWork of a seed role: Script 0, Pencils 1, Ink 2, Color 3.</summary>
        public static IEnumerable<int> Works(string role) => role switch
        {
            "Writer" => new[] { 0 },
            "Penciller" => new[] { 1 },
            "Inker" => new[] { 2 },
            "Colorist" => new[] { 3 },
            "Artist" => new[] { 1, 2 },
            _ => Array.Empty<int>()
        };

        /// <summary>Models/Author.cs for the authors of some comics: each once, with all its works.</summary>
        public static List<object> Authors(Store store, IEnumerable<Comic> comics, Func<List<int>, bool>? keep = null) =>
            comics.SelectMany(c => c.Authors).GroupBy(a => a.Id)
                .Select(g => (Author: store.AuthorById(g.Key), Works: g.SelectMany(a => Works(a.Role)).Distinct().OrderBy(w => w).ToList()))
                .Where(x => x.Author != null && (keep == null || keep(x.Works)))
                .Select(x => (object)new { id = x.Author!.Id, name = x.Author.Name, works = x.Works }).ToList();

        /// <summary>Models/Edition.cs (other editions of a work).</summary>
        public static object Edition(Store store, Edition edition) => new
        {
            id = edition.Id,
            title = edition.Title,
            typeId = 0,
            publishingFormat = edition.Format,
            language = Language(store, edition.LanguageId),
            issuesCount = store.EditionComics(edition.Id).Count(),
            closed = edition.Closed,
            image = edition.Image,
            publisher = store.PublisherById(edition.PublisherId)?.Name,
            pegi = edition.Pegi
        };

        /// <summary>
        /// Models/Review.cs for a comic review (relatedId is the comic) or an edition review. An edition review listed
        /// among every edition's carries its edition's name where the app shows the edition line (issueNumber).
        /// </summary>
        public static object Review(Store store, User author, int relatedId, int rate, string review, string? date, string? issueNumber, string? edition = null) => new
        {
            id = $"{(issueNumber == null ? 's' : 'c')}{author.Id}-{relatedId}",
            userId = author.Id,
            relatedId,
            username = author.Nickname,
            userAvatar = author.Avatar,
            rate,
            comment = review,
            createdAt = Unix(store, date) ?? 0,
            issueNumber = issueNumber ?? edition
        };

        /// <summary>The users' reviews of a comic that the viewer may see, newest first.</summary>
        public static IEnumerable<object> ComicReviews(Store store, Comic comic, User viewer) =>
            store.Data.Users.Select(u => (User: u, Entry: u.Comic(comic.Id)))
                .Where(x => !string.IsNullOrEmpty(x.Entry?.Review) && store.Visible(x.User, viewer))
                .OrderByDescending(x => store.ParseDate(x.Entry!.ReviewedAt)).ThenBy(x => x.User.Id)
                .Select(x => Review(store, x.User, comic.Id, x.Entry!.Rate ?? 0, x.Entry.Review!, x.Entry.ReviewedAt, IssueNumber(comic.IssueNumber)));

        /// <summary>The users' reviews of an edition that the viewer may see, newest first; named by edition when asked.</summary>
        public static IEnumerable<object> EditionReviews(Store store, Edition edition, User viewer, bool named = false) =>
            store.Data.Users.Select(u => (User: u, Entry: u.Edition(edition.Id)))
                .Where(x => !string.IsNullOrEmpty(x.Entry?.Review) && store.Visible(x.User, viewer))
                .OrderByDescending(x => store.ParseDate(x.Entry!.ReviewedAt)).ThenBy(x => x.User.Id)
                .Select(x => Review(store, x.User, edition.Id, x.Entry!.Rate, x.Entry.Review!, x.Entry.ReviewedAt, null,
                    named ? $"{edition.Title} · {store.LanguageById(edition.LanguageId)?.Name}" : null));

        /// <summary>How many reviews the viewer may see on the other editions of an edition's work.</summary>
        public static int OtherEditionsCommentCount(Store store, Edition edition, User viewer) =>
            store.SerieEditions(edition.SerieId).Where(e => e.Id != edition.Id).Sum(e => EditionReviews(store, e, viewer).Count());

        /// <summary>Models/RateStatistics.cs: ratingCounts[0] counts one-star rates … [4] five-star ones.</summary>
        public static object RateStatistics(List<int> rates) => new
        {
            ratingCounts = Enumerable.Range(1, 5).Select(r => rates.Count(x => x == r)).ToArray(),
            rate = rates.Count == 0 ? 0 : Math.Round(rates.Average(), 2)
        };

        /// <summary>Models/SerieRateStatistics.cs for an edition.</summary>
        public static object SerieRateStatistics(Store store, int editionId)
        {
            var rates = store.EditionRates(editionId, e => e.Rate);
            double Average(Func<UserEdition, int> category) => store.EditionRates(editionId, category) is { Count: > 0 } r ? Math.Round(r.Average(), 2) : 0;
            return new
            {
                ratingCounts = Enumerable.Range(1, 5).Select(r => rates.Count(x => x == r)).ToArray(),
                rate = rates.Count == 0 ? 0 : Math.Round(rates.Average(), 2),
                rateScript = Average(e => e.RateScript),
                rateDrawing = Average(e => e.RateDrawing),
                ratePublishing = Average(e => e.RatePublishing)
            };
        }

        /// <summary>Models/ExternalReview.cs.</summary>
        public static object ExternalReview(Store store, ExternalReviewEntry review)
        {
            var comic = review.ComicId is int comicId ? store.ComicById(comicId) : null;
            var edition = store.EditionById(comic?.SeriesId ?? review.EditionId ?? 0);
            return new
            {
                title = review.Title,
                titleRelated = edition?.Title,
                issueNumber = comic == null ? null : IssueNumber(comic.IssueNumber),
                description = review.Description,
                url = review.Url,
                isVideo = review.IsVideo,
                imgUrl = comic?.Image ?? edition?.Image,
                pegi = comic?.Pegi ?? edition?.Pegi ?? 0,
                siteName = review.SiteName,
                cDate = Api.DateTime(store.ParseDate(review.Date) ?? store.Today),
                idRelated = comic?.Id ?? edition?.Id ?? 0,
                idItemType = comic != null ? 1 : 0
            };
        }

        /// <summary>Models/Dedication.cs.</summary>
        public static object Dedication(Store store, GalleryPhoto photo)
        {
            var author = store.AuthorById(photo.AuthorId);
            var comic = store.ComicById(photo.ComicId);
            return new
            {
                id = photo.Id,
                comicId = photo.ComicId,
                photo = photo.Photo,
                author = author != null ? new { id = author.Id, name = author.Name } : photo.AuthorName != null ? new { id = 0, name = photo.AuthorName } : null,
                description = photo.Description,
                pegi = comic?.Pegi ?? store.EditionById(comic?.SeriesId ?? 0)?.Pegi ?? 0
            };
        }

        /// <summary>Models/DedicationDetail.cs: a Dedication and the user whose photo it is.</summary>
        public static object DedicationDetail(Store store, GalleryPhoto photo)
        {
            var node = System.Text.Json.JsonSerializer.SerializeToNode(Dedication(store, photo))!.AsObject();
            node["user"] = store.UserById(photo.UserId) is { } owner
                ? System.Text.Json.JsonSerializer.SerializeToNode(new { id = owner.Id, nickname = owner.Nickname, avatar = owner.Avatar })
                : null;
            return node;
        }

        /// <summary>Models/ListBase.cs.</summary>
        public static object ListBase(Store store, UserList list, User viewer) => new
        {
            id = list.Id,
            title = list.Title,
            type = list.Type,
            likeCount = list.Likes.Count,
            commentCount = list.Comments.Count,
            comicCount = list.ComicIds.Count,
            creator = store.UserById(list.OwnerId) is { } owner ? UserData(store, owner, viewer) : null,
            sampleIssues = list.ComicIds.Select(store.ComicById).Where(c => c != null).Take(3)
                .Select(c => new { cover = c!.Image, pegi = c.Pegi ?? store.EditionById(c.SeriesId)?.Pegi ?? 0 }),
            isPrivate = list.IsPrivate,
            userLike = list.Likes.Contains(viewer.Id)
        };

        #endregion

        #region Comic and series pages

        /// <summary>Models/MyComic.cs: the viewer's copy, with the places used for other copies.</summary>
        public static object MyComic(Store store, User user, Comic comic)
        {
            var entry = user.Comic(comic.Id) ?? new UserComic { ComicId = comic.Id };
            return new
            {
                signatures = entry.Signatures,
                notes = entry.Notes,
                hasNote = !string.IsNullOrEmpty(entry.Notes),
                place = entry.Place,
                idGrade = entry.Grade,
                placesList = user.Comics.Select(c => c.Place).Where(p => !string.IsNullOrEmpty(p)).Distinct().OrderBy(p => p),
                signaturesList = store.Data.Gallery.Where(g => g.UserId == user.Id && g.ComicId == comic.Id).Select(g => Dedication(store, g)),
                hidden = entry.Hidden
            };
        }

        /// <summary>Models/ComicUserStatus.cs (the series category rates are those of the comic's edition).</summary>
        public static object ComicUserStatus(Store store, User user, Comic comic)
        {
            var entry = user.Comic(comic.Id);
            var edition = user.Edition(comic.SeriesId);
            return new
            {
                owned = entry?.Owned == true,
                wanted = entry?.Wanted == true,
                rate = entry?.Rate ?? 0,
                rateScript = edition?.RateScript ?? 0,
                rateDrawing = edition?.RateDrawing ?? 0,
                ratePublishing = edition?.RatePublishing ?? 0,
                ratedAt = Unix(store, entry?.RatedAt),
                review = entry?.Review,
                myComic = entry?.Owned == true ? MyComic(store, user, comic) : null,
                readed = entry?.Read == true,
                readedAt = store.ParseDate(entry?.ReadDate) is { } read ? Api.DateTime(read) : null,
                inReadingList = user.ReadingList.Contains(comic.SeriesId)
            };
        }

        /// <summary>Models/MySerie.cs: null while the user owns nothing of the edition (defaults until first changed).</summary>
        public static object? MySerie(Store store, User user, int editionId) =>
            store.OwnedIn(user, editionId) > 0 && (user.Edition(editionId) ?? new UserEdition()) is var e
                ? new { collecting = e.Collecting, startAt = e.StartAt, hidden = e.Hidden }
                : null;

        /// <summary>Models/SerieUserStatus.cs.</summary>
        public static object SerieUserStatus(Store store, User user, Edition edition)
        {
            var comics = store.EditionComics(edition.Id).ToList();
            var entry = user.Edition(edition.Id);
            return new
            {
                ownedIssues = comics.Count(c => user.Comic(c.Id)?.Owned == true),
                totalIssues = comics.Count,
                wanted = entry?.Wanted == true,
                rate = entry?.Rate ?? 0,
                rateScript = entry?.RateScript ?? 0,
                rateDrawing = entry?.RateDrawing ?? 0,
                ratePublishing = entry?.RatePublishing ?? 0,
                ratedAt = Unix(store, entry?.RatedAt),
                review = entry?.Review,
                mySeries = MySerie(store, user, edition.Id),
                readIssues = comics.Count(c => user.Comic(c.Id)?.Read == true),
                unreadIssues = comics.Count(c => user.Comic(c.Id) is { Owned: true, Read: false }),
                inReadingList = user.ReadingList.Contains(edition.Id)
            };
        }

        /// <summary>Models/SeriesRefresh.cs: the viewer's status and the edition's issues.</summary>
        public static object SeriesRefresh(Store store, User user, Edition edition) => new
        {
            userStatus = SerieUserStatus(store, user, edition),
            comics = store.EditionComics(edition.Id).Select(c => ComicItem(store, c, user))
        };

        /// <summary>The page the app shares: SELRITRO_WEB + this path.</summary>
        public static string WebPath(string kind, int id, string title) =>
            $"/{kind}/{id}/{string.Join('-', title.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries))}";

        #endregion
    }
}
