// Stand-in for the app's web API on this machine: sign-in (/token, password and refresh-token grants), token
// activation, the signed-in user (/me) and password restore — WebApiProvider.LoginAsync, ActivateToken,
// GetMeAsync, RestorePasswordAsync and the refresh in CheckForAccesTokenOutOfDate.
using Microsoft.AspNetCore.Mvc;

namespace SelritroApi.Routes
{
    public static class AuthRoutes
    {
        public static void Map(WebApplication app, RouteGroupBuilder authorized, RouteGroupBuilder anonymous)
        {
            // CommonSettings.WEB_API_GET_LOGIN_URI: the only route outside /v1.18. A refused grant is 401, which
            // LoginAsync maps to LoginResponse.Invalid and RefreshTokenAsync to RefreshtokenException (sign-out).
            app.MapPost("/token", async (HttpRequest request, Store store) =>
            {
                if (!request.HasFormContentType)
                {
                    return Api.Error(400, "invalid_request", "A form-urlencoded body is expected.");
                }
                var form = await request.ReadFormAsync();
                string Field(string name) => form[name].ToString();
                var grantType = Field("grant_type");
                var timestamp = Field("timestamp");
                var deviceId = Field("device_id");
                var clientSecret = Field("client_secret");

                lock (store.Sync)
                {
                    var client = store.Data.Client;
                    if (Field("client_id") != client.AppId)
                    {
                        return Api.Error(400, "invalid_client", "Unknown client_id.");
                    }
                    if (!long.TryParse(timestamp, out _))
                    {
                        return Api.Error(400, "invalid_request", "timestamp is missing.");
                    }

                    switch (grantType)
                    {
                        case "password":
                        {
                            // DoLoginAsync signs: app id, user name, password, device id, timestamp, app secret.
                            var userName = Field("username");
                            var password = Field("password");
                            if (!Store.SignatureMatches(clientSecret, $"{client.AppId}{userName}{password}{deviceId}{timestamp}{client.AppSecret}"))
                            {
                                return Api.Error(400, "invalid_client", "client_secret does not match the request.");
                            }
                            var user = store.CheckPassword(userName, password);
                            if (user == null)
                            {
                                return Api.Error(401, "invalid_grant", "The user name or password is incorrect.");
                            }
                            return Results.Json(store.IssueTokens(user, deviceId, null));
                        }

                        case "refresh_token":
                        {
                            // DoRefreshTokenAsync signs: app id, refresh token, device id, timestamp, app secret.
                            var refreshToken = Field("refresh_token");
                            if (!Store.SignatureMatches(clientSecret, $"{client.AppId}{refreshToken}{deviceId}{timestamp}{client.AppSecret}"))
                            {
                                return Api.Error(400, "invalid_client", "client_secret does not match the request.");
                            }
                            var data = store.Refresh(refreshToken, string.IsNullOrEmpty(deviceId) ? null : deviceId);
                            if (data == null)
                            {
                                return Api.Error(401, "invalid_grant", "The refresh token is invalid or has been revoked.");
                            }
                            return Results.Json(data);
                        }

                        default:
                            return Api.Error(400, "unsupported_grant_type", $"grant_type '{grantType}' is not supported.");
                    }
                }
            });

            // ActivateToken {id: refresh token, deviceId} with the new access token → bool.
            authorized.MapPost("/me/activatetoken", (HttpContext http, Store store, ActivateTokenBody body) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(store.Activate(http.Me(), body.Id, body.DeviceId));
                }
            });

            authorized.MapGet("/me", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(Shapes.UserLogged(store, http.Me()));
                }
            });

            // JSON string e-mail → true when an account has it (the mail itself is not sent here).
            anonymous.MapPost("/me/restorepassword", (Store store, [FromBody] string? email) =>
            {
                lock (store.Sync)
                {
                    var user = string.IsNullOrWhiteSpace(email) ? null : store.UserByEmail(email);
                    if (user != null)
                    {
                        user.PasswordRestoreRequests++;
                    }
                    return Results.Json(user != null);
                }
            });
        }
    }
}
