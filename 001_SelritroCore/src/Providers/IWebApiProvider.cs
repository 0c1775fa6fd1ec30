/*
 * Declares the contract between the app and its remote web API, grouped by the region comments
 * into login, news, discovery, comics, series, collection, social, search, lists, reading list,
 * raffles, news feed, publisher, registration, subscription, box and author calls. Every member
 * returns a Task, so each request is awaited. Paged queries take a page number, and most of them
 * return IEnumerableWithCount, which pairs one page of items with a count. Mutations mostly report
 * success as a bool. Others return ApiResult or PaymentResult wrappers, or a refreshed model such
 * as SeriesRefresh, so the caller can update its view without another fetch.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Models.Enums;

namespace Selritro.Core.Providers
{
    public interface IWebApiProvider
    {
        // LOGIN
        Task<CommonEnums.LoginResponse> LoginAsync(LoginType loginType, string username, string password);
        Task<UserLogged> GetMeAsync();
        Task<bool> UpdatePushSetting(UserSettings settings);
        Task<bool> UpdatePrivacySettingAsync(bool isPrivate);
        /// <summary>
        /// The avatar goes as raw bytes with a crop rectangle in double coordinates. The result is
        /// wrapped in ApiResult rather than a bare bool, so callers can tell what came back.
        /// </summary>
        Task<ApiResult<UserEditableProfile>> UpdateProfileAsync(byte[] avatar, RectangleD cropParams, UserEditableProfile user);
        Task<bool> ActivateToken(ActivateToken token);
        Task<bool> RestorePasswordAsync(string email);
        /// <summary>
        /// Takes the password instead of a user id, so the account is named only by the active
        /// session.
        /// </summary>
        Task<bool> DeleteAccountAsync(string password);

        // COMIC NEWS
        Task<List<CollectionHeader>> GetComicNewsAsync();
        Task<IEnumerableWithCount<CollectionItem>> GetComicNewsListAsync(int categoryId, int pageNumber);
        /// <summary>
        /// Publisher ids here have the same type as the ids of the Publisher items returned by
        /// GetComicNewsFiltersAsync.
        /// </summary>
        Task<IEnumerableWithCount<CollectionItem>> GetComicNewsByPublisherAsync(int publisherId, int pageNumber);
        Task<List<Publisher>> GetComicNewsFiltersAsync();

        // DISCOVER
        Task<Discovery> GetDiscoversAsync();
        Task<IEnumerableWithCount<CollectionItem>> GetDiscoverListAsync(int categoryId, int pageNumber);
        Task<IEnumerable<CollectionItem>> GetDiscoverReadingListAsync();
        /// <summary>
        /// pageSize is optional and defaults to null, so callers may omit it and send no size.
        /// </summary>
        Task<ReadingStatistics> GetReadingHistoryAsync(int userId, int? pageSize = null);
        /// <summary>
        /// start and end are passed as doubles, not DateTime, and GetReadComicsShareUrlAsync takes
        /// its date the same way, so callers must convert both consistently.
        /// </summary>
        Task<IEnumerableWithCount<CollectionItem>> GetReadComicsAsync(int userId, double start, double end, int pageNumber);
        Task<string> GetReadComicsShareUrlAsync(double date);
        Task<IEnumerableWithCount<ReadingStatisticsMonth>> GetReadingStatisticsAsync(int userId, int pageNumber);

        // COMIC
        Task<ComicDetail> GetComicDetailAsync(int comicId);
        Task<ComicUserStatus> GetComicUserStatusAsync(int comicId);
        Task<ObservableCollection<Dedication>> GetComicGalleryAsync(int comicId);
        Task<IEnumerableWithCount<Review>> GetComicReviewsAsync(int comicId, int pageNumber);
        Task<List<ComicOnSale>> GetComicShopsAsync(int comicId);

        // SERIE - COMIC LIST
        Task<SerieHeader> GetSerieDetailAsync(int serieId);
        /// <summary>
        /// Returns SeriesRefresh, the same type as AddSerieToCollectionAsync and
        /// RemoveSeriesFromLibraryAsync, so one update path can handle all three.
        /// </summary>
        Task<SeriesRefresh> RefreshSeriesAsync(int seriesId);
        Task<IEnumerableWithCount<CollectionItem>> GetSerieComicsAsync(int serieId, CommonEnums.SeriesComics mode, CommonEnums.ListOrder order, int pageNumber);
        Task<IEnumerableWithCount<CollectionItem>> GetUnownedSerieUnreadComicsAsync(int serieId, CommonEnums.ListOrder order, int pageNumber);
        Task<MyComic> GetMyComicAsync(int comicId);
        Task<IEnumerableWithCount<Review>> GetSerieReviewsAsync(int serieId, int pageNumber);
        /// <summary>
        /// Takes both a series id and an edition id, unlike GetSerieReviewsAsync, which takes only
        /// the series.
        /// </summary>
        Task<IEnumerableWithCount<Review>> GetAllSeriesReviewsAsync(int serieId, int editionId, int pageNumber);

        // MY COLLECTION
        Task<MyCollectionStadistics> GetMyCollectionStadistics();
        Task<MyCollectionHome> GetMyCollectionHomeAsync();
        Task<IEnumerableWithCount<CollectionItem>> GetMyCollectionComicsAsync(int pageNumber);
        Task<IEnumerableWithCount<CollectionItem>> GetMyCollectionSearchComicsAsync(MyCollectionSearchComicsFilter filter, int pageNumber);
        Task<IEnumerableWithCount<MySeriesItem>> GetMyCollectionSeriesListAsync(int pageNumber);
        Task<IEnumerableWithCount<MySeriesItem>> GetMyCollectionSeriesSearchAsync(MyCollectionSearchEditionsFilter filter, int pageNumber);
        Task<IEnumerableWithCount<CollectionItem>> GetMyCollectionGalleryAsync(int pageNumber);
        Task<IEnumerable<MyPlace>> GetMyCollectionMyPlacesAsync();

        // USERS & SOCIAL
        Task<IEnumerableWithCount<UserData>> GetUserFollowingAsync(int userId, int pageNumber);
        Task<IEnumerableWithCount<UserData>> GetUserFollowersAsync(int userId, int pageNumber);
        Task<IEnumerableWithCount<UserData>> GetFollowRequestsAsync(int pageNumber);
        /// <summary>
        /// Returns only a number, so a badge can be shown without fetching the pages from
        /// GetFollowRequestsAsync.
        /// </summary>
        Task<int> GetFollowRequestsCountAsync();
        Task<IEnumerableWithCount<UserBlocked>> GetBlockedUsersAsync(int pageNumber);
        Task<IEnumerableWithCount<CollectionItem>> GetUserDedicationsAsync(int userId, int pageNumber);
        /// <summary>
        /// One call covers both directions through the follow flag, while blocking uses the
        /// separate BlockUserAsync and UnblockUserAsync.
        /// </summary>
        Task<bool> FollowUserAsync(int userId, bool follow);
        Task<bool> BlockUserAsync(int userId);
        Task<bool> UnblockUserAsync(int userId);
        Task<bool> AcceptFollowRequestAsync(int userId);
        Task<bool> RejectFollowRequestAsync(int userId);

        // SEARCH
        Task<SearchResult> Search(string textToSearch, string fType, string fPublisher, string fLanguage, int pageNumber);
        Task<IEnumerable<SuggestSearch>> SuggestSearch(string textToSearch);
        Task<IEnumerable<SuggestSearch>> SuggestAuthor(string textToSearch);
        Task<IEnumerable<SuggestSearch>> SuggestPublisher(string textToSearch);
        /// <summary>
        /// Returns a paged list, so a single barcode may match more than one item.
        /// </summary>
        Task<IEnumerableWithCount<CollectionItem>> SearchbyBarCode(string barCode, int pageNumber);
        Task<SearchResult> SearchUsers(string textToSearch, int pageNumber);
        Task<SearchResult> SearchLists(string textToSearch, int pageNumber);

        // LISTS
        Task<ListsSummary> GetListsSummaryAsync();
        Task<IEnumerableWithCount<ListBase>> GetListsAsync(CommonEnums.ListsCategory category, int pageNumber);
        Task<ListDetail> GetListDetailAsync(int listId, int filter);
        Task<IEnumerableWithCount<UserData>> GetListAlsoLikedAsync(int listId, int pageNumber);
        Task<IEnumerableWithCount<ListCollectionItem>> GetListIssuesAsync(int id, int filter, int pageNumber);
        Task<IEnumerableWithCount<Comment>> GetListCommentsAsync(int id, int pageNumber);
        /// <summary>
        /// The new list id is a nullable int inside ApiResult, so a missing id and the result
        /// wrapper both need checking.
        /// </summary>
        Task<ApiResult<int?>> CreateNewListAsync(NewUserList list);
        Task<bool> AddComicToListAsync(int listId, int comicId);
        Task<int?> UpdateListInfoAsync(UpdatedUserList list);
        /// <summary>
        /// Sends the whole comic list for a list together with a page count. The returned nullable
        /// int mirrors UpdateListInfoAsync.
        /// </summary>
        Task<int?> UpdateListComicsAsync(int listId, int pages, List<ListCollectionItem> comics);
        Task<bool> DeleteListAsync(int id);
        Task<bool> LikeList(int id);
        /// <summary>
        /// Returns an int, as CommentActivity does, rather than a bool.
        /// </summary>
        Task<int> CommentList(int id, CommentBase comment);

        // USER RATING
        Task<bool> AddComicToCollectionAsync(int comicId, bool owned);
        Task<bool> AddComicToWishListAsync(int comicId, bool wanted);
        Task<bool> ChangeComicVisibilityAsync(int comicId, bool hidden);
        Task<SeriesRefresh> AddSerieToCollectionAsync(int serieId);
        Task<bool> AddSerieToWishListAsync(int serieId, bool wanted);

        Task<bool> ReadComicAsync(int comicId, ComicRead readInfo);
        Task<bool> UnreadComicAsync(int comicId);

        /// <summary>
        /// Comic ratings are ints, while RateSerieAsync takes a double per ApiSeriesRate category.
        /// </summary>
        Task<bool> RateComicAsync(int comicId, int rate);
        Task<bool> ReviewComicAsync(int comicId, string review);

        Task<bool> AddAllSerieToCollection(int serieId);
        Task<bool> ReadSeriesOwnedComicsAsync(ReadOwnedComicsBatch series);
        /// <summary>
        /// Unlike ReadSeriesOwnedComicsAsync, which takes a batch object, this takes an id and a
        /// markAllComics flag and returns the updated SerieUserStatus.
        /// </summary>
        Task<SerieUserStatus> ReadSeriesComics(int id, bool markAllComics);

        /// <summary>
        /// comicId defaults to 0 and description and author default to empty strings, so a bare
        /// byte array is a valid call.
        /// </summary>
        Task<Dedication> UploadPhotoToGallery(byte[] bytes, int comicId = 0, string description = "", string author = "");
        Task<Dedication> UdpdateDedication(Dedication dedicationToUpdate);

        Task<MyComic> UpdateMyComic(int comicId, MyComic myComic);
        Task<bool> LogComicScanned(int comicId, string barcode);
        /// <summary>
        /// Returns ApiResult, while UpdateMyComic returns the MyComic directly.
        /// </summary>
        Task<ApiResult<MySerie>> UpdateMySerie(int serieId, MySerie myserie);

        Task<bool> ReviewSerieAsync(int serieId, string review);
        Task<bool> RateSerieAsync(int serieId, CommonEnums.ApiSeriesRate category, double rate);

        Task<ObservableCollection<Author>> GetComicAuthors(int comicId);

        Task<UserDetail> GetUserDetailAsync(int userId);
        Task<ObservableCollection<CollectionHeader>> GetUserCollectionSummarytAsync(int userId);
        Task<IEnumerableWithCount<MySeriesItem>> GetUserCollectionAsync(int userId, int pageNumber);
        Task<IEnumerableWithCount<CollectionItem>> GetUserCollectionComicsAsync(int userId, int serieId, CommonEnums.CollectionComics mode, int pageNumber);
        Task<IEnumerableWithCount<CollectionItem>> GetUserWishlistAsync(int userId, int pageNumber, CommonEnums.WishlistOrder order);
        /// <summary>
        /// The chosen order comes back inside ApiResult. GetUserWishlistAsync takes an order per
        /// call.
        /// </summary>
        Task<ApiResult<CommonEnums.WishlistOrder>> SetUserWishlistOrderAsync(CommonEnums.WishlistOrder order);
        Task<IEnumerableWithCount<UserData>> GetComicOwnersListAsync(int comicId, int pageNumber);
        Task<IEnumerableWithCount<ListBase>> GetComicListsAsync(int comicId, int pageNumber);
        /// <summary>
        /// isEdition tells the call how to read the editionId argument.
        /// </summary>
        Task<IEnumerableWithCount<UserData>> GetSeriesOwnersListAsync(int editionId, int pageNumber, bool isEdition);

        Task<CollectionHeader> GetUserListSummaryAsync(int userId);
        Task<IEnumerableWithCount<UserList>> GetUserListsLastUpdatedAsync(int pageNumber);
        Task<IEnumerableWithCount<ListBase>> GetUserCreatedListsAsync(int userId, int pageNumber);
        Task<IEnumerableWithCount<ListBase>> GetUserFavoriteListsAsync(int userId, int pageNumber);

        Task<IEnumerableWithCount<ExternalReview>> GetReviewsAsync(int pageNumber);

        // MY READING LIST
        Task<ReadingList> GetReadingList();
        /// <summary>
        /// Wrapped in ApiResult, so an empty or failed answer can be told apart from a comic.
        /// </summary>
        Task<ApiResult<ReadingListComic>> GetNextReadingAsync();
        Task<IEnumerableWithCount<ReadingListComic>> GetReadingListPendingAsync(int pageNumber);
        Task<bool> AddToReadingList(int editionId);
        /// <summary>
        /// The batch variants take lists of edition ids, and ReorderReadingListAsync takes the
        /// whole sequence rather than a single move.
        /// </summary>
        Task<bool> AddToReadingListBatch(List<int> editionIds);
        Task<bool> RemoveFromReadingList(int editionId);
        Task<bool> RemoveFromReadingListBatchAsync(List<int> editionIds);
        Task<bool> ReorderReadingListAsync(List<int> editionIds);
        /// <summary>
        /// The stored objective comes back as an int inside ApiResult.
        /// </summary>
        Task<ApiResult<int>> UpdateReadingObjectiveAsync(int objective);

        // SERIES
        Task<SeriesRefresh> RemoveSeriesFromLibraryAsync(int id);

        // RAFFLES
        Task<RaffleList> GetPublicRafflesAsync();

        /// <summary>
        /// Takes no desired state, unlike FollowUserAsync, so the raffle id alone decides the
        /// request.
        /// </summary>
        Task<bool> ChangeParticipationAsync(int idraffle);

        // NEWSFEED
        Task<IEnumerableWithCount<Activity>> GetAllActivityAsync(int pageNumber);
        Task<Activity> GetActivityDetailAsync(int activityID);
        Task<IEnumerableWithCount<CollectionItem>> GetActivityIssuesAsync(int activityID, int pageNumber);
        Task<int> CommentActivity(int id, CommentBase comment);

        // PUBLISHER
        Task<PublisherDetail> GetPublisherDetailAsync(int id, int newestSeries, int newestOneShots, int ongoing, int best, int nextReleases);
        /// <summary>
        /// The page parameter is named page here, not pageNumber as elsewhere.
        /// </summary>
        Task<IEnumerableWithCount<CollectionItem>> GetPublisherSeriesCollectionAsync(int id, CommonEnums.PublisherCollection mode, int page);

        // REGISTER
        Task<string> SendVerificationMailAsync();
        /// <summary>
        /// Each registration field has its own validation enum, and RegisterNewUserAsync returns a
        /// nullable new user id.
        /// </summary>
        Task<CommonEnums.NameValidation> RegisterNameCheckAsync(string name);
        Task<CommonEnums.NicknameValidation> RegisterNicknameCheckAsync(string nickname);
        Task<CommonEnums.EmailValidation> RegisterEmailCheckAsync(string email);
        Task<int?> RegisterNewUserAsync(UserRegister user);

        // PRO
        Task<int> ProPreorderAsync(string productId, int store);
        /// <summary>
        /// A committed subscription returns a UserData. A restore returns a
        /// SubscriptionRestoreResult.
        /// </summary>
        Task<UserData> ProCommitSubscriptionAsync(InAppPurchase purchase);
        Task<SubscriptionRestoreResult> ProRestoreSubscriptionAsync(RestoreSubscription purchase);
        /// <summary>
        /// Asks the server whether the store purchase is genuine.
        /// </summary>
        Task<bool> ProVerifyPurchase(VerifiedPurchase purchase);

        // SELRITRO BOX
        Task<MyBox> GetMyBoxAsync();
        Task<MyBoxEditionStatus> GetBoxEditionAsync(int serieId);
        /// <summary>
        /// filter is optional and defaults to null.
        /// </summary>
        Task<IEnumerableWithCount<BoxEdition>> GetBoxEditionsAsync(CommonEnums.BoxEditions editionsToShow, int pageNumber, string filter = null);
        Task<IEnumerable<BoxEdition>> GetMyBoxEditionsAsync();
        Task<MyBoxInProgress> StartBoxCreationAsync();
        /// <summary>
        /// CancelBoxAsync returns the box state inside ApiResult.
        /// </summary>
        Task<ApiResult<MyBox>> CancelBoxAsync();
        Task<BoxResponseBase> RemoveBoxComicAsync(int comicId);
        /// <summary>
        /// Takes no id, unlike RemoveBoxComicAsync.
        /// </summary>
        Task<BoxResponseBase> UndoRemovedBoxComicAsync();
        Task<AddSerieBoxResponse> AddSerieToBoxAsync(int serieId);
        Task<bool> UpdateBoxEditionStatusAsync(int editionId, CommonEnums.BoxItemStatus newStatus);
        Task<bool> RemoveBoxEditionAsync(int editionId);
        Task<bool> UpdateBoxAddressAsync(UserAddress address);
        Task<IEnumerable<Province>> GetProvincesAsync();
        Task<bool> UpdateBoxShippingAsync(CommonEnums.ShippingMode mode);
        Task<PaymentResult<UserPayment>> UpdateBoxPaymentAsync(NewUserPayment newPayment);
        /// <summary>
        /// Each payment step has a plain variant and a Capture variant, and PayBoxCaptureAsync also
        /// takes a token string.
        /// </summary>
        Task<PaymentResult<UserPayment>> UpdateBoxPaymentCaptureAsync(NewUserPayment newPayment);
        Task<PaymentResult<object>> PayBoxAsync();
        Task<PaymentResult<object>> PayBoxCaptureAsync(string token);
        Task<BoxSettings> GetBoxSettings();

        // AUTHOR DETAIL
        Task<AuthorDetail> GetAuthorDetailAsync(int id);
        Task<IEnumerableWithCount<DedicationDetail>> GetAuthorDedicationsAsync(int id, int pageNumber);
        Task<IEnumerableWithCount<CollectionItem>> GetAuthorOwnedComicsAsync(int id, int pageNumber);
        Task<IEnumerableWithCount<CollectionItem>> GetAuthorEditionComicsAsync(int idauthor, int idedition, CommonEnums.ListOrder order, int pageNumber);
        Task<AuthorEditionsDetail> GetAuthorEditionsDetailAsync(int idauthor, int pageNumber);
        /// <summary>
        /// Language and publisher ids are optional nullable filters that default to null.
        /// </summary>
        Task<IEnumerableWithCount<CollectionItem>> GetAuthorEditionsListAsync(int idauthor, int pageNumber, int? idlanguage = null, int? idpublisher = null);
    }
}
