/*
 * Holds the app's shared configuration as one static class: screen and layout measurements filled
 * in at run time, the signed-in user's data, web page paths, REST endpoint templates, token
 * request parameter names, stored-setting keys, and colour resource keys. Nearly all endpoint
 * paths are built by joining the private WEB_API_VERSION to a relative path, so changing that one
 * value moves every versioned call together. Many templates hold composite-format slots such as
 * {0} and {1} that callers fill with string.Format. The mutable members are plain static state
 * with no synchronisation, so whatever is written last is what every reader sees.
 * NavigationBarHeight is the one computed value that reads that run-time state.
 */
using Selritro.Core.Models;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Common
{
    /// <summary>
    /// Every member is static, so there is one copy per process. A setter call from any page
    /// changes what all other code reads afterwards, and nothing guards against concurrent writes.
    /// </summary>
    public static class CommonSettings
    {
        /// <summary>
        /// Both safe-space insets start at 0 and are added to the base bar height in
        /// NavigationBarHeight. Until the host sets them, the bar height is the bare platform
        /// value.
        /// </summary>
        public static float TopSafeSpace { get; set; } = 0;
        public static float BottomSafeSpace { get; set; } = 0;

        /// <summary>
        /// Has no initializer, so it reads 0 until assigned. The same holds for AdHeight, AdWidth
        /// and DpiToPixelFactor below, so any code that divides by these before start-up sets them
        /// gets an infinity or NaN rather than an exception, because float division does not throw.
        /// </summary>
        public static float Screenwidth { get; set; }

        public static float AdHeight { get; set; }

        public static float AdWidth { get; set; }

        public static float DpiToPixelFactor { get; set; }

        /// <summary>
        /// Reference-typed and uninitialised, so it stays null until login data is assigned.
        /// Readers must handle the signed-out case. CurrentUserLogged follows the same rule.
        /// </summary>
        public static LoginData LoginData { get; set; }

        public static UserLogged CurrentUserLogged { get; set; }

        /// <summary>
        /// Defaults to false because no initializer is given.
        /// </summary>
        public static bool ManageCustomNavigation { get; set; }

        /// <summary>
        /// Typed as object, so callers must cast it to whatever they stored. It is null until set.
        /// </summary>
        public static object RegistrationId { get; set; }

        public static string AppStateString { get; set; }

        /// <summary>
        /// IsNewVersion, CurrentVersionNumber and LastLoadVersionNumber are plain settable state.
        /// Nothing in this class compares them, so whatever decides that a version is new does so
        /// outside this class and writes the result here.
        /// </summary>
        public static bool IsNewVersion { get; set; }

        public static string CurrentVersionNumber { get; set; }

        public static string LastLoadVersionNumber { get; set; }

        /// <summary>
        /// Defaults to 220 and can be overwritten at run time. Everything that reads it after a
        /// change sees the new length.
        /// </summary>
        public static int PageAnimationLength { get; set; } = 220;

        /// <summary>
        /// Unlike CurrentVersionNumber, this is a getter with a fixed literal, so it can only
        /// change by editing this line.
        /// </summary>
        public static string AppNewsVersionNumber { get => "1.2.47"; }

        public static bool IsNewUserFirstSession { get; set; } = false;

        /// <summary>
        /// Both image delays start at 0, meaning no wait, until something assigns them.
        /// </summary>
        public static int ImageLoadDelay { get; set; } = 0;

        public static int ImageCachedLoadDelay { get; set; } = 0;

        #region Web links

        /// <summary>
        /// Base of the public website. The paths that follow begin with "/" and carry no host,
        /// while SELRITRO_WEB_HELP, SELRITRO_WEB_REPORT and the two about links are complete
        /// absolute addresses.
        /// </summary>
        public static string SELRITRO_WEB { get => "https://www.comicshelf.example"; }

        public static string SELRITRO_WEB_USER_ACCOUNT { get => "/micuenta/misdatos.aspx"; }

        public static string SELRITRO_WEB_PRIVACY { get => "/p/privacy"; }

        public static string SELRITRO_WEB_TERMSOFUSE { get => "/p/tos"; }

        public static string SELRITRO_WEB_COOKIES { get => "/p/cookies"; }

        public static string SELRITRO_WEB_BAGS_SHOP { get => "/shop"; }

        public static string SELRITRO_WEB_LANGUAGE_SETTINGS { get => "/micuenta/languageandregion.aspx"; }

        /// <summary>
        /// Holds a {0} slot, so it must go through string.Format with one argument before use.
        /// Formatting with no arguments throws FormatException.
        /// </summary>
        public static string SELRITRO_WEB_NEWCOLLECTION { get => "/newedition?s={0}"; }

        public static string SELRITRO_WEB_MY_BOX { get => "/mybox"; }

        public static string SELRITRO_WEB_BOX_TERMSOFUSE { get => "/p/box-tos"; }

        public static string SELRITRO_WEB_HELP { get => "https://support.comicshelf.example/hc"; }

        public static string SELRITRO_WEB_REPORT { get => "https://support.comicshelf.example/hc/requests/new"; }

        /// <summary>
        /// The three raffle links are public static fields, not getter-only properties. Unlike
        /// their neighbours they can be reassigned by any code. SELRITRO_WEB_RAFFLES_HELP is
        /// absolute while the other two are relative.
        /// </summary>
        public static string SELRITRO_WEB_RAFFLES = "/iwantfreecomics";

        public static string SELRITRO_WEB_RAFFLES_TERMS = "/p/conditions_raffle";

        public static string SELRITRO_WEB_RAFFLES_HELP = "https://support.comicshelf.example/hc/articles/207819915";

        public static string SELRITRO_WEB_ABOUT_READING_LIST { get => "https://support.comicshelf.example/hc/articles/207112379"; }

        public static string SELRITRO_WEB_ABOUT_BOX { get => "https://support.comicshelf.example/hc/categories/360001116913"; }

        #endregion

        #region Web Services

        /// <summary>
        /// The six ad unit identifiers are mutable fields, split by ad kind and by Android or iOS.
        /// The caller has to pick the one that matches its platform.
        /// </summary>
        public static string ADS_BANNER_ID_ANDROID = "YOUR_ADS_BANNER_ID_ANDROID";

        public static string ADS_BANNER_ID_IOS = "YOUR_ADS_BANNER_ID_IOS";

        public static string ADS_INTERSTITIAL_ID_ANDROID = "YOUR_ADS_INTERSTITIAL_ID_ANDROID";

        public static string ADS_INTERSTITIAL_ID_IOS = "YOUR_ADS_INTERSTITIAL_ID_IOS";

        public static string ADS_REWARDEDVIDEO_ID_ANDROID = "YOUR_ADS_REWARDEDVIDEO_ID_ANDROID";

        public static string ADS_REWARDEDVIDEO_ID_IOS = "YOUR_ADS_REWARDEDVIDEO_ID_IOS";

        public static string SELRITRO_APP_ID { get => "YOUR_APP_ID"; }

        public static string SELRITRO_APP_SECRET { get => "YOUR_APP_SECRET"; }

        //Settings
        public static int MILISECONDS_TO_WAIT_SEARCH = 300;
        public static int ANDROID_LOLLIPOP = 21;
        /// <summary>
        /// The two notification parameter names form a pair: one names the kind of target and the
        /// other its identifier. Changing either here changes the key the code looks up.
        /// </summary>
        public static string NOTIFICATION_TARGETTYPE_PARAMETERNAME = "targettype";
        public static string NOTIFICATION_TARGETID_PARAMETERNAME = "targetid";
        /// <summary>
        /// Store product identifiers for the yearly and monthly plans. They must match the
        /// identifiers registered with the store byte for byte.
        /// </summary>
        public static string PRODUCT_PRO_YEARLY = "selritro.pro.yearly";
        public static string PRODUCT_PRO_MONTHLY = "selritro.pro.monthly";
        //API
        /// <summary>
        /// Settable so that the host can point the app at another API server.
        /// </summary>
        public static string WEB_API_URI { get; set; } = "https://api.comicshelf.example";
        /// <summary>
        /// Getter-only, unlike WEB_API_URI above. Pointing the API at another server does not move
        /// image loading, and both avatar and flag prefixes are derived from this value on each
        /// read.
        /// </summary>
        public static string WEB_IMAGE_URI { get => "https://img.comicshelf.example"; }
        /// <summary>
        /// Ends without a trailing slash, whereas PREFIX_FLAG_IMAGE ends with one. Whatever is
        /// appended to the avatar prefix must supply its own separator.
        /// </summary>
        public static string PREFIX_AVATAR_USER_IMAGE { get => WEB_IMAGE_URI + "/avatar"; }
        public static string PREFIX_FLAG_IMAGE { get => WEB_IMAGE_URI + "/lang/"; }
        /// <summary>
        /// Private, so only the endpoint getters in this class see it. Each of them concatenates
        /// "/" + this + path on every access. For example, WEB_API_GET_ME_URI yields "/v1.18/me".
        /// </summary>
        private static string WEB_API_VERSION { get => "v1.18"; }

        /// <summary>
        /// An int, kept separate from WEB_API_TOKEN_VERSION_PARAMETER_NAME below. Code that sends
        /// it has to convert it to text itself.
        /// </summary>
        public static int WEB_API_TOKEN_VERSION { get => 2; }

        /// <summary>
        /// The only API path here without the version segment, so it stays fixed when
        /// WEB_API_VERSION changes.
        /// </summary>
        public static string WEB_API_GET_LOGIN_URI { get => "/token"; }
        
        #region User
        public static string WEB_API_GET_ME_URI { get => "/" + WEB_API_VERSION + "/me"; }

        public static string WEB_API_GET_UPDATE_SETTINGS_URI { get => "/" + WEB_API_VERSION + "/me/settings/updatepush"; }

        /// <summary>
        /// string.Format turns a bool argument into "True" or "False", capitalised. Passing true
        /// gives "/v1.18/me/settings/updateprivacy?isprivate=True". A lowercase value has to be
        /// passed as a string.
        /// </summary>
        public static string WEB_API_POST_UPDATE_SETTINGS_PRIVACY_URI { get => "/" + WEB_API_VERSION + "/me/settings/updateprivacy?isprivate={0}"; }
        
        public static string WEB_API_POST_ME_UPDATE_PROFILE { get => "/" + WEB_API_VERSION + "/me/updateprofile"; }

        public static string WEB_API_POST_ME_ACTIVATE_TOKEN { get => "/" + WEB_API_VERSION + "/me/activatetoken"; }

        public static string WEB_API_POST_RESTORE_PASSWORD { get => "/" + WEB_API_VERSION + "/me/restorepassword"; }

        public static string WEB_API_POST_ME_DELETEACCOUNT { get => "/" + WEB_API_VERSION + "/me/deleteaccount"; }

        public static string WEB_API_POST_ME_NOTIFICATIONS_REGISTER { get => "/" + WEB_API_VERSION + "/me/notifications/register"; }

        public static string WEB_API_POST_ME_NOTIFICATIONS_UNREGISTER { get => "/" + WEB_API_VERSION + "/me/notifications/unregister"; }

        #endregion

        #region Next releases
        public static string WEB_API_GET_NEXTRELEASES_URI { get => "/" + WEB_API_VERSION + "/nextreleases"; }
        /// <summary>
        /// The two slots are category then page. string.Format(WEB_API_GET_NEXTRELEASES_LIST_URI,
        /// 3, 2) gives "/v1.18/nextreleases/list?catid=3&amp;page=2". Swapping the arguments
        /// silently requests the wrong category rather than failing.
        /// </summary>
        public static string WEB_API_GET_NEXTRELEASES_LIST_URI { get => "/" + WEB_API_VERSION + "/nextreleases/list?catid={0}&page={1}"; }
        public static string WEB_API_GET_NEXTRELEASES_PUBLISHER_LIST_URI { get => "/" + WEB_API_VERSION + "/nextreleases/publisher?publisherid={0}&page={1}"; }
        public static string WEB_API_GET_NEXTRELEASES_FILTERS_URI { get => "/" + WEB_API_VERSION + "/nextreleases/filters"; }
        #endregion

        #region Discover
        public static string WEB_API_GET_DISCOVER_URI { get => "/" + WEB_API_VERSION + "/discover"; }

        public static string WEB_API_GET_DISCOVER_LIST_URI { get => "/" + WEB_API_VERSION + "/discover/list?catid={0}&page={1}"; }
        #endregion

        #region Comic
        /// <summary>
        /// Here {0} sits in the path itself rather than the query. An id of 42 becomes
        /// "/v1.18/comic/42", and any slash inside the argument would add a path segment.
        /// </summary>
        public static string WEB_API_GET_COMIC_DETAIL_URI { get => "/" + WEB_API_VERSION + "/comic/{0}"; }

        public static string WEB_API_GET_COMIC_USER_STATUS_URI { get => "/" + WEB_API_VERSION + "/comic/userstatus?id={0}"; }

        public static string WEB_API_GET_COMIC_GALLERY_URI { get => "/" + WEB_API_VERSION + "/comic/gallery?id={0}"; }

        public static string WEB_API_GET_COMIC_REVIEWS_URI { get => "/" + WEB_API_VERSION + "/comic/reviews?id={0}&page={1}"; }

        public static string WEB_API_GET_COMIC_SHOPS_URI { get => "/" + WEB_API_VERSION + "/comic/shops?id={0}"; }

        /// <summary>
        /// Produces exactly the same string as WEB_API_POST_COMIC_UPDATE_MY_COMIC_URI. The two
        /// names differ only in the GET or POST prefix, so the request the caller makes is what
        /// tells them apart.
        /// </summary>
        public static string WEB_API_GET_MY_COMIC_URI { get => "/" + WEB_API_VERSION + "/comic/mycomic?id={0}"; }

        public static string WEB_API_GET_COMIC_AUTHORS_URI { get => "/" + WEB_API_VERSION + "/comic/authors?id={0}"; }

        public static string WEB_API_GET_COMIC_OWNERS_URI { get => "/" + WEB_API_VERSION + "/comic/owners?id={0}&page={1}"; }

        public static string WEB_API_GET_COMIC_LISTS_URI { get => "/" + WEB_API_VERSION + "/comic/lists?id={0}&page={1}"; }

        public static string WEB_API_POST_COMIC_READ_URI { get => "/" + WEB_API_VERSION + "/comic/read?id={0}"; }

        public static string WEB_API_POST_COMIC_UNREAD_URI { get => "/" + WEB_API_VERSION + "/comic/unread?id={0}"; }

        public static string WEB_API_POST_COMIC_RATE_URI { get => "/" + WEB_API_VERSION + "/comic/rate?id={0}"; }

        public static string WEB_API_POST_COMIC_REVIEW_URI { get => "/" + WEB_API_VERSION + "/comic/review?id={0}"; }

        /// <summary>
        /// The owned, wanted and hidden flags in these three templates are filled the same way as
        /// isprivate above. A bool argument yields "True" or "False".
        /// </summary>
        public static string WEB_API_POST_COMIC_ADD_TO_COLLECTION_URI { get => "/" + WEB_API_VERSION + "/comic/owned?id={0}&owned={1}"; }

        public static string WEB_API_POST_COMIC_ADD_TO_WISH_LIST_URI { get => "/" + WEB_API_VERSION + "/comic/wanted?id={0}&wanted={1}"; }

        public static string WEB_API_POST_COMIC_CHANGE_VISIBILITY_URI { get => "/" + WEB_API_VERSION + "/comic/hide?id={0}&hidden={1}"; }

        public static string WEB_API_POST_COMIC_UPDATE_MY_COMIC_URI { get => "/" + WEB_API_VERSION + "/comic/mycomic?id={0}"; }

        /// <summary>
        /// The barcode is inserted as-is, because string.Format does no URL escaping. Characters
        /// such as '&amp;' or spaces in the code must be escaped by the caller first.
        /// </summary>
        public static string WEB_API_POST_COMIC_SCANNED { get => "/" + WEB_API_VERSION + "/comic/scanned?id={0}&barcode={1}"; }

        /// <summary>
        /// Same path as WEB_API_POST_UPLOAD_GALLERY_URI but with a comicid query. One template ties
        /// the upload to a comic and the other does not.
        /// </summary>
        public static string WEB_API_POST_UPLOAD_MICOMIC_GALLERY_URI { get => "/" + WEB_API_VERSION + "/gallery/add?comicid={0}"; }

        public static string WEB_API_POST_UPLOAD_GALLERY_URI { get => "/" + WEB_API_VERSION + "/gallery/add"; }

        public static string WEB_API_POST_UPDATE_GALLERY_URI { get => "/" + WEB_API_VERSION + "/gallery/update?id={0}"; }

        #endregion

        #region Series
        public static string WEB_API_GET_SERIES_DETAIL_URI { get => "/" + WEB_API_VERSION + "/series/{0}"; }

        public static string WEB_API_GET_SERIES_REFRESH_URI { get => "/" + WEB_API_VERSION + "/series/refresh?id={0}"; }

        /// <summary>
        /// Four slots in the order id, mode, order, page. The unread variant below drops mode, so
        /// its page moves to {2}. Reusing an argument list across the two shifts every value into
        /// the wrong slot.
        /// </summary>
        public static string WEB_API_GET_SERIES_COMICS_URI { get => "/" + WEB_API_VERSION + "/series/issues?id={0}&mode={1}&order={2}&page={3}"; }

        public static string WEB_API_GET_SERIES_UNREAD_COMICS_URI { get => "/" + WEB_API_VERSION + "/series/unreadissues?id={0}&order={1}&page={2}"; }

        public static string WEB_API_GET_SERIES_REVIEWS_URI { get => "/" + WEB_API_VERSION + "/series/reviews?id={0}&page={1}"; }

        /// <summary>
        /// Takes a series id and an edition id, in that order, before the page.
        /// </summary>
        public static string WEB_API_GET_SERIES_ALL_REVIEWS_URI { get => "/" + WEB_API_VERSION + "/series/allreviews?idserie={0}&idedition={1}&page={2}"; }

        /// <summary>
        /// Unlike most templates here, page is {1} and edition is {2}, so the edition comes after
        /// the page in the argument list.
        /// </summary>
        public static string WEB_API_GET_SERIES_OWNERS_URI { get => "/" + WEB_API_VERSION + "/series/owners?id={0}&page={1}&edition={2}"; }

        public static string WEB_API_POST_ADD_SERIE_ALL_TO_COLLECTION_URI { get => "/" + WEB_API_VERSION + "/series/ownedall?id={0}"; }

        public static string WEB_API_POST_ADD_SERIE_TO_WHIS_LIST_URI { get => "/" + WEB_API_VERSION + "/series/wanted?id={0}&wanted={1}"; }

        public static string WEB_API_POST_SERIE_UPDATE_URI { get => "/" + WEB_API_VERSION + "/series/myseries?id={0}"; }

        public static string WEB_API_POST_SERIE_REVIEW_URI { get => "/" + WEB_API_VERSION + "/series/review?id={0}"; }

        /// <summary>
        /// Category and rate are both query slots. The whole rating is carried in the address
        /// rather than in a request body.
        /// </summary>
        public static string WEB_API_POST_SERIE_RATE_URI { get => "/" + WEB_API_VERSION + "/series/rate?id={0}&category={1}&rate={2}"; }

        /// <summary>
        /// Takes no slots, so the batch content has to travel outside the address.
        /// </summary>
        public static string WEB_API_POST_SERIE_READ_OWNED_BATCH_URI { get => "/" + WEB_API_VERSION + "/series/readownedbatch"; }
        
        public static string WEB_API_POST_SERIE_READ_COMICS_URI { get => "/" + WEB_API_VERSION + "/series/readcomics?id={0}&all={1}"; }

        #endregion

        #region My Collection
        public static string WEB_API_GET_MY_COLLECTION_STADISTIC_URI { get => "/" + WEB_API_VERSION + "/mycollection/stadistics"; }

        public static string WEB_API_GET_MY_COLLECTION_HOME_URI { get => "/" + WEB_API_VERSION + "/mycollection"; }

        public static string WEB_API_POST_MY_COLLECTION_COMICS_URI { get => "/" + WEB_API_VERSION + "/mycollection/comics?page={0}"; }
        
        public static string WEB_API_POST_MY_COLLECTION_COMICS_SEARCH_URI { get => "/" + WEB_API_VERSION + "/mycollection/comics/search?page={0}"; }
        
        public static string WEB_API_GET_MY_COLLECTION_SERIES_URI { get => "/" + WEB_API_VERSION + "/mycollection/series?page={0}"; }
        
        public static string WEB_API_GET_MY_COLLECTION_SERIES_SEARCH_URI { get => "/" + WEB_API_VERSION + "/mycollection/series/search?page={0}"; }
        
        public static string WEB_API_POST_MY_COLLECTION_GALLERY_URI { get => "/" + WEB_API_VERSION + "/mycollection/gallery?page={0}"; }

        public static string WEB_API_GET_MY_COLLECTION_MY_PLACES_URI { get => "/" + WEB_API_VERSION + "/mycollection/myplaces"; }

        public static string WEB_API_GET_MY_COLLECTION_READING_LIST { get => "/" + WEB_API_VERSION + "/mycollection/readinglist"; }
        
        public static string WEB_API_GET_MY_COLLECTION_READING_LIST_NEXT { get => "/" + WEB_API_VERSION + "/mycollection/readinglist/next"; }

        public static string WEB_API_GET_MY_COLLECTION_READING_LIST_PENDING { get => "/" + WEB_API_VERSION + "/mycollection/readinglist/pending?page={0}"; }

        public static string WEB_API_GET_MY_COLLECTION_READING_LIST_DISCOVER_URI { get => "/" + WEB_API_VERSION + "/mycollection/readinglist/discover"; }

        /// <summary>
        /// The sized variant below uses the same path with an extra pagesize slot at {1}. Choosing
        /// between them decides whether the page size is left to the server.
        /// </summary>
        public static string WEB_API_GET_MY_COLLECTION_READING_HISTORY_URI { get => "/" + WEB_API_VERSION + "/mycollection/readinghistory?iduser={0}"; }

        public static string WEB_API_GET_MY_COLLECTION_READING_HISTORY_WITH_SIZE_URI { get => "/" + WEB_API_VERSION + "/mycollection/readinghistory?iduser={0}&pagesize={1}"; }

        public static string WEB_API_GET_MY_COLLECTION_READING_STATISTICS_URI { get => "/" + WEB_API_VERSION + "/mycollection/readingstatistics?iduser={0}&page={1}"; }

        /// <summary>
        /// Start and end are {1} and {2}. If DateTime values are passed, string.Format renders them
        /// with the current culture's format, so the text sent depends on device settings unless
        /// the caller formats them first. The share template's date slot below behaves the same
        /// way.
        /// </summary>
        public static string WEB_API_GET_MY_COLLECTION_READ_COMICS_URI { get => "/" + WEB_API_VERSION + "/mycollection/readcomics?iduser={0}&start={1}&end={2}&page={3}"; }

        public static string WEB_API_GET_MY_COLLECTION_READ_COMICS_SHARE_URL_URI { get => "/" + WEB_API_VERSION + "/mycollection/readcomics/share?date={0}"; }

        public static string WEB_API_POST_MY_COLLECTION_READING_LIST_ADD { get => "/" + WEB_API_VERSION + "/mycollection/readinglist/add?idedition={0}"; }

        /// <summary>
        /// The add, remove and reorder batch templates carry no slots, while the single add and
        /// remove forms take one edition id.
        /// </summary>
        public static string WEB_API_POST_MY_COLLECTION_READING_LIST_ADD_BATCH { get => "/" + WEB_API_VERSION + "/mycollection/readinglist/addbatch"; }

        public static string WEB_API_POST_MY_COLLECTION_READING_LIST_REMOVE { get => "/" + WEB_API_VERSION + "/mycollection/readinglist/remove?idedition={0}"; }

        public static string WEB_API_POST_MY_COLLECTION_READING_LIST_REMOVE_BATCH { get => "/" + WEB_API_VERSION + "/mycollection/readinglist/removebatch"; }

        public static string WEB_API_POST_MY_COLLECTION_READING_LIST_REORDER { get => "/" + WEB_API_VERSION + "/mycollection/readinglist/reorder"; }

        public static string WEB_API_POST_MY_COLLECTION_READING_OBJECTIVE_URI { get => "/" + WEB_API_VERSION + "/mycollection/readingobjective?objective={0}"; }

        public static string WEB_API_POST_MY_COLLECTION_SERIES_REMOVE { get => "/" + WEB_API_VERSION + "/mycollection/series/remove?id={0}"; }

        #endregion

        #region User

        public static string WEB_API_GET_USER_FOLLOWING_LIST_URI { get => "/" + WEB_API_VERSION + "/user/following?id={0}&page={1}"; }

        public static string WEB_API_GET_USER_FOLLOWERS_LIST_URI { get => "/" + WEB_API_VERSION + "/user/followers?id={0}&page={1}"; }

        public static string WEB_API_GET_USER_FOLLOW_REQUESTS_URI { get => "/" + WEB_API_VERSION + "/user/followrequests?page={0}"; }

        public static string WEB_API_GET_USER_FOLLOW_REQUESTS_COUNT_URI { get => "/" + WEB_API_VERSION + "/user/followrequests/count"; }

        public static string WEB_API_GET_USER_BLOCKED_USERS_URI { get => "/" + WEB_API_VERSION + "/user/blockedusers?page={0}"; }

        /// <summary>
        /// Follow is a bool slot, filled as "True" or "False" by string.Format. The same path both
        /// follows and unfollows.
        /// </summary>
        public static string WEB_API_POST_USER_FOLLOW_URI { get => "/" + WEB_API_VERSION + "/user/follow?id={0}&follow={1}"; }

        public static string WEB_API_POST_USER_BLOCK_URI { get => "/" + WEB_API_VERSION + "/user/block?id={0}"; }

        public static string WEB_API_POST_USER_UNBLOCK_URI { get => "/" + WEB_API_VERSION + "/user/unblock?id={0}"; }

        public static string WEB_API_POST_USER_ACCEPT_FOLLOW_URI { get => "/" + WEB_API_VERSION + "/user/followrequests/accept?id={0}"; }

        public static string WEB_API_POST_USER_REJECT_FOLLOW_URI { get => "/" + WEB_API_VERSION + "/user/followrequests/reject?id={0}"; }

        public static string WEB_API_POST_USER_SEND_VERIFICATION_MAIL { get => "/" + WEB_API_VERSION + "/user/sendverificationmail"; }

        #endregion

        #region Search

        /// <summary>
        /// Five slots: query, type, publisher, language, page. The query text is not escaped by
        /// string.Format, so a search for "a&amp;b" would split into an extra parameter unless the
        /// caller escapes it. The suggest, barcode, users and lists templates below share this rule
        /// for their q slot.
        /// </summary>
        public static string WEB_API_GET_SEARCH_URI { get => "/" + WEB_API_VERSION + "/search?q={0}&ftype={1}&fpub={2}&flang={3}&page={4}"; }

        public static string WEB_API_GET_SUGGEST_SEARCH_URI { get => "/" + WEB_API_VERSION + "/search/suggest?q={0}"; }

        public static string WEB_API_GET_SUGGEST_AUTHOR_URI { get => "/" + WEB_API_VERSION + "/search/suggest/author?q={0}"; }

        public static string WEB_API_GET_SUGGEST_PUBLISHER_URI { get => "/" + WEB_API_VERSION + "/search/suggest/publisher?q={0}"; }

        public static string WEB_API_GET_SEARCH_BY_BARCODE_URI { get => "/" + WEB_API_VERSION + "/search/barcode?q={0}"; }

        public static string WEB_API_GET_SEARCH_USERS_URI { get => "/" + WEB_API_VERSION + "/search/users?q={0}&page={1}"; }

        public static string WEB_API_GET_SEARCH_LISTS_URI { get => "/" + WEB_API_VERSION + "/search/lists?q={0}&page={1}"; }

        #endregion

        #region User

        public static string WEB_API_GET_USER_DETAIL_URI { get => "/" + WEB_API_VERSION + "/user/{0}"; }

        public static string WEB_API_GET_USER_COLLECTION_SUMMARY_URI { get => "/" + WEB_API_VERSION + "/user/collectionsummary?id={0}"; }

        public static string WEB_API_GET_USER_COLLECTION_LIST_URI { get => "/" + WEB_API_VERSION + "/user/collection?id={0}&page={1}"; }

        /// <summary>
        /// Four slots: user id, series id, mode, page. The series parameter is spelled seriesId
        /// here, unlike the lowercase names elsewhere.
        /// </summary>
        public static string WEB_API_GET_USER_COLLECTION_COMICS_LIST_URI { get => "/" + WEB_API_VERSION + "/user/collection/comics?id={0}&seriesId={1}&mode={2}&page={3}"; }

        /// <summary>
        /// Order comes last at {2}, after the page.
        /// </summary>
        public static string WEB_API_GET_USER_COLLECTION_WISHLIST_URI { get => "/" + WEB_API_VERSION + "/user/wishlist?id={0}&page={1}&order={2}"; }

        public static string WEB_API_GET_USER_DEDICATIONS_LIST_URI { get => "/" + WEB_API_VERSION + "/user/dedications?id={0}&page={1}"; }

        public static string WEB_API_GET_USER_LIST_SUMMARY_URI { get => "/" + WEB_API_VERSION + "/user/lists?id={0}"; }

        public static string WEB_API_GET_USER_LISTS_LAST_UPDATED_URI { get => "/" + WEB_API_VERSION + "/user/lists/lastupdated?page={0}"; }

        public static string WEB_API_POST_USER_WISHLIST_ORDER_URI { get => "/" + WEB_API_VERSION + "/user/wishlist/order?order={0}"; }
        #endregion

        #region Public lists
        public static string WEB_API_GET_LISTS_SUMMARY_URI { get => "/" + WEB_API_VERSION + "/userlists"; }

        public static string WEB_API_GET_LISTS_URI { get => "/" + WEB_API_VERSION + "/userlists/category?catid={0}&page={1}"; }

        /// <summary>
        /// Mixes a path slot, the list id, with a query slot, the filter, so both arguments are
        /// always required.
        /// </summary>
        public static string WEB_API_GET_LIST_DETAIL_URI { get => "/" + WEB_API_VERSION + "/list/{0}?filter={1}"; }

        public static string WEB_API_GET_LIST_ALSO_LIKED_URI { get => "/" + WEB_API_VERSION + "/list/alsoliked?id={0}&page={1}"; }

        public static string WEB_API_GET_LIST_ISSUES_URI { get => "/" + WEB_API_VERSION + "/list/issues?id={0}&filter={1}&page={2}"; }

        public static string WEB_API_GET_LIST_USER_CREATED_URI { get => "/" + WEB_API_VERSION + "/list/usercreated?id={0}&page={1}"; }

        public static string WEB_API_GET_LIST_USER_FAVORITE_URI { get => "/" + WEB_API_VERSION + "/list/userfavorite?id={0}&page={1}"; }

        public static string WEB_API_GET_LIST_COMMENTS_URI { get => "/" + WEB_API_VERSION + "/list/comments?id={0}&page={1}"; }

        public static string WEB_API_GET_REVIEWS_URI { get => "/" + WEB_API_VERSION + "/reviews?page={0}"; }

        public static string WEB_API_POST_CREATE_LIST_URI { get => "/" + WEB_API_VERSION + "/list/create"; }

        public static string WEB_API_POST_LIST_ADD_COMIC_URI { get => "/" + WEB_API_VERSION + "/list/addcomic?id={0}&comicid={1}"; }

        public static string WEB_API_POST_LIST_UPDATE_INFO_URI { get => "/" + WEB_API_VERSION + "/list/updateinfo"; }

        /// <summary>
        /// The second slot is named pages, not page, and is set alongside the list id.
        /// </summary>
        public static string WEB_API_POST_LIST_UPDATE_COMICS_URI { get => "/" + WEB_API_VERSION + "/list/updatecomics?id={0}&pages={1}"; }

        public static string WEB_API_POST_DELETE_LIST_URI { get => "/" + WEB_API_VERSION + "/list/delete?id={0}"; }

        public static string WEB_API_POST_LIKE_LIST_URI { get => "/" + WEB_API_VERSION + "/list/like?id={0}"; }

        public static string WEB_API_POST_COMMENT_LIST_URI { get => "/" + WEB_API_VERSION + "/list/comment?id={0}"; }

        #endregion

        #region Raffles

        public static string WEB_API_GET_PUBLIC_RAFFLES { get => "/" + WEB_API_VERSION + "/raffle/public"; }

        public static string WEB_API_POST_RAFFLE_CHANGE_PARTICIPATION { get => "/" + WEB_API_VERSION + "/raffle/changeparticipation?id={0}"; }

        #endregion
        #region Notifications
        public static string WEB_API_GET_NOTIFICATIONS_ACTIVITY_ALL { get => "/" + WEB_API_VERSION + "/notifications/activity/all?page={0}"; }

        public static string WEB_API_GET_NOTIFICATIONS_ACTIVITY_DETAIL { get => "/" + WEB_API_VERSION + "/notifications/activity?id={0}"; }

        public static string WEB_API_GET_NOTIFICATIONS_ACTIVITY_ISSUES { get => "/" + WEB_API_VERSION + "/notifications/activity/issues?id={0}&page={1}"; }

        public static string WEB_API_POST_COMMENT_ACTIVITY { get => "/" + WEB_API_VERSION + "/notifications/activity/comment?id={0}"; }
        #endregion

        #region Register

        public static string WEB_API_POST_REGISTER_NAME_CHECK_URI { get => "/" + WEB_API_VERSION + "/register/namecheck"; }

        public static string WEB_API_POST_REGISTER_NICKNAME_CHECK_URI { get => "/" + WEB_API_VERSION + "/register/nicknamecheck"; }

        public static string WEB_API_POST_REGISTER_EMAIL_CHECK_URI { get => "/" + WEB_API_VERSION + "/register/emailcheck"; }

        public static string WEB_API_POST_REGISTER_NEW_USER_URI { get => "/" + WEB_API_VERSION + "/register/newuser"; }
        #endregion

        #region Pro

        public static string WEB_API_POST_PRO_PREORDER { get => "/" + WEB_API_VERSION + "/pro/preorder?productId={0}&store={1}"; }

        public static string WEB_API_POST_PRO_SUBSCRIBE { get => "/" + WEB_API_VERSION + "/pro/subscribe"; }

        public static string WEB_API_POST_PRO_RESTORE { get => "/" + WEB_API_VERSION + "/pro/restore"; }

        public static string WEB_API_POST_PRO_VERIFY { get => "/" + WEB_API_VERSION + "/pro/verify"; }

        #endregion

        #region Info

        /// <summary>
        /// Six slots: the publisher id in the path, then five query values. The call must supply
        /// all six in this order or string.Format throws for a missing index.
        /// </summary>
        public static string WEB_API_GET_PUBLISHER_DETAIL { get => "/" + WEB_API_VERSION + "/publisher/{0}?newestseries={1}&newestoneshots={2}&ongoing={3}&best={4}&nextreleases={5}"; }

        public static string WEB_API_GET_PUBLISHER_SERIES { get => "/" + WEB_API_VERSION + "/publisher/{0}/series?mode={1}&page={2}"; }

        #endregion

        #region MyBox

        public static string WEB_API_GET_MY_BOX { get => "/" + WEB_API_VERSION + "/mybox"; }

        public static string WEB_API_POST_MY_BOX_INITIALIZE { get => "/" + WEB_API_VERSION + "/mybox/initialize"; }

        public static string WEB_API_GET_MY_BOX_SETTINGS { get => "/" + WEB_API_VERSION + "/mybox/settings"; }

        public static string WEB_API_POST_BOX_REMOVE_ITEM { get => "/" + WEB_API_VERSION + "/mybox/items/remove?id={0}"; }

        public static string WEB_API_POST_BOX_RESTORE_ITEMS { get => "/" + WEB_API_VERSION + "/mybox/items/restore"; }

        public static string WEB_API_GET_BOX_EDITION { get => "/" + WEB_API_VERSION + "/mybox/edition/{0}"; }

        public static string WEB_API_GET_MY_BOX_EDITIONS { get => "/" + WEB_API_VERSION + "/mybox/editions"; }

        /// <summary>
        /// The filtered variant below uses the same path but inserts filter at {1}, pushing page to
        /// {2}.
        /// </summary>
        public static string WEB_API_GET_MY_BOX_AVAILABLE_EDITIONS { get => "/" + WEB_API_VERSION + "/mybox/editions/available?mode={0}&page={1}"; }

        public static string WEB_API_GET_MY_BOX_AVAILABLE_EDITIONS_FILTERED { get => "/" + WEB_API_VERSION + "/mybox/editions/available?mode={0}&filter={1}&page={2}"; }

        public static string WEB_API_POST_BOX_ADD_EDITION { get => "/" + WEB_API_VERSION + "/mybox/editions/add?id={0}"; }

        /// <summary>
        /// Status is formatted with string.Format. An enum argument would be written by its member
        /// name, not its number, unless the caller casts it.
        /// </summary>
        public static string WEB_API_POST_BOX_UPDATE_EDITION_STATUS { get => "/" + WEB_API_VERSION + "/mybox/editions/update?id={0}&status={1}"; }

        public static string WEB_API_POST_BOX_REMOVE_EDITION { get => "/" + WEB_API_VERSION + "/mybox/editions/remove?id={0}"; }

        public static string WEB_API_POST_BOX_PAY { get => "/" + WEB_API_VERSION + "/mybox/pay"; }

        /// <summary>
        /// The token goes straight into the query unescaped.
        /// </summary>
        public static string WEB_API_POST_BOX_PAY_CAPTURE { get => "/" + WEB_API_VERSION + "/mybox/paycapture?token={0}"; }

        public static string WEB_API_POST_BOX_UPDATE_ADDRESS { get => "/" + WEB_API_VERSION + "/mybox/address"; }

        public static string WEB_API_POST_BOX_UPDATE_SHIPPING { get => "/" + WEB_API_VERSION + "/mybox/shipping?id={0}"; }

        public static string WEB_API_POST_BOX_UPDATE_PAYMENT { get => "/" + WEB_API_VERSION + "/mybox/payment"; }

        public static string WEB_API_POST_BOX_UPDATE_PAYMENT_CAPTURE { get => "/" + WEB_API_VERSION + "/mybox/paymentcapture"; }

        public static string WEB_API_POST_CANCEL_BOX { get => "/" + WEB_API_VERSION + "/mybox/cancel"; }

        /// <summary>
        /// Sits in the box region but has a shop path rather than a mybox path.
        /// </summary>
        public static string WEB_API_GET_SHOP_PROVINCES { get => "/" + WEB_API_VERSION + "/shop/provinces"; }
        #endregion

        #region Author

        public static string WEB_API_GET_AUTHOR_DETAIL_URI { get => "/" + WEB_API_VERSION + "/author/{0}"; }

        public static string WEB_API_GET_AUTHOR_GALLERY_URI { get => "/" + WEB_API_VERSION + "/author/{0}/gallery?page={1}"; }

        public static string WEB_API_GET_AUTHOR_OWNED_COMICS_URI { get => "/" + WEB_API_VERSION + "/author/{0}/comics/owned?page={1}"; }

        /// <summary>
        /// The author id fills the path and the edition, order and page fill the query, four
        /// arguments in all.
        /// </summary>
        public static string WEB_API_GET_AUTHOR_EDITION_COMICS_URI { get => "/" + WEB_API_VERSION + "/author/{0}/comics?idedition={1}&order={2}&page={3}"; }

        public static string WEB_API_GET_AUTHOR_EDITIONS_DETAIL_URI { get => "/" + WEB_API_VERSION + "/author/{0}/editions?page={1}"; }

        public static string WEB_API_GET_AUTHOR_EDITIONS_LIST_URI { get => "/" + WEB_API_VERSION + "/author/{0}/editions/list?page={1}"; }

        /// <summary>
        /// The language and publisher variants share the editions/list path with
        /// WEB_API_GET_AUTHOR_EDITIONS_LIST_URI. Each inserts its filter at {1}, which moves page
        /// to {2}.
        /// </summary>
        public static string WEB_API_GET_AUTHOR_EDITIONS_LIST_LANGUAGE_URI { get => "/" + WEB_API_VERSION + "/author/{0}/editions/list?idlang={1}&page={2}"; }

        public static string WEB_API_GET_AUTHOR_EDITIONS_LIST_PUBLISHER_URI { get => "/" + WEB_API_VERSION + "/author/{0}/editions/list?idpub={1}&page={2}"; }

        #endregion

        #region Api

        /// <summary>
        /// grant_type, username, password, client_id, client_secret and refresh_token match the
        /// field names of an OAuth 2.0 token request. The remaining names are extra fields specific
        /// to this API.
        /// </summary>
        public static string WEB_API_GRANT_TYPE_PARAMETER_NAME { get => "grant_type"; }

        public static string WEB_API_USER_NAME_PARAMETER_NAME { get => "username"; }

        public static string WEB_API_PASSWORD_PARAMETER_NAME { get => "password"; }

        public static string WEB_API_CLIENT_ID_PARAMETER_NAME { get => "client_id"; }

        public static string WEB_API_CLIENT_SECRET_PARAMETER_NAME { get => "client_secret"; }

        public static string WEB_API_TIMESTAMP_PARAMETER_NAME { get => "timestamp"; }

        public static string WEB_API_REFRESH_TOKEN_PARAMETER_NAME { get => "refresh_token"; }

        public static string WEB_API_DEVICEID_PARAMETER_NAME { get => "device_id"; }

        public static string WEB_API_OSID_PARAMETER_NAME { get => "os_id"; }

        public static string WEB_API_APPVERSION_PARAMETER_NAME { get => "app_version"; }

        public static string WEB_API_TOKEN_VERSION_PARAMETER_NAME { get => "token_version"; }

        #endregion

        #endregion

        #region Ios 
        public static string IOS_BUNDLE_APP_GROUP { get => "group.com.example.comicshelf"; }
        #endregion

        #region Signin
        public static string FACEBOOK_APPID { get => "YOUR_FACEBOOK_APP_ID"; }

        /// <summary>
        /// Both social login user values share the "social:" prefix and differ only by provider
        /// name, here and in APPLESIGNIN_USER_FOR_LOGIN_ON_API below.
        /// </summary>
        public static string FACEBOOK_USER_FOR_FACEBOOK_LOGIN_ON_API { get => "social:facebook"; }

        public static string FACEBOOK_CLIENTSECRET { get => "YOUR_FACEBOOK_CLIENT_SECRET"; }

        public static string FACEBOOK_APPDISPLAYNAME { get => "ComicShelf"; }

        /// <summary>
        /// A new array is created on every read, so a caller that changes the returned array does
        /// not affect the next caller.
        /// </summary>
        public static string[] FACEBOOK_READ_PERMISSIONS { get => new string[] { "email" }; }

        #endregion

        #region Settings
        /// <summary>
        /// Key names for stored values. The five getters here return fixed literals, while the four
        /// fields below can be reassigned at run time.
        /// </summary>
        public static string SETTING_LOGIN_DATA { get => "login_data"; }

        public static string SETTING_USER_DATA { get => "user_data"; }

        public static string SETTING_SEND_EMAIL_VERIFICATION { get => "send_email_verification"; }

        public static string SETTING_APPLE_SIGNIN_DATA { get => "apple_signin_data"; }

        public static string SETTING_PN_REGISTRATION_DATA { get => "pn_registration_data"; }

        public static string SETTING_TOKEN_REFRESHED_ONBACKGROUND = "token_refreshed_background";

        public static string SETTING_NOTIFICATION_REGISTERED_ONBACKGROUND = "notification_registered_background";

        public static string SETTING_LASTDATE_NOTIFICATION_REFRESHED = "setting_lastdate_notification_refreshed";

        public static string SETTING_LASTLOAD_NUMBER_VERSION = "setting_lastload_number_version";

        /// <summary>
        /// A double, so fractional days are possible. The value 1.0 is one full day.
        /// </summary>
        public static double DAYS_FOR_REFREHS_NOTIFICATION_REGISTER = 1.0;

        public static string APPLESIGNIN_USER_FOR_LOGIN_ON_API { get => "social:apple"; }

        #endregion

        #region Collections

        /// <summary>
        /// The ratio of cover height to width, applied as width times ratio in
        /// MIN_SIZE_ISSUE_IMAGE.
        /// </summary>
        public static double CoverRatio { get => 1.52; }

        /// <summary>
        /// Comparisons against this level are what the app treats as sensitive. Changing it to
        /// another PegiLevel moves that threshold for every reader.
        /// </summary>
        public static PegiLevel SensitivePegi { get => PegiLevel.PegiPorn; }

        /// <summary>
        /// A relative path with no host, like the web paths above.
        /// </summary>
        public static string SensitiveCover { get => "/sensitive_content.jpg"; }

        /// <summary>
        /// Cover size of a comic row in a list being edited: 60 wide, with the cover ratio.
        /// </summary>
        public static Xamarin.Forms.Size MIN_SIZE_ISSUE_IMAGE { get => new Xamarin.Forms.Size(60, 60 * CoverRatio); }

        #endregion

        #region Resource keys

        /// <summary>
        /// Keys of colours in App.xaml, for views built in code.
        /// </summary>
        public static string COVER_BACKGROUND_GREY_KEY { get => "CoverBackGrey"; }

        public static string TITLE_KEY { get => "Title"; }

        public static string SUBTITLE_KEY { get => "Subtitle"; }

        public static string DEFAULT_TEXT_KEY { get => "DefaultText"; }

        public static string HIGHLIGHT_GREEN_KEY { get => "HighlightGreen"; }

        public static string TEXT_LIGHT_GRAY_KEY { get => "TextLightGray"; }

        public static string VALUE_KEY { get => "Value"; }

        public static string BOX_NEXT_MONTH_RELEASE_KEY { get => "BoxNextMonthRelease"; }

        public static string UNBLOCK { get => "Unblock"; }

        #endregion

        /// <summary>
        /// Read-only and recomputed on every access, so it reflects the latest TopSafeSpace.
        /// BottomSafeSpace is not used. With TopSafeSpace set to 20 it returns 64 on iOS and 76 on
        /// every other platform.
        /// </summary>
        public static double NavigationBarHeight
        {
            get
            {
                // The platform is matched by exact string equality with "iOS". Every other
                // platform value, including any unrecognised one, takes the 56 branch.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                    return 44 + TopSafeSpace;
                else
                    return 56 + TopSafeSpace;
            }
        }

        #region Stripe
    
        /// <summary>
        /// A mutable field, unlike STRIPE_API_BASE below which is a settable property. Both can be
        /// changed at run time, and Stripe publishable keys are the kind meant to be used from
        /// client code.
        /// </summary>
        public static string STRIPE_API_KEY = "YOUR_STRIPE_PUBLISHABLE_KEY";

        /// <summary>
        /// Base address of Stripe's API that Stripe.net calls. Settable so that the host can point
        /// the card tokenization at another server.
        /// </summary>
        public static string STRIPE_API_BASE { get; set; } = "https://api.stripe.com";
        #endregion

    }
}
