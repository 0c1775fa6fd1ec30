// Stand-in for the app's web API on this machine: the account's own settings and profile, deleting the account
// and the device's push registration — WebApiProvider.UpdatePushSetting, UpdatePrivacySettingAsync,
// UpdateProfileAsync, DeleteAccountAsync and NotificationRegistration's register/unregister calls.
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace SelritroApi.Routes
{
    public static class AccountRoutes
    {
        public static void Map(RouteGroupBuilder authorized, RouteGroupBuilder anonymous)
        {
            // JSON UserSettings → true; only the push flags are taken (privacy has its own route).
            authorized.MapPost("/me/settings/updatepush", (HttpContext http, Store store, UserSettings settings) =>
            {
                lock (store.Sync)
                {
                    var me = http.Me();
                    me.Settings.PushMyNews = settings.PushMyNews;
                    me.Settings.PushNewFollower = settings.PushNewFollower;
                    me.Settings.PushNewComment = settings.PushNewComment;
                    return Results.Json(true);
                }
            });

            // ?isprivate=True|False → true. A private profile shows its collection to accepted followers only.
            authorized.MapPost("/me/settings/updateprivacy", (HttpContext http, Store store, bool isprivate) =>
            {
                lock (store.Sync)
                {
                    http.Me().Settings.PrivacyPrivateProfile = isprivate;
                    return Results.Json(true);
                }
            });

            // Multipart name, bio, croparea (JSON RectangleD) and avatar (bytes) → ApiResult<UserEditableProfile>.
            // The app leaves out an empty name or bio: no name is refused (user_empty_name), no bio clears it.
            authorized.MapPost("/me/updateprofile", async (HttpContext http, Store store) =>
            {
                var (fields, avatar) = await ReadProfileForm(http.Request);
                var name = fields.GetValueOrDefault("name")?.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    return Api.Refused("user_empty_name", "The name cannot be empty.");
                }
                if (Store.CheckName(name) != Store.NameValid)
                {
                    return Api.Refused("user_invalid_name", "The name has invalid characters or length.");
                }
                var crop = fields.TryGetValue("croparea", out var cropJson)
                    ? JsonSerializer.Deserialize<JsonElement>(cropJson) : (JsonElement?)null;
                if (avatar != null && (avatar.Length == 0 || crop == null
                    || crop.Value.GetProperty("width").GetDouble() <= 0 || crop.Value.GetProperty("height").GetDouble() <= 0))
                {
                    return Api.Refused("user_invalid_avatar", "The avatar needs an image and a crop area.");
                }

                lock (store.Sync)
                {
                    var me = http.Me();
                    me.Name = name;
                    me.Bio = fields.GetValueOrDefault("bio");
                    if (avatar != null)
                    {
                        // A new path per upload, so the app's image cache does not keep the old picture.
                        me.Avatar = $"/users/{me.Id}-{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}.jpg";
                    }
                    return Api.Success(new { avatar = me.Avatar, name = me.Name, bio = me.Bio });
                }
            });

            // JSON string password → true when it is the account's: the user and everything of theirs goes away
            // and every token of theirs stops working.
            authorized.MapPost("/me/deleteaccount", (HttpContext http, Store store, [FromBody] string? password) =>
            {
                lock (store.Sync)
                {
                    var me = http.Me();
                    if (me.Password == null || me.Password != password)
                    {
                        return Results.Json(false);
                    }
                    var data = store.Data;
                    data.Users.Remove(me);
                    data.Follows.RemoveAll(f => f.FollowerId == me.Id || f.FollowedId == me.Id);
                    data.Blocks.RemoveAll(b => b.UserId == me.Id || b.BlockedId == me.Id);
                    data.Lists.RemoveAll(l => l.OwnerId == me.Id);
                    data.PushRegistrations.RemoveAll(r => r.UserId == me.Id);
                    foreach (var raffle in data.Raffles)
                    {
                        raffle.Participants.Remove(me.Id);
                    }
                    store.RevokeAll(me.Id);
                    return Results.Json(true);
                }
            });

            // Anonymous: the body's refresh token names the user. A new registration replaces the device's old id.
            anonymous.MapPost("/me/notifications/register", (Store store, NotificationRegisterBody body) =>
            {
                lock (store.Sync)
                {
                    var user = store.UserForRefreshToken(body.Token);
                    if (user == null || string.IsNullOrEmpty(body.RegId))
                    {
                        return Results.Json(false);
                    }
                    store.Data.PushRegistrations.RemoveAll(r => r.RegId == body.RegId || (body.OldRegId != null && r.RegId == body.OldRegId));
                    store.Data.PushRegistrations.Add(new PushRegistration { UserId = user.Id, RegId = body.RegId, Hid = body.Hid });
                    return Results.Json(true);
                }
            });

            anonymous.MapPost("/me/notifications/unregister", (Store store, NotificationRegisterBody body) =>
            {
                lock (store.Sync)
                {
                    var user = store.UserForRefreshToken(body.Token);
                    var removed = user != null && store.Data.PushRegistrations.RemoveAll(r => r.UserId == user.Id && r.RegId == body.RegId) > 0;
                    return Results.Json(removed);
                }
            });
        }

        /// <summary>
        /// The app's multipart: text parts as form-data, the avatar as an "attachment" part named avatar with an
        /// empty file name, which the framework's form reader skips; so the sections are read here.
        /// </summary>
        static async Task<(Dictionary<string, string> Fields, byte[]? Avatar)> ReadProfileForm(HttpRequest request)
        {
            var fields = new Dictionary<string, string>();
            byte[]? avatar = null;
            if (!MediaTypeHeaderValue.TryParse(request.ContentType, out var contentType) || contentType.Boundary.Length == 0)
            {
                return (fields, avatar);
            }
            var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(contentType.Boundary).Value!, request.Body);
            MultipartSection? section;
            while ((section = await reader.ReadNextSectionAsync()) != null)
            {
                if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition))
                {
                    continue;
                }
                var name = HeaderUtilities.RemoveQuotes(disposition.Name).Value ?? "";
                using var buffer = new MemoryStream();
                await section.Body.CopyToAsync(buffer);
                if (name == "avatar")
                {
                    avatar = buffer.ToArray();
                }
                else
                {
                    fields[name] = System.Text.Encoding.UTF8.GetString(buffer.ToArray());
                }
            }
            return (fields, avatar);
        }
    }
}
