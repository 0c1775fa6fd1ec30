// Stand-in for the app's web API on this machine: the in-memory store, seeded from seed.json at start, with
// the accounts, tokens and the rules (sign-in, registration checks) that the routes share.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SelritroApi
{
    /// <summary>
    /// Everything the server knows. One lock (Sync) guards all of it: routes take it around each read or change.
    /// </summary>
    public class Store
    {
        #region Fields and construction

        public readonly object Sync = new();
        public SeedData Data { get; }
        /// <summary>The day the server started; "today±N" seed dates are relative to it.</summary>
        public DateOnly Today { get; }
        /// <summary>Access-token lifetime (SELRITRO_API_TOKEN_SECONDS, default 3600).</summary>
        public int TokenSeconds { get; }

        /// <summary>
        /// The app refreshes when its own clock passes arrival + expires_in, a moment after the server
        /// issued the token; this slack keeps a call made right at that edge from being refused.
        /// </summary>
        static readonly TimeSpan ExpirySlack = TimeSpan.FromSeconds(2);

        readonly Dictionary<string, AccessToken> accessTokens = new();
        readonly Dictionary<string, RefreshToken> refreshTokens = new();

        public Store(SeedData data, int tokenSeconds, DateOnly today)
        {
            Data = data;
            TokenSeconds = tokenSeconds;
            Today = today;
            foreach (var comic in Data.Comics)
            {
                comic.ReleaseDate = ParseDate(comic.Released) ?? Today;
                comic.Image ??= $"/comics/{comic.Id}.jpg";
            }
            foreach (var edition in Data.Series)
            {
                edition.Image ??= $"/series/{edition.Id}.jpg";
            }
        }

        public static Store Load(string path, int tokenSeconds)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            var data = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(path), options)
                ?? throw new InvalidDataException($"Empty seed file {path}");
            return new Store(data, tokenSeconds, DateOnly.FromDateTime(DateTime.Now));
        }

        /// <summary>
        /// "2024-04-10", "today", "today-30" or "today+14".
        /// </summary>
        public DateOnly? ParseDate(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            var match = Regex.Match(text.Trim(), @"^today(?:([+-])(\d+))?$", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                var days = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0;
                return Today.AddDays(match.Groups[1].Value == "-" ? -days : days);
            }
            return DateOnly.ParseExact(text.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Lookups

        public User? UserById(int id) => Data.Users.FirstOrDefault(u => u.Id == id);
        public Comic? ComicById(int id) => Data.Comics.FirstOrDefault(c => c.Id == id);
        public Edition? EditionById(int id) => Data.Series.FirstOrDefault(s => s.Id == id);
        public Publisher? PublisherById(int id) => Data.Publishers.FirstOrDefault(p => p.Id == id);
        public Language? LanguageById(int id) => Data.Languages.FirstOrDefault(l => l.Id == id);
        public Author? AuthorById(int id) => Data.Authors.FirstOrDefault(a => a.Id == id);
        public Shop? ShopById(int id) => Data.Shops.FirstOrDefault(s => s.Id == id);

        /// <summary>An edition's comics in issue order (numbered issues first, then by release).</summary>
        public IEnumerable<Comic> EditionComics(int editionId) =>
            Data.Comics.Where(c => c.SeriesId == editionId).OrderBy(c => c.Index ?? double.MaxValue).ThenBy(c => c.ReleaseDate).ThenBy(c => c.Id);

        /// <summary>All editions of one work (Edition.SerieId).</summary>
        public IEnumerable<Edition> SerieEditions(int serieId) => Data.Series.Where(e => e.SerieId == serieId);

        public int OwnedIn(User user, int editionId) => EditionComics(editionId).Count(c => user.Comic(c.Id)?.Owned == true);

        /// <summary>Users who own a comic of the edition and have not hidden it.</summary>
        public IEnumerable<User> EditionOwners(int editionId) =>
            Data.Users.Where(u => OwnedIn(u, editionId) > 0 && u.Edition(editionId)?.Hidden != true);

        /// <summary>The first release of an edition (its publication date).</summary>
        public DateOnly FirstRelease(int editionId) => EditionComics(editionId).Select(c => c.ReleaseDate).DefaultIfEmpty(Today).Min();

        /// <summary>
        /// Whether the viewer may see another user's collection: not blocked either way, and a private profile
        /// only to accepted followers.
        /// </summary>
        public bool Visible(User owner, User viewer)
        {
            if (owner.Id == viewer.Id)
            {
                return true;
            }
            if (Data.Blocks.Any(b => (b.UserId == owner.Id && b.BlockedId == viewer.Id) || (b.UserId == viewer.Id && b.BlockedId == owner.Id)))
            {
                return false;
            }
            return !owner.Settings.PrivacyPrivateProfile || Follows(viewer, owner);
        }

        public bool Follows(User follower, User followed) =>
            Data.Follows.Any(f => f.FollowerId == follower.Id && f.FollowedId == followed.Id && f.Accepted);

        public User? UserByEmail(string email) =>
            Data.Users.FirstOrDefault(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));

        public User? UserByNickname(string nickname) =>
            Data.Users.FirstOrDefault(u => string.Equals(u.Nickname, nickname.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>How many users own the comic.</summary>
        public int OwnerCount(int comicId) => Data.Users.Count(u => u.Comic(comicId)?.Owned == true);

        #endregion

        #region Signatures

        /// <summary>
        /// The app's ICryptoService.GetMD5StringBase64: the Android head returns lowercase hex despite the name, so
        /// both hex (any case) and Base64 of the MD5 are accepted.
        /// </summary>
        public static bool SignatureMatches(string? sent, string preimage)
        {
            if (string.IsNullOrEmpty(sent))
            {
                return false;
            }
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(preimage));
            return string.Equals(sent, Convert.ToHexString(hash), StringComparison.OrdinalIgnoreCase)
                || sent == Convert.ToBase64String(hash);
        }

        #endregion

        #region Tokens

        /// <summary>
        /// Password grant. The user name is an e-mail or a nickname; "social:facebook" / "social:apple" match the
        /// account registered with that Facebook token / Apple id (the password field carries it).
        /// </summary>
        public User? CheckPassword(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                return null;
            }
            switch (userName)
            {
                case "social:facebook":
                    return Data.Users.FirstOrDefault(u => !string.IsNullOrEmpty(u.FacebookToken) && u.FacebookToken == password);
                case "social:apple":
                    return Data.Users.FirstOrDefault(u => !string.IsNullOrEmpty(u.AppleId) && u.AppleId == password);
            }
            var user = userName.Contains('@') ? UserByEmail(userName) : UserByNickname(userName);
            return user != null && user.Password != null && user.Password == password ? user : null;
        }

        public LoginDataDto IssueTokens(User user, string? deviceId, string? replaces)
        {
            var now = DateTimeOffset.UtcNow;
            var access = new AccessToken { Token = NewToken(), UserId = user.Id, ExpiresAt = now.AddSeconds(TokenSeconds) };
            var refresh = new RefreshToken { Token = NewToken(), UserId = user.Id, DeviceId = deviceId, Replaces = replaces };
            accessTokens[access.Token] = access;
            refreshTokens[refresh.Token] = refresh;

            var newUser = user.IsNew;
            user.IsNew = false;
            return new LoginDataDto
            {
                AccessToken = access.Token,
                TokenType = "bearer",
                ExpiresIn = TokenSeconds,
                RefreshToken = refresh.Token,
                NewUser = newUser ? "true" : null,
                UserName = user.Nickname,
                Issued = now.ToString("r", CultureInfo.InvariantCulture),
                Expires = access.ExpiresAt.ToString("r", CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Refresh grant: a known, unrevoked refresh token of an existing user. The old refresh token stays usable
        /// until the new one is activated (the app keeps its old login data when activation fails).
        /// </summary>
        public LoginDataDto? Refresh(string refreshToken, string? deviceId)
        {
            if (string.IsNullOrEmpty(refreshToken) || !refreshTokens.TryGetValue(refreshToken, out var old) || old.Revoked)
            {
                return null;
            }
            var user = UserById(old.UserId);
            return user == null ? null : IssueTokens(user, deviceId ?? old.DeviceId, old.Token);
        }

        /// <summary>
        /// /me/activatetoken: the refresh token must belong to the caller (and to the device it was issued to, when
        /// both are known). Activating it revokes the token it replaced.
        /// </summary>
        public bool Activate(User caller, string? refreshToken, string? deviceId)
        {
            if (string.IsNullOrEmpty(refreshToken) || !refreshTokens.TryGetValue(refreshToken, out var token)
                || token.Revoked || token.UserId != caller.Id)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(token.DeviceId) && !string.IsNullOrEmpty(deviceId) && token.DeviceId != deviceId)
            {
                return false;
            }
            token.Activated = true;
            if (token.Replaces != null && refreshTokens.TryGetValue(token.Replaces, out var replaced))
            {
                replaced.Revoked = true;
            }
            return true;
        }

        /// <summary>
        /// The user behind a bearer access token, or null when it is unknown or expired.
        /// </summary>
        public User? UserForAccessToken(string token)
        {
            if (!accessTokens.TryGetValue(token, out var access))
            {
                return null;
            }
            if (access.ExpiresAt + ExpirySlack < DateTimeOffset.UtcNow)
            {
                accessTokens.Remove(token);
                return null;
            }
            return UserById(access.UserId);
        }

        /// <summary>Drops every token of a user (used when an account goes away).</summary>
        public void RevokeAll(int userId)
        {
            foreach (var key in accessTokens.Where(t => t.Value.UserId == userId).Select(t => t.Key).ToList())
            {
                accessTokens.Remove(key);
            }
            foreach (var token in refreshTokens.Values.Where(t => t.UserId == userId))
            {
                token.Revoked = true;
            }
        }

        /// <summary>The user of a known, unrevoked refresh token (push registration names the device's user so).</summary>
        public User? UserForRefreshToken(string? refreshToken) =>
            !string.IsNullOrEmpty(refreshToken) && refreshTokens.TryGetValue(refreshToken, out var token) && !token.Revoked
                ? UserById(token.UserId) : null;

        static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        #endregion

        #region Collection rules

        public static string Day(DateOnly date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// Owning a comic takes it off the wishlist and puts its edition in the library (collecting); giving up
        /// the last one leaves the edition out of the library (MySerie null) and off the reading list.
        /// </summary>
        public void SetOwned(User user, Comic comic, bool owned)
        {
            var entry = user.ComicEntry(comic.Id);
            if (owned && !entry.Owned)
            {
                entry.AddedAt = Day(Today);
            }
            entry.Owned = owned;
            if (owned)
            {
                entry.Wanted = false;
                user.EditionEntry(comic.SeriesId);
            }
            else if (OwnedIn(user, comic.SeriesId) == 0)
            {
                user.ReadingList.Remove(comic.SeriesId);
            }
        }

        /// <summary>Marks a comic read on a day (null: unknown) and, when given, rates it.</summary>
        public void SetRead(User user, Comic comic, DateOnly? day, int? rate)
        {
            var entry = user.ComicEntry(comic.Id);
            entry.Read = true;
            entry.ReadDate = day.HasValue ? Day(day.Value) : null;
            if (rate is > 0)
            {
                SetRate(user, comic, rate.Value);
            }
        }

        public void SetRate(User user, Comic comic, int rate)
        {
            var entry = user.ComicEntry(comic.Id);
            entry.Rate = rate is >= 1 and <= 5 ? rate : null;
            entry.RatedAt = entry.Rate.HasValue ? Day(Today) : null;
        }

        /// <summary>All users' rates of a comic.</summary>
        public List<int> ComicRates(int comicId) =>
            Data.Users.Select(u => u.Comic(comicId)?.Rate).Where(r => r.HasValue).Select(r => r!.Value).ToList();

        /// <summary>All users' non-zero rates of an edition in one category.</summary>
        public List<int> EditionRates(int editionId, Func<UserEdition, int> category) =>
            Data.Users.Select(u => u.Edition(editionId)).Where(e => e != null).Select(e => category(e!)).Where(r => r > 0).ToList();

        /// <summary>The next comic to read of each edition of the reading list: the first owned, unread one.</summary>
        public IEnumerable<Comic> NextToRead(User user) =>
            user.ReadingList.Select(id => EditionComics(id).FirstOrDefault(c => user.Comic(c.Id) is { Owned: true, Read: false }))
                .Where(c => c != null).Select(c => c!);

        #endregion

        #region Registration rules

        // Values of the app's CommonEnums NameValidation / EmailValidation / NicknameValidation.
        public const int NameValid = 0, NameEmpty = 1, NameInvalidCharacters = 2, NameWrongLength = 3;
        public const int EmailAvailable = 0, EmailEmpty = 1, EmailWrongFormat = 2, EmailInUse = 3;
        public const int NicknameAvailable = 0, NicknameEmpty = 1, NicknameInvalidCharacters = 2, NicknameWrongLength = 3, NicknameInUse = 4;

        /// <summary>Public name: 2–50 letters, spaces, apostrophes, hyphens or dots.</summary>
        public static int CheckName(string? name)
        {
            var value = name?.Trim() ?? "";
            if (value.Length == 0) return NameEmpty;
            if (!Regex.IsMatch(value, @"^[\p{L}\p{M}][\p{L}\p{M} '\.\-]*$")) return NameInvalidCharacters;
            if (value.Length < 2 || value.Length > 50) return NameWrongLength;
            return NameValid;
        }

        /// <summary>
        /// E-mail: the app's own rule (RestorePasswordViewModel's pattern, its typo-domain check and its ban on commas,
        /// spaces and accents); InUse when an account has it.
        /// </summary>
        public int CheckEmail(string? email)
        {
            var value = email?.Trim() ?? "";
            if (value.Length == 0) return EmailEmpty;
            if (!IsWellFormedEmail(value)) return EmailWrongFormat;
            if (UserByEmail(value) != null) return EmailInUse;
            return EmailAvailable;
        }

        public static bool IsWellFormedEmail(string value) =>
            value.Length <= 100
            && Regex.IsMatch(value, @"^([0-9a-zA-Z]([\+\-\.\w]*[0-9a-zA-Z_])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$")
            && !Regex.IsMatch(value, @"((?<=@)(gmial|gemail|gamil|hotmial))|(\.con)$|((?<=gmail)\.es)")
            && !Regex.IsMatch(value, @"[,ñÑáàâäéèêëíìîïóòôöúùûüÁÀÂÄÉÈÊËÍÌÎÏÓÒÔÖÚÙÛÜ\s]");

        /// <summary>Nickname: 3–20 of a-z, 0-9, "_" and "."; InUse when an account has it (any case).</summary>
        public int CheckNickname(string? nickname)
        {
            var value = nickname?.Trim() ?? "";
            if (value.Length == 0) return NicknameEmpty;
            if (!Regex.IsMatch(value, @"^[A-Za-z0-9_\.]+$")) return NicknameInvalidCharacters;
            if (value.Length < 3 || value.Length > 20) return NicknameWrongLength;
            if (UserByNickname(value) != null) return NicknameInUse;
            return NicknameAvailable;
        }

        /// <summary>The app's e-mail sign-up rule (RegisterViewModel.ValidatePassword): 5–15 characters.</summary>
        public static bool IsValidPassword(string? password) => password != null && password.Length >= 5 && password.Length <= 15;

        /// <summary>
        /// Adds the account; returns the reason when it is refused. Facebook/Apple sign-ups carry their token/id and
        /// may leave the password out.
        /// </summary>
        public string? Register(UserRegisterBody body, out User? user)
        {
            user = null;
            var social = !string.IsNullOrEmpty(body.FacebookToken) || !string.IsNullOrEmpty(body.AppleId);
            if (CheckName(body.Name) != NameValid) return "name";
            if (CheckEmail(body.Email) != EmailAvailable) return "email";
            if (CheckNickname(body.Nickname) != NicknameAvailable) return "nickname";
            if (!social && !IsValidPassword(body.Password)) return "password";
            if (!string.IsNullOrEmpty(body.FacebookToken) && Data.Users.Any(u => u.FacebookToken == body.FacebookToken)) return "facebook";
            if (!string.IsNullOrEmpty(body.AppleId) && Data.Users.Any(u => u.AppleId == body.AppleId)) return "apple";

            user = new User
            {
                Id = Data.Users.Count == 0 ? 1 : Data.Users.Max(u => u.Id) + 1,
                Name = body.Name!.Trim(),
                Nickname = body.Nickname!.Trim(),
                Email = body.Email!.Trim(),
                Password = string.IsNullOrEmpty(body.Password) ? null : body.Password,
                FacebookToken = string.IsNullOrEmpty(body.FacebookToken) ? null : body.FacebookToken,
                AppleId = string.IsNullOrEmpty(body.AppleId) ? null : body.AppleId,
                ReceiveOffers = body.ReceiveOffers,
                EmailVerified = false,
                IsNew = true
            };
            Data.Users.Add(user);
            return null;
        }

        #endregion
    }
}
