/*
 * Wraps the remote web API behind IWebApiProvider. Each public method builds a URI from a
 * CommonSettings template, sometimes with a JSON, form or multipart body, and passes it to
 * IHttpService.ExecuteQuery with the access token and token type from CommonSettings.LoginData.
 * Most token-bearing methods first await CheckForAccesTokenOutOfDate, which compares the token's
 * CreatedAt plus ExpiresIn with the clock and, under the static TokenSemaphore, refreshes it
 * through RefreshTokenAsync and DoRefreshTokenAsync. Both a fresh login and a refresh hand the new
 * LoginData to TryToActivateToken, which installs it, confirms it with the ActivateToken request
 * and only then saves it, restoring the previous data if activation fails. Login, refresh and
 * registration requests carry an MD5/Base64 signature over the app id, the request's own fields, a
 * seconds timestamp and the app secret.
 */
#region Usings
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Common.Exceptions;
using Selritro.Core.Common.Exceptions.CustomExceptions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Xamarin.Forms;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http.Headers;
using static Selritro.Core.Common.CommonSettings;
using System.Text;
#endregion
[assembly: Xamarin.Forms.Dependency(typeof(Selritro.Core.Providers.WebApiProvider))]

namespace Selritro.Core.Providers
{
    /// <summary>
    /// All instances share the token state in CommonSettings.LoginData and the static
    /// TokenSemaphore, so a refresh or token swap made through one instance is what every other
    /// instance sends next.
    /// </summary>
    public class WebApiProvider : IWebApiProvider
    {
        /// <summary>
        /// Sent as the grant type field by DoLoginAsync when a user name and password are exchanged
        /// for a token set.
        /// </summary>
        const string GRANT_TYPE_PASSWORD = "password";
        /// <summary>
        /// Sent as the grant type field by DoRefreshTokenAsync when the stored refresh token is
        /// exchanged for a new token set.
        /// </summary>
        const string GRANT_TYPE_REFRESH_TOKEN = "refresh_token";

        /// <summary>
        /// Used only by TryToActivateToken, which persists LoginData in secure storage once the
        /// server has accepted the activation.
        /// </summary>
        readonly ISettingsService settingsService;
        readonly IFacebookService facebookService;
        /// <summary>
        /// Every request in this class goes through ExecuteQuery, which takes the URI, the HTTP
        /// mode, an optional body, the access token and the token type, and is asked for a result
        /// of the requested type.
        /// </summary>
        readonly IHttpService httpService;
        /// <summary>
        /// Produces the MD5/Base64 signatures placed in the login, refresh and registration
        /// requests.
        /// </summary>
        readonly ICryptoService cryptoService;
        /// <summary>
        /// Supplies the unique device id sent with login, refresh and token activation.
        /// </summary>
        readonly ISystemService systemService;

        /// <summary>
        /// Each dependency is looked up once, here, through the Xamarin.Forms DependencyService, so
        /// those implementations must already be registered when this class is created.
        /// </summary>
        public WebApiProvider()
        {
            settingsService = DependencyService.Get<ISettingsService>();
            facebookService = DependencyService.Get<IFacebookService>();
            httpService = DependencyService.Get<IHttpService>();
            cryptoService = DependencyService.Get<ICryptoService>();
            systemService = DependencyService.Get<ISystemService>();
        }

        /// <summary>
        /// Takes one of three login routes and reports the outcome as a LoginResponse instead of
        /// throwing. For Facebook and Apple the userName argument is ignored: a fixed API user name
        /// from CommonSettings is sent, and password carries the external credential. Every other
        /// LoginType sends userName and password as given. A successful call leaves the new tokens
        /// installed and saved through TryToActivateToken.
        /// </summary>
        public async Task<LoginResponse> LoginAsync(Models.Enums.LoginType loginType, string userName, string password)
        {
            // Starts as Invalid so that a reply that is null or not IsValid, which throws nothing,
            // is still reported as a failed login.
            LoginResponse response = LoginResponse.Invalid;
            // Every branch of the switch overwrites this value, and it is not read after an
            // exception, so the initial CreatedAt stamp never reaches the caller.
            LoginData loginData = new LoginData() { CreatedAt = DateTime.Now };
            try
            {
                switch (loginType)
                {
                    case Models.Enums.LoginType.Facebook:
                        loginData = await DoLoginAsync(CommonSettings.FACEBOOK_USER_FOR_FACEBOOK_LOGIN_ON_API, password).ConfigureAwait(false);
                        break;
                    case Models.Enums.LoginType.Apple:
                        loginData = await DoLoginAsync(CommonSettings.APPLESIGNIN_USER_FOR_LOGIN_ON_API, password).ConfigureAwait(false);
                        break;
                    default:
                        loginData = await DoLoginAsync(userName, password).ConfigureAwait(false);
                        break;
                }

                // DoLoginAsync returns null when ExecuteQuery yields no LoginData, so both the
                // null test and IsValid are needed before activation is attempted.
                if (loginData != null && loginData.IsValid)
                {
                    // Activation installs the tokens in CommonSettings.LoginData and saves them.
                    // If it throws, the catches below pick the response and Succeed is never set,
                    // so a login whose token cannot be activated is not reported as successful.
                    await TryToActivateToken(loginData);
                    response = LoginResponse.Succeed;
                }
            }
            catch (HttpResponseException httpEx)
            {
                // A 401 maps to Invalid and a 503 to ServerUnavailable, and neither is logged.
                // Every other HTTP status becomes ServerError and is written to ErrorLog with the
                // flag set to false.
                if (httpEx.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response = LoginResponse.Invalid;
                }
                else if (httpEx.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    response = LoginResponse.ServerUnavailable;
                }
                else
                {
                    response = LoginResponse.ServerError;
                    ErrorLog.RegisterException(httpEx, false);
                }
            }
            catch (Exception ex)
            {
                // Any failure that is not an HttpResponseException ends here as ServerError. This
                // includes the RefreshtokenException that TryToActivateToken throws when
                // activation returns false.
                response = LoginResponse.ServerError;
                ErrorLog.RegisterException(ex, false);
            }

            return response;
        }

        /// <summary>
        /// Follows the pattern most methods below share: await the freshness check first, then read
        /// CommonSettings.LoginData. The read must come after the await, because a refresh replaces
        /// that object and the request has to carry the new access token rather than the expired
        /// one.
        /// </summary>
        public async Task<UserLogged> GetMeAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            return await httpService.ExecuteQuery<UserLogged>(WEB_API_GET_ME_URI, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        public async Task<bool> RestorePasswordAsync(string email)
        {
            string WEB_API = WEB_API_POST_RESTORE_PASSWORD;

            HttpContent content = new StringContent(JsonConvert.SerializeObject(email), Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, content, String.Empty, String.Empty).ConfigureAwait(false);
        }

        /// <summary>
        /// The password is posted as a JSON string body, and the current token is sent alongside
        /// it, so this runs only for a signed-in session.
        /// </summary>
        public async Task<bool> DeleteAccountAsync(string password)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_ME_DELETEACCOUNT;

            HttpContent content = new StringContent(JsonConvert.SerializeObject(password), Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the whole UserSettings object as JSON to the settings URI. The reply is read as a
        /// bool.
        /// </summary>
        public async Task<bool> UpdatePushSetting(UserSettings settings)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_GET_UPDATE_SETTINGS_URI;

            HttpContent content = new StringContent(JsonConvert.SerializeObject(settings), Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The flag is formatted into the URI template, and String.Format writes a bool as True or
        /// False, so true puts the text "True" into the address. No body is sent.
        /// </summary>
        public async Task<bool> UpdatePrivacySettingAsync(bool isPrivate)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_POST_UPDATE_SETTINGS_PRIVACY_URI, isPrivate);
            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a multipart form that holds only the fields carrying data: name and bio when not
        /// null or empty, croparea when cropParams is given, and the avatar bytes when present. For
        /// example, user.Name "Ann" with an empty Bio, no crop area and no avatar gives a form with
        /// a single name part. A null user throws NullReferenceException when Name is read.
        /// </summary>
        public async Task<ApiResult<UserEditableProfile>> UpdateProfileAsync(byte[] avatar, RectangleD cropParams, UserEditableProfile user)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_ME_UPDATE_PROFILE;
            ApiResult<UserEditableProfile> result = null;

            // The using block disposes the form and its parts only after ExecuteQuery has
            // completed, which is why the result is held in a variable declared outside the block.
            using (var content = new MultipartFormDataContent())
            {
                // The text fields are collected first and then added in one loop, so their order
                // in the form is name, bio, croparea.
                List<KeyValuePair<string, string>> stringsToSend = new List<KeyValuePair<string, string>>();

                if (!String.IsNullOrEmpty(user.Name))
                {
                    stringsToSend.Add(new KeyValuePair<string, string>("name", user.Name));
                }

                if (!String.IsNullOrEmpty(user.Bio))
                {
                    stringsToSend.Add(new KeyValuePair<string, string>("bio", user.Bio));
                }

                if(cropParams != null)
                {
                    // The crop rectangle travels as one JSON string inside a text part named
                    // croparea, not as separate fields.
                    stringsToSend.Add(new KeyValuePair<string, string>("croparea", JsonConvert.SerializeObject(cropParams)));
                }

                foreach (var objInfo in stringsToSend)
                {
                    content.Add(new StringContent(objInfo.Value), objInfo.Key);
                }

                // The image part is named avatar through its content-disposition header and has an
                // empty file name. Without avatar bytes the form carries text parts only.
                if (avatar != null)
                {
                    var imageContent = new ByteArrayContent(avatar);
                    imageContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        Name = "avatar",
                        FileName = ""  
                    };
                    content.Add(imageContent);
                }

                // The reply is read as ApiResult<UserEditableProfile>, and that wrapper is what
                // the caller receives.
                result = await httpService.ExecuteQuery<ApiResult<UserEditableProfile>>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Confirms a token set with the server, using the access token currently in
        /// CommonSettings.LoginData. It does not call CheckForAccesTokenOutOfDate. As a result,
        /// TryToActivateToken, which installs the new tokens before calling it, can run it while a
        /// refresh is holding TokenSemaphore.
        /// </summary>
        public async Task<bool> ActivateToken(ActivateToken token)
        {           
            HttpContent content = new StringContent(JsonConvert.SerializeObject(token), Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<bool>(WEB_API_POST_ME_ACTIVATE_TOKEN, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as a list of CollectionHeader.
        /// </summary>
        public async Task<List<CollectionHeader>> GetComicNewsAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            return await httpService.ExecuteQuery<List<CollectionHeader>>(WEB_API_GET_NEXTRELEASES_URI, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// categoryId fills the template's first placeholder and pageNumber its second. The reply
        /// carries its items together with a count.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetComicNewsListAsync(int categoryId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_NEXTRELEASES_LIST_URI, categoryId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Same shape as the category listing, but the first template argument is publisherId.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetComicNewsByPublisherAsync(int publisherId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_NEXTRELEASES_PUBLISHER_LIST_URI, publisherId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as a List&lt;Publisher&gt;.
        /// </summary>
        public async Task<List<Publisher>> GetComicNewsFiltersAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            return await httpService.ExecuteQuery<List<Publisher>>(WEB_API_GET_NEXTRELEASES_FILTERS_URI, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }


        /// <summary>
        /// Single GET on a fixed URI. The reply is read as one Discovery object.
        /// </summary>
        public async Task<Discovery> GetDiscoversAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            return await httpService.ExecuteQuery<Discovery>(WEB_API_GET_DISCOVER_URI, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// categoryId and then pageNumber go into the template. The reply is a counted page of
        /// CollectionItem.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetDiscoverListAsync(int categoryId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_DISCOVER_LIST_URI, categoryId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Unpaged: the reply is read as a plain IEnumerable rather than an IEnumerableWithCount.
        /// </summary>
        public async Task<IEnumerable<CollectionItem>> GetDiscoverReadingListAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            return await httpService.ExecuteQuery<IEnumerable<CollectionItem>>(WEB_API_GET_MY_COLLECTION_READING_LIST_DISCOVER_URI, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Chooses between two templates. With userId 7 and pageSize 20, the size variant receives
        /// 7 and 20. With pageSize null, the plain variant receives only 7, and the server's
        /// default size applies.
        /// </summary>
        public async Task<ReadingStatistics> GetReadingHistoryAsync(int userId, int? pageSize)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = (pageSize.HasValue) ? String.Format(CommonSettings.WEB_API_GET_MY_COLLECTION_READING_HISTORY_WITH_SIZE_URI, userId, pageSize.Value) : String.Format(CommonSettings.WEB_API_GET_MY_COLLECTION_READING_HISTORY_URI, userId);

            return await httpService.ExecuteQuery<ReadingStatistics>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Four template arguments in order: userId, start, end, pageNumber. The two doubles are
        /// rendered by String.Format with the current culture.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetReadComicsAsync(int userId, double start, double end, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_MY_COLLECTION_READ_COMICS_URI, userId, start, end, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// date is formatted into the template with the current culture. The reply is read as a
        /// string.
        /// </summary>
        public async Task<String> GetReadComicsShareUrlAsync(double date)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_MY_COLLECTION_READ_COMICS_SHARE_URL_URI, date);

            return await httpService.ExecuteQuery<String>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// userId and pageNumber go into the template. The reply is a counted page of
        /// ReadingStatisticsMonth.
        /// </summary>
        public async Task<IEnumerableWithCount<ReadingStatisticsMonth>> GetReadingStatisticsAsync(int userId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_MY_COLLECTION_READING_STATISTICS_URI, userId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<ReadingStatisticsMonth>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// comicId is the only template argument. The reply is read as ComicDetail.
        /// </summary>
        public async Task<ComicDetail> GetComicDetailAsync(int comicId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_COMIC_DETAIL_URI, comicId);

            return await httpService.ExecuteQuery<ComicDetail>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// comicId is the only template argument. The reply is read as ComicUserStatus.
        /// </summary>
        public async Task<ComicUserStatus> GetComicUserStatusAsync(int comicId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_COMIC_USER_STATUS_URI, comicId);

            return await httpService.ExecuteQuery<ComicUserStatus>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The reply is read straight into an ObservableCollection&lt;Dedication&gt;.
        /// </summary>
        public async Task<ObservableCollection<Dedication>> GetComicGalleryAsync(int comicId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_COMIC_GALLERY_URI, comicId);

            return await httpService.ExecuteQuery<ObservableCollection<Dedication>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// comicId and then pageNumber go into the template. The reply is a counted page of Review.
        /// </summary>
        public async Task<IEnumerableWithCount<Review>> GetComicReviewsAsync(int comicId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_COMIC_REVIEWS_URI, comicId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<Review>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// comicId is the only template argument. The reply is read as a List&lt;ComicOnSale&gt;.
        /// </summary>
        public async Task<List<ComicOnSale>> GetComicShopsAsync(int comicId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_COMIC_SHOPS_URI, comicId);

            return await httpService.ExecuteQuery<List<ComicOnSale>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the MyComic record for comicId. UpdateMyComic posts the same type back to the
        /// server.
        /// </summary>
        public async Task<MyComic> GetMyComicAsync(int comicId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_MY_COMIC_URI, comicId);

            return await httpService.ExecuteQuery<MyComic>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// serieId is the only template argument. The reply is read as SerieHeader.
        /// </summary>
        public async Task<SerieHeader> GetSerieDetailAsync(int serieId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_SERIES_DETAIL_URI, serieId);

            return await httpService.ExecuteQuery<SerieHeader>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// A GET whose reply is SeriesRefresh, the same type returned by AddSerieToCollectionAsync
        /// and RemoveSeriesFromLibraryAsync.
        /// </summary>
        public async Task<SeriesRefresh> RefreshSeriesAsync(int seriesId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_SERIES_REFRESH_URI, seriesId);

            return await httpService.ExecuteQuery<SeriesRefresh>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Both enums are cast to int, so their numeric values go into the URI, not their names.
        /// For serieId 12, a mode valued 1, an order valued 0 and page 2, the arguments are 12, 1,
        /// 0, 2.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetSerieComicsAsync(int serieId, SeriesComics mode, ListOrder order, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_SERIES_COMICS_URI, serieId, (int)mode, (int)order, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// order is cast to int, giving the arguments serieId, the order's number and pageNumber.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetUnownedSerieUnreadComicsAsync(int serieId, ListOrder order, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_SERIES_UNREAD_COMICS_URI, serieId, (int)order, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Three template arguments in order: serieId, editionId, pageNumber.
        /// </summary>
        public async Task<IEnumerableWithCount<Review>> GetAllSeriesReviewsAsync(int serieId, int editionId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_SERIES_ALL_REVIEWS_URI, serieId, editionId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<Review>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// serieId and then pageNumber go into the template. The reply is a counted page of Review.
        /// </summary>
        public async Task<IEnumerableWithCount<Review>> GetSerieReviewsAsync(int serieId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_SERIES_REVIEWS_URI, serieId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<Review>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as MyCollectionStadistics.
        /// </summary>
        public async Task<MyCollectionStadistics> GetMyCollectionStadistics()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            return await httpService.ExecuteQuery<MyCollectionStadistics>(WEB_API_GET_MY_COLLECTION_STADISTIC_URI, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as MyCollectionHome.
        /// </summary>
        public async Task<MyCollectionHome> GetMyCollectionHomeAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            return await httpService.ExecuteQuery<MyCollectionHome>(WEB_API_GET_MY_COLLECTION_HOME_URI, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Sent as a GET with pageNumber as the only template argument.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetMyCollectionComicsAsync(int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_MY_COLLECTION_COMICS_URI, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The filter travels as a JSON body and the page number stays in the URI, so paging
        /// through results repeats the same body with a different address.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetMyCollectionSearchComicsAsync(MyCollectionSearchComicsFilter filter, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            
            var WEB_API = String.Format(CommonSettings.WEB_API_POST_MY_COLLECTION_COMICS_SEARCH_URI, pageNumber);
            var content = new StringContent(JsonConvert.SerializeObject(filter), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// pageNumber is the only template argument. The reply is a counted page of MySeriesItem.
        /// </summary>
        public async Task<IEnumerableWithCount<MySeriesItem>> GetMyCollectionSeriesListAsync(int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_MY_COLLECTION_SERIES_URI, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<MySeriesItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Splits the request the same way as the comic search: the filter object goes in the JSON
        /// body and the page number in the URI.
        /// </summary>
        public async Task<IEnumerableWithCount<MySeriesItem>> GetMyCollectionSeriesSearchAsync(MyCollectionSearchEditionsFilter filter, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            var WEB_API = String.Format(CommonSettings.WEB_API_GET_MY_COLLECTION_SERIES_SEARCH_URI, pageNumber);
            var content = new StringContent(JsonConvert.SerializeObject(filter), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<IEnumerableWithCount<MySeriesItem>>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Sent as a GET with pageNumber as the only template argument.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetMyCollectionGalleryAsync(int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_MY_COLLECTION_GALLERY_URI, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Unpaged GET on a fixed URI. The reply is read as an IEnumerable&lt;MyPlace&gt;.
        /// </summary>
        public async Task<IEnumerable<MyPlace>> GetMyCollectionMyPlacesAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            return await httpService.ExecuteQuery<IEnumerable<MyPlace>>(WEB_API_GET_MY_COLLECTION_MY_PLACES_URI, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// userId and then pageNumber go into the template. The reply is a counted page of
        /// UserData.
        /// </summary>
        public async Task<IEnumerableWithCount<UserData>> GetUserFollowingAsync(int userId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_USER_FOLLOWING_LIST_URI, userId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<UserData>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Same arguments as the following list, userId then pageNumber, but formatted into the
        /// followers template.
        /// </summary>
        public async Task<IEnumerableWithCount<UserData>> GetUserFollowersAsync(int userId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_USER_FOLLOWERS_LIST_URI, userId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<UserData>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The URI carries only the page number and no user id.
        /// </summary>
        public async Task<IEnumerableWithCount<UserData>> GetFollowRequestsAsync(int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_USER_FOLLOW_REQUESTS_URI, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<UserData>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The reply is read as a plain int.
        /// </summary>
        public async Task<int> GetFollowRequestsCountAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = CommonSettings.WEB_API_GET_USER_FOLLOW_REQUESTS_COUNT_URI;

            return await httpService.ExecuteQuery<int>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// pageNumber is the only template argument. The reply is a counted page of UserBlocked.
        /// </summary>
        public async Task<IEnumerableWithCount<UserBlocked>> GetBlockedUsersAsync(int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_USER_BLOCKED_USERS_URI, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<UserBlocked>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// userId and then pageNumber go into the template. The reply is a counted page of
        /// CollectionItem.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetUserDedicationsAsync(int userId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_USER_DEDICATIONS_LIST_URI, userId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// follow is formatted as True or False, so FollowUserAsync(5, false) fills the template
        /// with 5 and False. The POST has no body.
        /// </summary>
        public async Task<bool> FollowUserAsync(int userId, bool follow)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_USER_FOLLOW_URI, userId, follow);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. userId is the only template argument and the reply is read as a
        /// bool.
        /// </summary>
        public async Task<bool> BlockUserAsync(int userId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_USER_BLOCK_URI, userId);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Mirrors BlockUserAsync but uses the unblock template.
        /// </summary>
        public async Task<bool> UnblockUserAsync(int userId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_USER_UNBLOCK_URI, userId);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. The reply is read as a bool.
        /// </summary>
        public async Task<bool> AcceptFollowRequestAsync(int userId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_POST_USER_ACCEPT_FOLLOW_URI, userId);
            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. It uses the reject template with userId as the only argument.
        /// </summary>
        public async Task<bool> RejectFollowRequestAsync(int userId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_USER_REJECT_FOLLOW_URI, userId);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Only the search text is URL-encoded; WebUtility.UrlEncode turns "spider man" into
        /// "spider+man". The type, publisher and language filters are inserted as given, followed
        /// by the page number.
        /// </summary>
        public async Task<SearchResult> Search(string textToSearch, string fType, string fPublisher, string fLanguage, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_SEARCH_URI, WebUtility.UrlEncode(textToSearch), fType, fPublisher, fLanguage, pageNumber);
         
            return await httpService.ExecuteQuery<SearchResult>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The text is URL-encoded before it is placed in the URI, so characters such as spaces or
        /// ampersands cannot split the query.
        /// </summary>
        public async Task<IEnumerable<SuggestSearch>> SuggestSearch(string textToSearch)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_SUGGEST_SEARCH_URI, WebUtility.UrlEncode(textToSearch));

            return await httpService.ExecuteQuery<IEnumerable<SuggestSearch>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Same encoding as SuggestSearch, against the author suggestion template.
        /// </summary>
        public async Task<IEnumerable<SuggestSearch>> SuggestAuthor(string textToSearch)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_SUGGEST_AUTHOR_URI, WebUtility.UrlEncode(textToSearch));

            return await httpService.ExecuteQuery<IEnumerable<SuggestSearch>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Same encoding as SuggestSearch, against the publisher suggestion template.
        /// </summary>
        public async Task<IEnumerable<SuggestSearch>> SuggestPublisher(string textToSearch)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_SUGGEST_PUBLISHER_URI, WebUtility.UrlEncode(textToSearch));

            return await httpService.ExecuteQuery<IEnumerable<SuggestSearch>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The barcode is inserted without encoding, followed by the page number.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> SearchbyBarCode(string barCode, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_GET_SEARCH_BY_BARCODE_URI, barCode, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET,  CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as ListsSummary.
        /// </summary>
        public async Task<ListsSummary> GetListsSummaryAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            return await httpService.ExecuteQuery<ListsSummary>(WEB_API_GET_LISTS_SUMMARY_URI, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// category is cast to int, so its numeric value precedes the page number in the URI.
        /// </summary>
        public async Task<IEnumerableWithCount<ListBase>> GetListsAsync(ListsCategory category, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_GET_LISTS_URI, (int)category, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<ListBase>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// filter is a plain int passed through as the second template argument.
        /// </summary>
        public async Task<ListDetail> GetListDetailAsync(int listId, int filter)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_GET_LIST_DETAIL_URI, listId, filter);
            return await httpService.ExecuteQuery<ListDetail>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// listId and then pageNumber go into the template. The reply is a counted page of
        /// UserData.
        /// </summary>
        public async Task<IEnumerableWithCount<UserData>> GetListAlsoLikedAsync(int listId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_GET_LIST_ALSO_LIKED_URI, listId, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<UserData>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Three template arguments in order: id, filter, pageNumber.
        /// </summary>
        public async Task<IEnumerableWithCount<ListCollectionItem>> GetListIssuesAsync(int id, int filter, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_GET_LIST_ISSUES_URI, id, filter, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<ListCollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// id is the only template argument. The reply is read as one CollectionHeader.
        /// </summary>
        public async Task<CollectionHeader> GetUserListSummaryAsync(int id)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_GET_USER_LIST_SUMMARY_URI, id);
            return await httpService.ExecuteQuery<CollectionHeader>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }


        /// <summary>
        /// pageNumber is the only template argument. The reply is a counted page of UserList.
        /// </summary>
        public async Task<IEnumerableWithCount<UserList>> GetUserListsLastUpdatedAsync(int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_USER_LISTS_LAST_UPDATED_URI, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<UserList>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// id and then pageNumber go into the template. The reply is a counted page of Comment.
        /// </summary>
        public async Task<IEnumerableWithCount<Comment>> GetListCommentsAsync(int id, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_GET_LIST_COMMENTS_URI, id, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<Comment>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// userId and then pageNumber fill the created-lists template.
        /// </summary>
        public async Task<IEnumerableWithCount<ListBase>> GetUserCreatedListsAsync(int userId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_GET_LIST_USER_CREATED_URI, userId, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<ListBase>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// userId and then pageNumber fill the favourite-lists template.
        /// </summary>
        public async Task<IEnumerableWithCount<ListBase>> GetUserFavoriteListsAsync(int userId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_GET_LIST_USER_FAVORITE_URI, userId, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<ListBase>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the NewUserList as JSON. The reply is read as ApiResult&lt;int?&gt;, so the
        /// wrapped value may be null.
        /// </summary>
        public async Task<ApiResult<int?>> CreateNewListAsync(NewUserList newUserList)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = CommonSettings.WEB_API_POST_CREATE_LIST_URI;
            HttpContent content = new StringContent(JsonConvert.SerializeObject(newUserList), System.Text.Encoding.UTF8, "application/json");
            return await httpService.ExecuteQuery<ApiResult<int?>>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Both ids go into the URI, listId first. The POST has no body.
        /// </summary>
        public async Task<bool> AddComicToListAsync(int listId, int comicId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_POST_LIST_ADD_COMIC_URI, listId, comicId);
            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the list as JSON. The reply is read as a nullable int.
        /// </summary>
        public async Task<int?> UpdateListInfoAsync(UpdatedUserList list)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = CommonSettings.WEB_API_POST_LIST_UPDATE_INFO_URI;
            HttpContent content = new StringContent(JsonConvert.SerializeObject(list), System.Text.Encoding.UTF8, "application/json");
            return await httpService.ExecuteQuery<int?>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// listId and pages go into the URI, and the comics are sent as a JSON array body.
        /// </summary>
        public async Task<int?> UpdateListComicsAsync(int listId, int pages, List<ListCollectionItem> comics)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_POST_LIST_UPDATE_COMICS_URI, listId, pages);
            HttpContent content = new StringContent(JsonConvert.SerializeObject(comics), System.Text.Encoding.UTF8, "application/json");
            return await httpService.ExecuteQuery<int?>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. id is the only template argument.
        /// </summary>
        public async Task<bool> DeleteListAsync(int id)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_POST_DELETE_LIST_URI, id);
            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// pageNumber is the only template argument. The reply is a counted page of ExternalReview.
        /// </summary>
        public async Task<IEnumerableWithCount<ExternalReview>> GetReviewsAsync(int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_GET_REVIEWS_URI, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<ExternalReview>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. The reply is read as a bool.
        /// </summary>
        public async Task<bool> LikeList(int id)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_POST_LIKE_LIST_URI, id);
            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the comment as JSON. The reply is read as an int.
        /// </summary>
        public async Task<int> CommentList(int id, CommentBase comment)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_POST_COMMENT_LIST_URI, id);
            HttpContent content = new StringContent(JsonConvert.SerializeObject(comment), System.Text.Encoding.UTF8, "application/json");
            return await httpService.ExecuteQuery<int>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The search text is URL-encoded, then followed by the page number. The reply is read as
        /// SearchResult.
        /// </summary>
        public async Task<SearchResult> SearchUsers(string textToSearch, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_SEARCH_USERS_URI, WebUtility.UrlEncode(textToSearch), pageNumber);

            return await httpService.ExecuteQuery<SearchResult>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Same encoding and arguments as SearchUsers, against the list search template.
        /// </summary>
        public async Task<SearchResult> SearchLists(string textToSearch, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_SEARCH_LISTS_URI, WebUtility.UrlEncode(textToSearch), pageNumber);

            return await httpService.ExecuteQuery<SearchResult>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// owned is formatted as True or False after comicId. The POST has no body.
        /// </summary>
        public async Task<bool> AddComicToCollectionAsync(int comicId, bool owned)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_COMIC_ADD_TO_COLLECTION_URI, comicId, owned);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// wanted is formatted as True or False after comicId.
        /// </summary>
        public async Task<bool> AddComicToWishListAsync(int comicId, bool wanted)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_COMIC_ADD_TO_WISH_LIST_URI, comicId, wanted);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// hidden is formatted as True or False after comicId.
        /// </summary>
        public async Task<bool> ChangeComicVisibilityAsync(int comicId, bool hidden)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_COMIC_CHANGE_VISIBILITY_URI, comicId, hidden);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same template as AddAllSerieToCollection but reads the reply as SeriesRefresh
        /// instead of bool.
        /// </summary>
        public async Task<SeriesRefresh> AddSerieToCollectionAsync(int serieId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_ADD_SERIE_ALL_TO_COLLECTION_URI, serieId);

            return await httpService.ExecuteQuery<SeriesRefresh>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same template as AddAllSerieToWishList: serieId, then wanted as True or False.
        /// </summary>
        public async Task<bool> AddSerieToWishListAsync(int serieId, bool wanted)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_ADD_SERIE_TO_WHIS_LIST_URI, serieId, wanted);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts readInfo as JSON and reads the reply as a string. That string is not inspected, so
        /// the method returns true whenever ExecuteQuery completes without throwing.
        /// </summary>
        public async Task<bool> ReadComicAsync(int comicId, ComicRead readInfo)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_COMIC_READ_URI, comicId);

            var content = new StringContent(JsonConvert.SerializeObject(readInfo), System.Text.Encoding.UTF8, "application/json");

            string json = await httpService.ExecuteQuery<string>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);

            return true;
        }

        public async Task<bool> UnreadComicAsync(int comicId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_COMIC_UNREAD_URI, comicId);

            // Passes null explicitly to the overload that takes a body. The result is handled as
            // in ReadComicAsync, so true means the call did not throw.
            string json = await httpService.ExecuteQuery<string>(WEB_API, HttpOperationMode.POST, null, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// The rate serializes to a bare JSON number, so 4 is sent as the body 4. The method
        /// returns true once the POST completes.
        /// </summary>
        public async Task<bool> RateComicAsync(int comicId, int rate)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_COMIC_RATE_URI, comicId);

            var content = new StringContent(JsonConvert.SerializeObject(rate), System.Text.Encoding.UTF8, "application/json");

            string json = await httpService.ExecuteQuery<string>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// The review is sent as a JSON string literal, with embedded quotes escaped by the
        /// serializer. The method returns true once the POST completes.
        /// </summary>
        public async Task<bool> ReviewComicAsync(int comicId, string review)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_COMIC_REVIEW_URI, comicId);

            var content = new StringContent(JsonConvert.SerializeObject(review), System.Text.Encoding.UTF8, "application/json");

            string json = await httpService.ExecuteQuery<string>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// The batch object goes to a fixed URI as JSON. Unlike ReadComicAsync, this returns the
        /// server's bool.
        /// </summary>
        public async Task<bool> ReadSeriesOwnedComicsAsync(ReadOwnedComicsBatch series)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = WEB_API_POST_SERIE_READ_OWNED_BATCH_URI;

            var content = new StringContent(JsonConvert.SerializeObject(series), System.Text.Encoding.UTF8, "application/json");

            
            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// markAllComics is formatted as True or False after id. The reply is read as
        /// SerieUserStatus.
        /// </summary>
        public async Task<SerieUserStatus> ReadSeriesComics(int id, bool markAllComics)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_SERIE_READ_COMICS_URI, id, markAllComics);

            return await httpService.ExecuteQuery<SerieUserStatus>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Same template as AddSerieToCollectionAsync, with the reply read as a bool.
        /// </summary>
        public async Task<bool> AddAllSerieToCollection(int serieId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_ADD_SERIE_ALL_TO_COLLECTION_URI, serieId);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Same template as AddSerieToWishListAsync: serieId, then wanted as True or False.
        /// </summary>
        public async Task<bool> AddAllSerieToWishList(int serieId, bool wanted)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_ADD_SERIE_TO_WHIS_LIST_URI, serieId, wanted);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the MyComic as JSON and reads the updated MyComic from the reply.
        /// </summary>
        public async Task<MyComic> UpdateMyComic(int comicId, MyComic myComic)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_COMIC_UPDATE_MY_COMIC_URI, comicId);

            var content = new StringContent(JsonConvert.SerializeObject(myComic), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<MyComic>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The barcode goes into the URI after comicId, unencoded. The POST has no body.
        /// </summary>
        public async Task<bool> LogComicScanned(int comicId, string barcode)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_COMIC_SCANNED, comicId, barcode);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the MySerie as JSON. The reply is read as ApiResult&lt;MySerie&gt;.
        /// </summary>
        public async Task<ApiResult<MySerie>> UpdateMySerie(int serieId, MySerie mySerie)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_SERIE_UPDATE_URI, serieId);

            var content = new StringContent(JsonConvert.SerializeObject(mySerie), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<ApiResult<MySerie>>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The review is sent as a JSON string. Unlike ReviewComicAsync, this returns the server's
        /// bool.
        /// </summary>
        public async Task<bool> ReviewSerieAsync(int serieId, string review)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_SERIE_REVIEW_URI, serieId);

            var content = new StringContent(JsonConvert.SerializeObject(review), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// InvariantCulture fixes how rate is written. 3.5 becomes "3.5" even on a device whose
        /// culture writes "3,5", so the URI does not change with the device locale. category is
        /// cast to int and goes between serieId and rate.
        /// </summary>
        public async Task<bool> RateSerieAsync(int serieId, ApiSeriesRate category, double rate)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(System.Globalization.CultureInfo.InvariantCulture, CommonSettings.WEB_API_POST_SERIE_RATE_URI, serieId, (int)category, rate);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as ReadingList.
        /// </summary>
        public async Task<ReadingList> GetReadingList()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            return await httpService.ExecuteQuery<ReadingList>(WEB_API_GET_MY_COLLECTION_READING_LIST, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as ApiResult&lt;ReadingListComic&gt;.
        /// </summary>
        public async Task<ApiResult<ReadingListComic>> GetNextReadingAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            return await httpService.ExecuteQuery<ApiResult<ReadingListComic>>(WEB_API_GET_MY_COLLECTION_READING_LIST_NEXT, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// pageNumber is the only template argument. The reply is a counted page of
        /// ReadingListComic.
        /// </summary>
        public async Task<IEnumerableWithCount<ReadingListComic>> GetReadingListPendingAsync(int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_MY_COLLECTION_READING_LIST_PENDING, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<ReadingListComic>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. editionId is the only template argument.
        /// </summary>
        public async Task<bool> AddToReadingList(int editionId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_MY_COLLECTION_READING_LIST_ADD, editionId);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The ids are sent as a JSON array, so { 3, 8, 15 } becomes the body [3,8,15].
        /// </summary>
        public async Task<bool> AddToReadingListBatch(List<int> editionIds)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            var WEB_API = CommonSettings.WEB_API_POST_MY_COLLECTION_READING_LIST_ADD_BATCH;
            var content = new StringContent(JsonConvert.SerializeObject(editionIds), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. editionId is the only template argument.
        /// </summary>
        public async Task<bool> RemoveFromReadingList(int editionId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_MY_COLLECTION_READING_LIST_REMOVE, editionId);

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Same JSON array body as AddToReadingListBatch, posted to the remove-batch URI.
        /// </summary>
        public async Task<bool> RemoveFromReadingListBatchAsync(List<int> editionIds)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            var WEB_API = CommonSettings.WEB_API_POST_MY_COLLECTION_READING_LIST_REMOVE_BATCH;
            var content = new StringContent(JsonConvert.SerializeObject(editionIds), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The ids are serialized in list order, so a list holding 8 then 3 is sent as [8,3].
        /// </summary>
        public async Task<bool> ReorderReadingListAsync(List<int> editionIds)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            var WEB_API = CommonSettings.WEB_API_POST_MY_COLLECTION_READING_LIST_REORDER;
            var content = new StringContent(JsonConvert.SerializeObject(editionIds), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// objective goes into the URI and nothing is sent in the body. The reply is read as
        /// ApiResult&lt;int&gt;.
        /// </summary>
        public async Task<ApiResult<int>> UpdateReadingObjectiveAsync(int objective)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_MY_COLLECTION_READING_OBJECTIVE_URI, objective);

            return await httpService.ExecuteQuery<ApiResult<int>>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes a null body explicitly. The reply is read as SeriesRefresh.
        /// </summary>
        public async Task<SeriesRefresh> RemoveSeriesFromLibraryAsync(int id)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_MY_COLLECTION_SERIES_REMOVE, id);

            return await httpService.ExecuteQuery<SeriesRefresh>(WEB_API, HttpOperationMode.POST, null, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// pageNumber is the only template argument. The reply is a counted page of Activity.
        /// </summary>
        public async Task<IEnumerableWithCount<Activity>> GetAllActivityAsync(int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_NOTIFICATIONS_ACTIVITY_ALL, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<Activity>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// activityID is the only template argument. The reply is read as one Activity.
        /// </summary>
        public async Task<Activity> GetActivityDetailAsync(int activityID)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_NOTIFICATIONS_ACTIVITY_DETAIL, activityID);

            return await httpService.ExecuteQuery<Activity>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// activityID and then pageNumber go into the template.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetActivityIssuesAsync(int activityID, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_NOTIFICATIONS_ACTIVITY_ISSUES, activityID, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the comment as JSON. The reply is read as an int, as in CommentList.
        /// </summary>
        public async Task<int> CommentActivity(int id, CommentBase comment)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_POST_COMMENT_ACTIVITY, id);

            HttpContent content = new StringContent(JsonConvert.SerializeObject(comment), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<int>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Six template arguments in this order: id, newestSeries, newestOneShots, ongoing, best,
        /// nextReleases.
        /// </summary>
        public async Task<PublisherDetail> GetPublisherDetailAsync(int id, int newestSeries, int newestOneShots, int ongoing, int best, int nextReleases)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_PUBLISHER_DETAIL, id, newestSeries, newestOneShots, ongoing, best, nextReleases);

            return await httpService.ExecuteQuery<PublisherDetail>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// mode is cast to int and placed between id and page.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetPublisherSeriesCollectionAsync(int id, PublisherCollection mode, int page)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_PUBLISHER_SERIES, id, (int)mode, page);

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads a photo as multipart form data. With the default comicId of 0 it posts to the
        /// general gallery URI. Any positive comicId switches to the per-comic template with that
        /// id. Description and author are included only when they hold non-whitespace text. The
        /// bytes, when present, become a part named file.
        /// </summary>
        public async Task<Dedication> UploadPhotoToGallery(byte[] bytes, int comicId = 0, string description = "", string author = "")
        { 
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = WEB_API_POST_UPLOAD_GALLERY_URI;

            if(comicId > 0)
            {
                WEB_API = string.Format(CommonSettings.WEB_API_POST_UPLOAD_MICOMIC_GALLERY_URI, comicId);
            }

            Dedication result = null;

            using (var content = new MultipartFormDataContent())
            {
                List<KeyValuePair<string, string>> stringsToSend = new List<KeyValuePair<string, string>>();

                // IsNullOrWhiteSpace is used here, so a description of "   " is left out of the
                // form.
                if (!String.IsNullOrWhiteSpace(description))
                {
                    stringsToSend.Add(new KeyValuePair<string, string>("description", description));
                }

                if (!String.IsNullOrWhiteSpace(author))
                {
                    stringsToSend.Add(new KeyValuePair<string, string>("author", author));
                }

                foreach (var objInfo in stringsToSend)
                {
                    content.Add(new StringContent(objInfo.Value), objInfo.Key);
                }

                // With null bytes the form carries text parts only. Otherwise the image part gets
                // the name file and an empty file name.
                if (bytes != null)
                {
                    var imageContent = new ByteArrayContent(bytes);
                    imageContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        Name = "file",
                        FileName = ""
                    };
                    content.Add(imageContent);
                }

                // The reply is read as the Dedication and returned after the using block has
                // disposed the form.
                result = await httpService.ExecuteQuery<Dedication>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Always sends a description part and an author part, using an empty string when the value
        /// is blank, so both fields are present in every request. A photo part is added only when
        /// PhotoBytes is set. A null dedicationToUpdate throws when its Id is read.
        /// </summary>
        public async Task<Dedication> UdpdateDedication(Dedication dedicationToUpdate)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_POST_UPDATE_GALLERY_URI, dedicationToUpdate.Id);

            Dedication result = null;
            
            using (var content = new MultipartFormDataContent())
            {
                List<KeyValuePair<string, string>> stringsToSend = new List<KeyValuePair<string, string>>();
                if (!String.IsNullOrWhiteSpace(dedicationToUpdate.Description))
                {
                    stringsToSend.Add(new KeyValuePair<string, string>("description", dedicationToUpdate.Description));
                }
                else
                {
                    stringsToSend.Add(new KeyValuePair<string, string>("description", string.Empty));
                }

                // The null-conditional Author?.Name lets a missing Author be treated as a blank
                // name instead of throwing.
                if (!String.IsNullOrWhiteSpace(dedicationToUpdate.Author?.Name))
                {
                    stringsToSend.Add(new KeyValuePair<string, string>("author", dedicationToUpdate.Author.Name));
                }
                else
                {
                    stringsToSend.Add(new KeyValuePair<string, string>("author", string.Empty));
                }

                foreach (var objInfo in stringsToSend)
                {
                    content.Add(new StringContent(objInfo.Value), objInfo.Key);
                }

                // Here the image part gets the file name file.jpg, whereas UploadPhotoToGallery
                // leaves it empty.
                if (dedicationToUpdate.PhotoBytes != null)
                {
                    var imageContent = new ByteArrayContent(dedicationToUpdate.PhotoBytes);
                    imageContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        Name = "file",
                        FileName = "file.jpg"
                    };
                    content.Add(imageContent);
                }

                result = await httpService.ExecuteQuery<Dedication>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
            }
            return result;
        }

        /// <summary>
        /// comicId is the only template argument. The reply is read into an
        /// ObservableCollection&lt;Author&gt;.
        /// </summary>
        public async Task<ObservableCollection<Author>> GetComicAuthors(int comicId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_COMIC_AUTHORS_URI, comicId);
            return await httpService.ExecuteQuery<ObservableCollection<Author>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }       

        /// <summary>
        /// userId is the only template argument. The reply is read as UserDetail.
        /// </summary>
        public async Task<UserDetail> GetUserDetailAsync(int userId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_USER_DETAIL_URI, userId);

            return await httpService.ExecuteQuery<UserDetail>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// userId is the only template argument. The reply is an ObservableCollection of
        /// CollectionHeader.
        /// </summary>
        public async Task<ObservableCollection<CollectionHeader>> GetUserCollectionSummarytAsync(int userId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_USER_COLLECTION_SUMMARY_URI, userId);

            return await httpService.ExecuteQuery<ObservableCollection<CollectionHeader>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// userId and then pageNumber go into the template. The reply is a counted page of
        /// MySeriesItem.
        /// </summary>
        public async Task<IEnumerableWithCount<MySeriesItem>> GetUserCollectionAsync(int userId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_GET_USER_COLLECTION_LIST_URI, userId, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<MySeriesItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Four template arguments: userId, serieId, mode as an int, and pageNumber.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetUserCollectionComicsAsync(int userId, int serieId, CollectionComics mode, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_GET_USER_COLLECTION_COMICS_LIST_URI, userId, serieId, (int)mode, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The arguments are userId, pageNumber and then order as an int, so the order value comes
        /// last even though the method lists it last too.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetUserWishlistAsync(int userId, int pageNumber, WishlistOrder order)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_GET_USER_COLLECTION_WISHLIST_URI, userId, pageNumber, (int)order);
            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The order is sent as its numeric value in the URI. The reply is read as
        /// ApiResult&lt;WishlistOrder&gt;.
        /// </summary>
        public async Task<ApiResult<WishlistOrder>> SetUserWishlistOrderAsync(WishlistOrder order)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            var WEB_API = String.Format(CommonSettings.WEB_API_POST_USER_WISHLIST_ORDER_URI, (int)order);
            return await httpService.ExecuteQuery<ApiResult<WishlistOrder>>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// comicId and then pageNumber go into the template. The reply is a counted page of
        /// UserData.
        /// </summary>
        public async Task<IEnumerableWithCount<UserData>> GetComicOwnersListAsync(int comicId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(WEB_API_GET_COMIC_OWNERS_URI, comicId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<UserData>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// comicId and then pageNumber go into the template. The reply is a counted page of
        /// ListBase.
        /// </summary>
        public async Task<IEnumerableWithCount<ListBase>> GetComicListsAsync(int comicId, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = string.Format(CommonSettings.WEB_API_GET_COMIC_LISTS_URI, comicId, pageNumber);

            return await httpService.ExecuteQuery<IEnumerableWithCount<ListBase>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// isEdition is formatted as True or False and goes third, after editionId and pageNumber.
        /// </summary>
        public async Task<IEnumerableWithCount<UserData>> GetSeriesOwnersListAsync(int editionId, int pageNumber, bool isEdition)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            string WEB_API = String.Format(CommonSettings.WEB_API_GET_SERIES_OWNERS_URI, editionId, pageNumber, isEdition );

            return await httpService.ExecuteQuery<IEnumerableWithCount<UserData>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as RaffleList.
        /// </summary>
        public async Task<RaffleList> GetPublicRafflesAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);

            return await httpService.ExecuteQuery<RaffleList>(WEB_API_GET_PUBLIC_RAFFLES, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. idRaffle is the only template argument.
        /// </summary>
        public async Task<bool> ChangeParticipationAsync(int idRaffle)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_POST_RAFFLE_CHANGE_PARTICIPATION, idRaffle);
            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. The reply is read as a string.
        /// </summary>
        public async Task<String> SendVerificationMailAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_USER_SEND_VERIFICATION_MAIL;
            return await httpService.ExecuteQuery<string>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        #region Register

        /// <summary>
        /// Posted with empty token values and no freshness check, so it can run during
        /// registration. The server's int is cast straight to NameValidation. C# allows any int in
        /// that cast, so a value the enum does not define still comes back as an enum value.
        /// </summary>
        public async Task<NameValidation> RegisterNameCheckAsync(string name)
        {
            string WEB_API = WEB_API_POST_REGISTER_NAME_CHECK_URI;

            HttpContent content = new StringContent(JsonConvert.SerializeObject(name), Encoding.UTF8, "application/json");

            return (NameValidation)await httpService.ExecuteQuery<int>(WEB_API, HttpOperationMode.POST, content, String.Empty, String.Empty).ConfigureAwait(false);
        }

        /// <summary>
        /// Works like RegisterNameCheckAsync: the nickname is sent as a JSON string and the int
        /// reply is cast to NicknameValidation.
        /// </summary>
        public async Task<NicknameValidation> RegisterNicknameCheckAsync(string nickname)
        {
            string WEB_API = WEB_API_POST_REGISTER_NICKNAME_CHECK_URI;

            HttpContent content = new StringContent(JsonConvert.SerializeObject(nickname), Encoding.UTF8, "application/json");

            return (NicknameValidation)await httpService.ExecuteQuery<int>(WEB_API, HttpOperationMode.POST, content, String.Empty, String.Empty).ConfigureAwait(false);
        }

        /// <summary>
        /// Works like RegisterNameCheckAsync: the email is sent as a JSON string and the int reply
        /// is cast to EmailValidation.
        /// </summary>
        public async Task<EmailValidation> RegisterEmailCheckAsync(string email)
        {
            string WEB_API = WEB_API_POST_REGISTER_EMAIL_CHECK_URI;

            HttpContent content = new StringContent(JsonConvert.SerializeObject(email), Encoding.UTF8, "application/json");

            return (EmailValidation)await httpService.ExecuteQuery<int>(WEB_API, HttpOperationMode.POST, content, String.Empty, String.Empty).ConfigureAwait(false);
        }

        /// <summary>
        /// Signs the registration before sending it. The fields are concatenated in this order: app
        /// id, email, nickname, password, AppleId, FacebookToken, timestamp, app secret. Their
        /// MD5/Base64 goes into user.AppSecret, and the timestamp goes into user.Timestamp. Both
        /// are written onto the caller's object. A null AppleId or FacebookToken adds nothing to
        /// the interpolated string.
        /// </summary>
        public async Task<int?> RegisterNewUserAsync(UserRegister user)
        {
            string WEB_API = WEB_API_POST_REGISTER_NEW_USER_URI;

            // Turns the epoch milliseconds from CommonFunctions into whole seconds as an int. The
            // same value is hashed and sent, so both must come from this single reading.
            int epochSeconds = (int)Math.Round((double)(CommonFunctions.GetEpochDateMiliSeconds(DateTimeOffset.Now) / 1000));

            var preMD5 = $"{SELRITRO_APP_ID}{user.Email}{user.Nickname}{user.Password}{user.AppleId}{user.FacebookToken}{epochSeconds}{SELRITRO_APP_SECRET}";
            // These two assignments must come before SerializeObject, or the body would go out
            // without the signature and timestamp.
            user.AppSecret = cryptoService.GetMD5StringBase64(preMD5);
            user.Timestamp = epochSeconds;

            HttpContent content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");

            // The int reply is returned as int?, so a caller receives a value whenever
            // ExecuteQuery returns.
            int result = await httpService.ExecuteQuery<int>(WEB_API, HttpOperationMode.POST, content, String.Empty, String.Empty).ConfigureAwait(false);

            return result;
        }

        #endregion Register

        /// <summary>
        /// productId and store go into the URI. The reply is read as an int.
        /// </summary>
        public async Task<int> ProPreorderAsync(string productId, int store)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_POST_PRO_PREORDER, productId, store);
            return await httpService.ExecuteQuery<int>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the purchase as JSON. The reply is read as UserData.
        /// </summary>
        public async Task<UserData> ProCommitSubscriptionAsync(InAppPurchase purchase)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_PRO_SUBSCRIBE;

            var content = new StringContent(JsonConvert.SerializeObject(purchase), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<UserData>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the restore request as JSON. The reply is read as SubscriptionRestoreResult.
        /// </summary>
        public async Task<SubscriptionRestoreResult> ProRestoreSubscriptionAsync(RestoreSubscription purchase)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_PRO_RESTORE;

            var content = new StringContent(JsonConvert.SerializeObject(purchase), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<SubscriptionRestoreResult>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the purchase as JSON to the verify URI. The reply is read as a bool.
        /// </summary>
        public async Task<bool> ProVerifyPurchase(VerifiedPurchase purchase)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_PRO_VERIFY;

            var content = new StringContent(JsonConvert.SerializeObject(purchase), System.Text.Encoding.UTF8, "application/json");

            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as MyBox.
        /// </summary>
        public async Task<MyBox> GetMyBoxAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_GET_MY_BOX;
            return await httpService.ExecuteQuery<MyBox>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// editionId is the only template argument. The reply is read as MyBoxEditionStatus.
        /// </summary>
        public async Task<MyBoxEditionStatus> GetBoxEditionAsync(int editionId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_GET_BOX_EDITION, editionId);
            return await httpService.ExecuteQuery<MyBoxEditionStatus>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }
        
        /// <summary>
        /// A null or empty filter selects the unfiltered template with editionsToShow as an int and
        /// pageNumber. Otherwise the URL-encoded filter goes between those two. For example, "x
        /// men" on page 2 fills the filtered template with the enum's number, "x+men" and 2.
        /// </summary>
        public async Task<IEnumerableWithCount<BoxEdition>> GetBoxEditionsAsync(BoxEditions editionsToShow, int pageNumber, string filter = null)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = (String.IsNullOrEmpty(filter))? String.Format(CommonSettings.WEB_API_GET_MY_BOX_AVAILABLE_EDITIONS, (int)editionsToShow, pageNumber) : 
                String.Format(CommonSettings.WEB_API_GET_MY_BOX_AVAILABLE_EDITIONS_FILTERED, (int)editionsToShow, WebUtility.UrlEncode(filter), pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<BoxEdition>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as an IEnumerable&lt;BoxEdition&gt;.
        /// </summary>
        public async Task<IEnumerable<BoxEdition>> GetMyBoxEditionsAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_GET_MY_BOX_EDITIONS;
            return await httpService.ExecuteQuery<IEnumerable<BoxEdition>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body to a fixed URI. The reply is read as MyBoxInProgress.
        /// </summary>
        public async Task<MyBoxInProgress> StartBoxCreationAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_MY_BOX_INITIALIZE;
            return await httpService.ExecuteQuery<MyBoxInProgress>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as an IEnumerable&lt;Province&gt;.
        /// </summary>
        public async Task<IEnumerable<Province>> GetProvincesAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_GET_SHOP_PROVINCES;
            return await httpService.ExecuteQuery<IEnumerable<Province>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. The reply is read as ApiResult&lt;MyBox&gt;.
        /// </summary>
        public async Task<ApiResult<MyBox>> CancelBoxAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_CANCEL_BOX;
            return await httpService.ExecuteQuery<ApiResult<MyBox>>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// comicId is the only template argument. The reply is read as BoxResponseBase.
        /// </summary>
        public async Task<BoxResponseBase> RemoveBoxComicAsync(int comicId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_POST_BOX_REMOVE_ITEM, comicId);
            return await httpService.ExecuteQuery<BoxResponseBase>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// string.Format is given only the template and no arguments.
        /// </summary>
        public async Task<BoxResponseBase> UndoRemovedBoxComicAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_POST_BOX_RESTORE_ITEMS);
            return await httpService.ExecuteQuery<BoxResponseBase>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// serieId is the only template argument. The reply is read as AddSerieBoxResponse.
        /// </summary>
        public async Task<AddSerieBoxResponse> AddSerieToBoxAsync(int serieId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_POST_BOX_ADD_EDITION, serieId);
            return await httpService.ExecuteQuery<AddSerieBoxResponse>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// newStatus is cast to int and follows serieId in the URI.
        /// </summary>
        public async Task<bool> UpdateBoxEditionStatusAsync(int serieId, BoxItemStatus newStatus)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_POST_BOX_UPDATE_EDITION_STATUS, serieId, (int)newStatus);
            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. serieId is the only template argument.
        /// </summary>
        public async Task<bool> RemoveBoxEditionAsync(int serieId)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_POST_BOX_REMOVE_EDITION, serieId);
            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the address as JSON. The reply is read as a bool.
        /// </summary>
        public async Task<bool> UpdateBoxAddressAsync(UserAddress address)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_BOX_UPDATE_ADDRESS;

            HttpContent content = new StringContent(JsonConvert.SerializeObject(address), System.Text.Encoding.UTF8, "application/json");
            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The shipping mode goes into the URI as its numeric value.
        /// </summary>
        public async Task<bool> UpdateBoxShippingAsync(ShippingMode mode)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_POST_BOX_UPDATE_SHIPPING, (int)mode);            
            return await httpService.ExecuteQuery<bool>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the payment as JSON. The reply is read as PaymentResult&lt;UserPayment&gt;.
        /// </summary>
        public async Task<PaymentResult<UserPayment>> UpdateBoxPaymentAsync(NewUserPayment newPayment)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_BOX_UPDATE_PAYMENT;

            HttpContent content = new StringContent(JsonConvert.SerializeObject(newPayment), System.Text.Encoding.UTF8, "application/json");
            return await httpService.ExecuteQuery<PaymentResult<UserPayment>>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Same body and reply type as UpdateBoxPaymentAsync, sent to the capture URI.
        /// </summary>
        public async Task<PaymentResult<UserPayment>> UpdateBoxPaymentCaptureAsync(NewUserPayment newPayment)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_BOX_UPDATE_PAYMENT_CAPTURE;

            HttpContent content = new StringContent(JsonConvert.SerializeObject(newPayment), System.Text.Encoding.UTF8, "application/json");
            return await httpService.ExecuteQuery<PaymentResult<UserPayment>>(WEB_API, HttpOperationMode.POST, content, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// POST without a body. The reply is read as PaymentResult&lt;object&gt;.
        /// </summary>
        public async Task<PaymentResult<object>> PayBoxAsync()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = WEB_API_POST_BOX_PAY;

            return await httpService.ExecuteQuery<PaymentResult<object>>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// The token is inserted into the URI as given, without encoding.
        /// </summary>
        public async Task<PaymentResult<object>> PayBoxCaptureAsync(string token)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = String.Format(CommonSettings.WEB_API_POST_BOX_PAY_CAPTURE, token);

            return await httpService.ExecuteQuery<PaymentResult<object>>(WEB_API, HttpOperationMode.POST, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// GET on a fixed URI. The reply is read as BoxSettings.
        /// </summary>
        public async Task<BoxSettings> GetBoxSettings()
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            return await httpService.ExecuteQuery<BoxSettings>(WEB_API_GET_MY_BOX_SETTINGS, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// id is the only template argument. The reply is read as AuthorDetail.
        /// </summary>
        public async Task<AuthorDetail> GetAuthorDetailAsync(int id)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_GET_AUTHOR_DETAIL_URI, id);
            return await httpService.ExecuteQuery<AuthorDetail>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// id and then pageNumber go into the gallery template. The reply is a counted page of
        /// DedicationDetail.
        /// </summary>
        public async Task<IEnumerableWithCount<DedicationDetail>> GetAuthorDedicationsAsync(int id, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_GET_AUTHOR_GALLERY_URI, id, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<DedicationDetail>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// id and then pageNumber go into the template. The reply is a counted page of
        /// CollectionItem.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetAuthorOwnedComicsAsync(int id, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_GET_AUTHOR_OWNED_COMICS_URI, id, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// order is cast to int and placed between idedition and pageNumber.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetAuthorEditionComicsAsync(int idauthor, int idedition, ListOrder order, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_GET_AUTHOR_EDITION_COMICS_URI, idauthor, idedition, (int)order, pageNumber);
            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// idauthor and then pageNumber go into the template. The reply is read as
        /// AuthorEditionsDetail.
        /// </summary>
        public async Task<AuthorEditionsDetail> GetAuthorEditionsDetailAsync(int idauthor, int pageNumber)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = string.Format(CommonSettings.WEB_API_GET_AUTHOR_EDITIONS_DETAIL_URI, idauthor, pageNumber);
            return await httpService.ExecuteQuery<AuthorEditionsDetail>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        /// <summary>
        /// Picks one of three templates. If both optional ids are given, the language wins and the
        /// publisher is ignored: idlanguage 2 with idpublisher 9 fills the language template with
        /// idauthor, 2 and the page. With neither given, only idauthor and the page are sent.
        /// </summary>
        public async Task<IEnumerableWithCount<CollectionItem>> GetAuthorEditionsListAsync(int idauthor, int pageNumber, int? idlanguage = null, int? idpublisher = null)
        {
            await CheckForAccesTokenOutOfDate().ConfigureAwait(false);
            string WEB_API = null;
            if (idlanguage.HasValue)
            {
                WEB_API = string.Format(CommonSettings.WEB_API_GET_AUTHOR_EDITIONS_LIST_LANGUAGE_URI, idauthor, idlanguage, pageNumber);
            }
            else if(idpublisher.HasValue)
            {
                WEB_API = string.Format(CommonSettings.WEB_API_GET_AUTHOR_EDITIONS_LIST_PUBLISHER_URI, idauthor, idpublisher, pageNumber);
            }
            else
            {
                WEB_API = string.Format(CommonSettings.WEB_API_GET_AUTHOR_EDITIONS_LIST_URI, idauthor, pageNumber);
            }

            return await httpService.ExecuteQuery<IEnumerableWithCount<CollectionItem>>(WEB_API, HttpOperationMode.GET, CommonSettings.LoginData.Access_token, CommonSettings.LoginData.TokenType).ConfigureAwait(false);
        }

        #region Private

        /// <summary>
        /// Exchanges a user name and password for a token set through a form-encoded POST. It sends
        /// the credentials, the device id and platform, the app version and token version, and a
        /// signature. On success it stamps the reply with the local arrival time, which
        /// CheckForAccesTokenOutOfDate later uses to judge expiry.
        /// </summary>
        private async Task<LoginData> DoLoginAsync(string userName, string password)
        {
            // Whole epoch seconds as an int. The same value is both hashed and sent as the
            // timestamp field, so the two must come from this single reading.
            int epochSeconds = (int)Math.Round((double)(CommonFunctions.GetEpochDateMiliSeconds(DateTimeOffset.Now) / 1000));
            var appId = systemService.GetUniqueDeviceId();
            // Android is sent as "1", iOS as "2" and any other platform as "0".
            var appType_androidPushSender = (Device.RuntimePlatform == "Android") ? "1" : ((Device.RuntimePlatform == "iOS") ? "2" : "0");

            // The signature input concatenates, in order, the app id, user name, password, device
            // id, seconds and app secret. The reused variable is then overwritten with its
            // MD5/Base64, which is sent as the client secret.
            var preMD5 = $"{SELRITRO_APP_ID}{userName}{password}{appId}{epochSeconds}{SELRITRO_APP_SECRET}";
            preMD5 = cryptoService.GetMD5StringBase64(preMD5);

            // FormUrlEncodedContent encodes each value, so characters such as & or = in a password
            // do not break the body.
            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>(WEB_API_GRANT_TYPE_PARAMETER_NAME, GRANT_TYPE_PASSWORD),
                new KeyValuePair<string, string>(WEB_API_USER_NAME_PARAMETER_NAME, userName),
                new KeyValuePair<string, string>(WEB_API_PASSWORD_PARAMETER_NAME, password),
                new KeyValuePair<string, string>(WEB_API_CLIENT_ID_PARAMETER_NAME, SELRITRO_APP_ID),
                new KeyValuePair<string, string>(WEB_API_CLIENT_SECRET_PARAMETER_NAME, preMD5),
                new KeyValuePair<string, string>(WEB_API_TIMESTAMP_PARAMETER_NAME, epochSeconds.ToString()),
                new KeyValuePair<string, string>(WEB_API_DEVICEID_PARAMETER_NAME, appId),
                new KeyValuePair<string, string>(WEB_API_OSID_PARAMETER_NAME, appType_androidPushSender),
                new KeyValuePair<string, string>(WEB_API_APPVERSION_PARAMETER_NAME, CurrentVersionNumber),                
                new KeyValuePair<string, string>(WEB_API_TOKEN_VERSION_PARAMETER_NAME, WEB_API_TOKEN_VERSION.ToString()),

            });

            // Sent with empty token values, because no token exists yet or the old one is being
            // replaced.
            var response = await httpService.ExecuteQuery<LoginData>(WEB_API_GET_LOGIN_URI, HttpOperationMode.POST, content, String.Empty, String.Empty).ConfigureAwait(false);
            // CreatedAt comes from the device clock at arrival, not from the server. Expiry is
            // measured from this moment plus ExpiresIn.
            if (response != null) response.CreatedAt = DateTime.Now;
            return response;
        }

        /// <summary>
        /// Exchanges the stored refresh token for a new token set. It sends the same fields as
        /// DoLoginAsync, except that the refresh token takes the place of the user name and
        /// password in both the body and the signature. methodName, when not empty, is added as an
        /// originmethod field.
        /// </summary>
        private async Task<LoginData> DoRefreshTokenAsync(string refreshToken, string methodName = "")
        {
            int epochSeconds = (int)Math.Round((double)(CommonFunctions.GetEpochDateMiliSeconds(DateTimeOffset.Now) / 1000));
            var appId = systemService.GetUniqueDeviceId();
            var appType_androidPushSender = (Device.RuntimePlatform == "Android") ? "1" : ((Device.RuntimePlatform == "iOS") ? "2" : "0");

            // The signature input concatenates the app id, refresh token, device id, seconds and
            // app secret, in that order, and is then replaced by its MD5/Base64.
            var preMD5 = $"{SELRITRO_APP_ID}{refreshToken}{appId}{epochSeconds}{SELRITRO_APP_SECRET}";
            preMD5 = cryptoService.GetMD5StringBase64(preMD5);

            var bodyParameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(WEB_API_GRANT_TYPE_PARAMETER_NAME, GRANT_TYPE_REFRESH_TOKEN),
                new KeyValuePair<string, string>(WEB_API_REFRESH_TOKEN_PARAMETER_NAME, refreshToken),
                new KeyValuePair<string, string>(WEB_API_CLIENT_ID_PARAMETER_NAME, SELRITRO_APP_ID),
                new KeyValuePair<string, string>(WEB_API_CLIENT_SECRET_PARAMETER_NAME, preMD5),
                new KeyValuePair<string, string>(WEB_API_TIMESTAMP_PARAMETER_NAME, epochSeconds.ToString()),
                new KeyValuePair<string, string>(WEB_API_DEVICEID_PARAMETER_NAME, appId),
                new KeyValuePair<string, string>(WEB_API_OSID_PARAMETER_NAME, appType_androidPushSender),
                new KeyValuePair<string, string>(WEB_API_APPVERSION_PARAMETER_NAME, CurrentVersionNumber),
                new KeyValuePair<string, string>(WEB_API_TOKEN_VERSION_PARAMETER_NAME, WEB_API_TOKEN_VERSION.ToString())
            };

            // Through RefreshTokenAsync this field is always present: methodName arrives there
            // with a ":) " prefix, and even an empty caller name becomes the non-empty text ":) ".
            if (!String.IsNullOrEmpty(methodName)) bodyParameters.Add(new KeyValuePair<string, string>("originmethod", methodName));

            var content = new FormUrlEncodedContent(bodyParameters);

            var response = await httpService.ExecuteQuery<LoginData>(WEB_API_GET_LOGIN_URI, HttpOperationMode.POST, content, String.Empty, String.Empty).ConfigureAwait(false);
            // Stamped with the local arrival time, as in DoLoginAsync, so the next expiry check
            // counts from the refresh.
            if (response != null) response.CreatedAt = DateTime.Now;
            return response;
        }

        /// <summary>
        /// Static with a single permit, so at most one refresh runs at a time across every instance
        /// of this class.
        /// </summary>
        private static readonly SemaphoreLock TokenSemaphore = new SemaphoreLock(1);

        /// <summary>
        /// Refreshes the token if it has expired. [CallerMemberName] fills methodName with the
        /// calling method's name, for example GetMeAsync, and that name is forwarded to the refresh
        /// request. With no LoginData the method does nothing.
        /// </summary>
        private async Task CheckForAccesTokenOutOfDate([CallerMemberName] string methodName = "")
        {
            // The first expiry check takes no lock, so calls with a valid token never wait on the
            // semaphore.
            var logData = CommonSettings.LoginData;
            if (logData != null)
            {
                // Example: CreatedAt 10:00:00 with ExpiresIn 3600 expires at 11:00:00. A call at
                // exactly 11:00:00 already refreshes because the test is <=.
                if (logData.CreatedAt.AddSeconds(logData.ExpiresIn) <= DateTime.Now)
                {
                    await TokenSemaphore.WaitAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);

                    // LoginData is re-read after the wait because another caller may have
                    // refreshed it meanwhile. In that case CreatedAt is new, the second test
                    // fails, and this caller skips a second refresh.
                    logData = CommonSettings.LoginData;
                    if (logData != null)
                    {
                        if (logData.CreatedAt.AddSeconds(logData.ExpiresIn) <= DateTime.Now)
                        {
                            try
                            {
                                await RefreshTokenAsync(methodName).ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                // Released before rethrowing so that callers queued on the
                                // semaphore are not left waiting after a failed refresh.
                                TokenSemaphore.Release();
                                throw ex;
                            }
                        }
                    }
                    // Releases the semaphore on every path that did not throw, including the ones
                    // where the re-check found nothing to do.
                    TokenSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Runs one refresh and sorts its failures. A null reply becomes RefreshtokenException and
        /// a reply without valid tokens becomes MissingTokenException. A 401 becomes
        /// RefreshtokenException wrapping the HTTP error. Other HTTP errors, cancellations and
        /// request errors are rethrown, and anything unexpected is wrapped in
        /// UnknownRefreshTokenException. Failures from token activation go through the same
        /// catches.
        /// </summary>
        private async Task RefreshTokenAsync(string methodName)
        {
            try
            {
                var response = new LoginData();
                // Reads the refresh token from the current LoginData, which
                // CheckForAccesTokenOutOfDate has just confirmed is not null while holding the
                // semaphore.
                response = await DoRefreshTokenAsync(CommonSettings.LoginData.RefreshToken, ((methodName!=null) ? ":) " + methodName : String.Empty)).ConfigureAwait(false);

                if (response != null)
                {
                    if (response.IsValid)
                    {
                        // Activation installs and saves the new tokens. If it throws,
                        // CommonSettings.LoginData has already been restored to the previous value
                        // before the exception reaches the catches here.
                        await TryToActivateToken(response);
                    }
                    else
                    {
                        // A reply that arrives but is not IsValid is logged as
                        // MissingTokenException by its own catch below.
                        throw new MissingTokenException("The new refresh token was not returned from the server.");
                    }
                }
                else
                {
                    // Raised inside the try, this is caught by the RefreshtokenException catch
                    // below and rethrown without being logged.
                    throw new RefreshtokenException("Token information was not received.");
                }
            }
            catch (RefreshtokenException ex)
            {
                // RefreshtokenException is rethrown without logging. Besides the null-reply case
                // above, it also carries activation returning false, from TryToActivateToken.
                throw ex;
            }
            catch (MissingTokenException exToken)
            {
                // Logged through ErrorLog.RegisterInAppCenter and then rethrown unchanged.
                ErrorLog.RegisterInAppCenter(exToken);
                throw exToken;
            }
            catch (HttpResponseException httpEx)
            {
                // A 401 is turned into RefreshtokenException with the HTTP error as its inner
                // exception, and it is not logged.
                if (httpEx.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new RefreshtokenException("Unauthorized", httpEx);
                }

                // A 503 is rethrown without logging. Every other status is logged first and then
                // rethrown.
                if (httpEx.StatusCode != HttpStatusCode.ServiceUnavailable)
                {
                    ErrorLog.RegisterInAppCenter(httpEx);
                }

                throw httpEx;
            }
            catch (TaskCanceledException ex2)
            {
                // A cancelled request is logged and rethrown as the same exception type.
                ErrorLog.RegisterInAppCenter(ex2);
                throw ex2;
            }
            catch (HttpRequestException ex3)
            {
                // A transport-level HttpRequestException is logged and rethrown as the same type.
                ErrorLog.RegisterInAppCenter(ex3);
                throw ex3;
            }
            catch (Exception ex)
            {
                // Anything not matched above is logged and wrapped, so callers see
                // UnknownRefreshTokenException with the original exception inside.
                ErrorLog.RegisterInAppCenter(ex);
                throw new UnknownRefreshTokenException("Exception not expected during refresh", ex);
            }
        }

        /// <summary>
        /// Installs a new token set and keeps it only if the server confirms it. Confirmed data is
        /// saved to secure storage under SETTING_LOGIN_DATA. Unconfirmed data is replaced by
        /// whatever was in CommonSettings.LoginData before, and the method throws. Both LoginAsync
        /// and RefreshTokenAsync depend on this rollback, so a failed activation leaves the earlier
        /// session in place.
        /// </summary>
        private async Task TryToActivateToken(LoginData loginData)
        {
            // Kept so the earlier session can be put back if activation fails.
            var oldLoginData = CommonSettings.LoginData;

            // Set before activation because ActivateToken reads its access token and token type
            // from CommonSettings.LoginData, so the confirmation request authenticates with the
            // new tokens.
            CommonSettings.LoginData = loginData;
            // The activation id is the new refresh token, not the access token, and it is paired
            // with this device's id.
            ActivateToken token = new ActivateToken() { Id = loginData.RefreshToken, DeviceId = systemService.GetUniqueDeviceId() };

            //Proceed with a few retries
            bool isActivated = false;
            Exception lastException = null;

            // Tries at most three times. Only exceptions trigger a retry, and each is followed by
            // a one-second pause, including after the third, so a total failure waits about three
            // seconds. A call that returns false exits the loop at once with isActivated false.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    isActivated = await ActivateToken(token);
                    // Cleared on success so that a false result from the server is reported below
                    // as RefreshtokenException rather than as an earlier attempt's exception.
                    lastException = null;
                    break;
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    await Task.Delay(1000);
                }
            }


            if (isActivated)
            {
                // Saved to secure storage only after the server has confirmed activation.
                settingsService.SecureStoreSave<LoginData>(CommonSettings.SETTING_LOGIN_DATA, loginData);
            }
            else
            {
                // Restores the previous session before throwing. The last attempt's exception is
                // rethrown if there was one; otherwise a RefreshtokenException reports that
                // activation returned false.
                CommonSettings.LoginData = oldLoginData;
                if (lastException != null)
                    throw lastException;
                else
                    throw new RefreshtokenException("Token activation not successful.");
            }
        }
        #endregion Private
    }
}
