// Stand-in for the app's web API on this machine: what every route shares — the /v1.18 groups, the bearer-token
// check, the signed-in user and the error bodies the app's HttpService reads.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelritroApi.Routes
{
    public static class Api
    {
        /// <summary>All routes but /token live under this prefix (CommonSettings.WEB_API_VERSION).</summary>
        public const string Version = "/v1.18";

        const string UserKey = "selritro.user";

        /// <summary>
        /// The app reads replies with a default Newtonsoft JsonSerializer: explicit [JsonPropertyName]s give the
        /// names, enums go out as numbers, nulls are written. Request bodies are matched case-insensitively.
        /// </summary>
        public static void Configure(JsonSerializerOptions options)
        {
            options.PropertyNamingPolicy = null;
            options.PropertyNameCaseInsensitive = true;
            options.DefaultIgnoreCondition = JsonIgnoreCondition.Never;
            options.NumberHandling = JsonNumberHandling.AllowReadingFromString;
        }

        /// <summary>
        /// /v1.18 routes that need "Authorization: Bearer &lt;access_token&gt;" (the app sends its token_type,
        /// "bearer"); 401 with an ApiError body otherwise.
        /// </summary>
        public static RouteGroupBuilder Authorized(WebApplication app) =>
            app.MapGroup(Version).AddEndpointFilter(async (context, next) =>
            {
                var http = context.HttpContext;
                var store = http.RequestServices.GetRequiredService<Store>();
                var header = http.Request.Headers.Authorization.ToString();
                User? user = null;
                if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    var token = header.Substring(7).Trim();
                    lock (store.Sync)
                    {
                        user = store.UserForAccessToken(token);
                    }
                }
                if (user == null)
                {
                    http.Response.Headers.WWWAuthenticate = "Bearer";
                    return Error(StatusCodes.Status401Unauthorized, "invalid_token", "Authorization has been denied for this request.");
                }
                http.Items[UserKey] = user;
                return await next(context);
            });

        /// <summary>/v1.18 routes open without a token (register checks, password restore).</summary>
        public static RouteGroupBuilder Anonymous(WebApplication app) => app.MapGroup(Version);

        /// <summary>The signed-in user of an Authorized route.</summary>
        public static User Me(this HttpContext http) => (User)http.Items[UserKey]!;

        /// <summary>An ApiError JSON body ({error, error_description}) with the given status.</summary>
        public static IResult Error(int status, string error, string description) =>
            Results.Json(new ApiError(error, description), statusCode: status);

        /// <summary>Items per page of every paged route (the app asks page 1, 2, … until morePages is false).</summary>
        public const int PageSize = 20;

        /// <summary>
        /// Models/Base/IEnumerableWithCount.cs: one page of a list computed from the store; count is the whole
        /// list's size.
        /// </summary>
        public static object Page<T>(IEnumerable<T> all, int page, Func<T, object> shape)
        {
            var list = all.ToList();
            var (items, morePages) = Slice(list, page);
            return new { count = list.Count, morePages, items = items.Select(shape).ToList() };
        }

        /// <summary>Page n (from 1) of a list, and whether more follow.</summary>
        public static (List<T> Items, bool MorePages) Slice<T>(List<T> list, int page)
        {
            page = Math.Max(1, page);
            return (list.Skip((page - 1) * PageSize).Take(PageSize).ToList(), page * PageSize < list.Count);
        }

        public static IResult NotFound(string what) => Error(StatusCodes.Status404NotFound, "not_found", $"{what} does not exist.");

        /// <summary>Models/ApiResult.cs: a refusal the app reads from a 200 body.</summary>
        public static IResult Refused(string error, string description) =>
            Results.Json(new { success = false, data = (object?)null, error, error_description = description });

        public static IResult Success(object? data) => Results.Json(new { success = true, data });

        /// <summary>Unix seconds, as the app's FromUnixDate reads them.</summary>
        public static double UnixSeconds(DateOnly date) =>
            new DateTimeOffset(date.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).ToUnixTimeSeconds();

        /// <summary>A day as the ISO date-time Newtonsoft reads into a DateTime.</summary>
        public static string DateTime(DateOnly date) => Store.Day(date) + "T00:00:00";

        /// <summary>The app's PartialDate number: yyyyMMdd.</summary>
        public static int PubDate(DateOnly date) => date.Year * 10000 + date.Month * 100 + date.Day;
    }
}
