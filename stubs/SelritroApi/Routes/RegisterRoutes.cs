// Stand-in for the app's web API on this machine: the sign-up wizard's checks and the new account
// (WebApiProvider.RegisterNameCheckAsync, RegisterEmailCheckAsync, RegisterNicknameCheckAsync, RegisterNewUserAsync).
using Microsoft.AspNetCore.Mvc;

namespace SelritroApi.Routes
{
    public static class RegisterRoutes
    {
        public static void Map(RouteGroupBuilder anonymous)
        {
            // Each check takes a JSON string and answers the enum's number, which the app casts.
            anonymous.MapPost("/register/namecheck", ([FromBody] string? name) =>
                Results.Json(Store.CheckName(name)));

            anonymous.MapPost("/register/emailcheck", (Store store, [FromBody] string? email) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(store.CheckEmail(email));
                }
            });

            anonymous.MapPost("/register/nicknamecheck", (Store store, [FromBody] string? nickname) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(store.CheckNickname(nickname));
                }
            });

            // UserRegister signed with AppSecret = MD5(app id, email, nickname, password, AppleId, FacebookToken,
            // timestamp, app secret) → the new user's id; a refused sign-up is 400 with an ApiError body.
            anonymous.MapPost("/register/newuser", (Store store, UserRegisterBody body) =>
            {
                lock (store.Sync)
                {
                    var client = store.Data.Client;
                    if (body.AppId != client.AppId)
                    {
                        return Api.Error(400, "invalid_client", "Unknown AppId.");
                    }
                    var preimage = $"{client.AppId}{body.Email}{body.Nickname}{body.Password}{body.AppleId}{body.FacebookToken}{body.Timestamp}{client.AppSecret}";
                    if (!Store.SignatureMatches(body.AppSecret, preimage))
                    {
                        return Api.Error(400, "invalid_client", "AppSecret does not match the request.");
                    }
                    var refused = store.Register(body, out var user);
                    if (refused != null)
                    {
                        return Api.Error(400, "invalid_" + refused, $"The {refused} was not accepted.");
                    }
                    return Results.Json(user!.Id);
                }
            });
        }
    }
}
