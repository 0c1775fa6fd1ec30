// Stand-in for the app's web API on this machine: projections of the store's entities into the JSON shapes of
// the app's Models, as seen by one signed-in user (owned/wanted/read flags are the viewer's).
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
            var rates = store.Data.Users.Select(u => u.Comic(comic.Id)?.Rate).Where(r => r.HasValue).Select(r => r!.Value).ToList();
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
                PubDate = Routes.Api.PubDate(comic.ReleaseDate),
                Pegi = comic.Pegi ?? edition?.Pegi ?? 0
            };
        }
    }
}
