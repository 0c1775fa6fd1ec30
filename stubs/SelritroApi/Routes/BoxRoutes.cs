// Stand-in for the app's web API on this machine: the subscription box ("Mi caja", /mybox/*), the shop's
// provinces (/shop/provinces) and Stripe's payment-method route (POST /v1/payment_methods, which Stripe.net calls
// at CommonSettings.STRIPE_API_BASE). Billing answers unpaid: every charge and card set-up is declined unless a
// test's own call (POST /testing/billing?outcome=accept|sca) says otherwise; POST /testing/mybox/close?user=
// closes a user's current box as the month's end does (and charges it).
using System.Security.Cryptography;
using System.Text.Json.Serialization;

namespace SelritroApi
{
    /// <summary>A province of the shop (Models/Province.cs); all in Spain (idCountry 724).</summary>
    public class Province
    {
        [JsonPropertyName("idCountry")] public int IdCountry { get; set; } = 724;
        [JsonPropertyName("idProvince")] public int IdProvince { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; } = "";
        [JsonPropertyName("idZone")] public int IdZone { get; set; }
    }

    /// <summary>Models/UserAddress.cs as the app posts it and reads it back.</summary>
    public class BoxAddress
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("name")] public string? Name { get; set; }
        [JsonPropertyName("lastName")] public string? LastName { get; set; }
        [JsonPropertyName("street1")] public string? Street1 { get; set; }
        [JsonPropertyName("street2")] public string? Street2 { get; set; }
        [JsonPropertyName("idProvince")] public int IdProvince { get; set; }
        [JsonPropertyName("city")] public string? City { get; set; }
        [JsonPropertyName("zipCode")] public string? ZipCode { get; set; }
        [JsonPropertyName("idCountry")] public int IdCountry { get; set; }
        [JsonPropertyName("phone")] public string? Phone { get; set; }
        [JsonPropertyName("notes")] public string? Notes { get; set; }
        [JsonPropertyName("provinceName")] public string? ProvinceName { get; set; }
        [JsonPropertyName("countryName")] public string? CountryName { get; set; }
    }

    /// <summary>Models/NewUserPayment.cs: idMode 3 (Stripe), the payment-method token, and whether to pay now.</summary>
    public class NewPaymentBody
    {
        [JsonPropertyName("idMode")] public int IdMode { get; set; }
        [JsonPropertyName("token")] public string? Token { get; set; }
        [JsonPropertyName("pay")] public bool Pay { get; set; }
    }

    /// <summary>A card tokenized by the Stripe stand-in: what a payment method shows (brand and last digits).</summary>
    public record Card(string Id, string Brand, string Last4);

    /// <summary>A box in force at start (seed "boxes"): its editions, address, shipping mode and card.</summary>
    public class SeedBox
    {
        public int UserId { get; set; }
        public List<BoxSubscription> Editions { get; set; } = new();
        public BoxAddress? Address { get; set; }
        public int ShippingMode { get; set; }
        public Card? Card { get; set; }
    }

    /// <summary>An edition subscribed to in a box.</summary>
    public class BoxSubscription
    {
        public int EditionId { get; set; }
        public bool Paused { get; set; }
    }

    /// <summary>
    /// A user's box: made by /mybox/initialize, created (in force) once a card is accepted. The current box runs
    /// 30 days from Start; its comics are those of the active editions released in that time, less the removed
    /// ones. Closing freezes its contents and charges it.
    /// </summary>
    public class UserBox
    {
        public int Id { get; set; }
        public bool Created { get; set; }
        public List<BoxSubscription> Editions { get; } = new();
        public BoxAddress? Address { get; set; }
        public int ShippingMode { get; set; }
        public Card? Payment { get; set; }
        public DateOnly Start { get; set; }
        public int Status { get; set; }
        public HashSet<int> Removed { get; } = new();
        /// <summary>The comics of a closed box, fixed when it closed.</summary>
        public List<int>? Frozen { get; set; }
        public int? OrderId { get; set; }
        public int OrderStatus { get; set; }

        public DateOnly Closing => Start.AddDays(30);
    }

    /// <summary>
    /// A charge that waits for the bank's authentication (SCA): made when billing asks for it, finished by the
    /// capture route with its id.
    /// </summary>
    public record PendingCharge(string Id, int UserId, string? CardId, bool PayBox);

    /// <summary>Every box, card and pending charge, guarded by Store.Sync.</summary>
    public class BoxBook
    {
        public Dictionary<int, UserBox> Boxes { get; } = new();
        public Dictionary<string, Card> Cards { get; } = new();
        public Dictionary<string, PendingCharge> Pending { get; } = new();
        /// <summary>"decline" (billing's own answer), "accept" or "sca": set only by a test's own call.</summary>
        public string Outcome { get; set; } = "decline";
        public int NextId { get; set; } = 1;

        public static string NewId(string prefix) => prefix + Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
    }
}

namespace SelritroApi.Routes
{
    public static class BoxRoutes
    {
        // CommonEnums values: GlobalBoxStatus, BoxStatus, PaymentStatus, BoxItemStatus, BoxEditions, ShopOrderStatus.
        const int GlobalInactive = 0, GlobalActive = 1, GlobalEmpty = 2;
        const int BoxActive = 0, BoxClosed = 1, BoxErrorPayment = 101;
        const int PaymentFailure = 0, PaymentSuccess = 1, PaymentAuthenticationRequested = 2;
        const int EditionPaused = 1;
        const int ModeAll = 0, ModeOwned = 1, ModeWanted = 2, ModeNew = 3;
        const int OrderCreated = 0, OrderPaid = 2;
        /// <summary>ShippingMode: 1 ASM (courier), 2 Correos (post office), and what each costs.</summary>
        static readonly Dictionary<int, decimal> ShippingCosts = new() { [1] = 4.95m, [2] = 2.95m };

        public static void Map(WebApplication app, RouteGroupBuilder authorized)
        {
            var book = app.Services.GetRequiredService<BoxBook>();
            var seed = app.Services.GetRequiredService<Store>();
            foreach (var seeded in seed.Data.Boxes)
            {
                var box = new UserBox { Id = book.NextId++, Created = true, Start = seed.Today.AddDays(-14), ShippingMode = seeded.ShippingMode };
                box.Editions.AddRange(seeded.Editions);
                if (seeded.Address != null)
                {
                    var province = seed.Data.Provinces.First(p => p.IdProvince == seeded.Address.IdProvince);
                    seeded.Address.Id = book.NextId++;
                    seeded.Address.IdCountry = province.IdCountry;
                    seeded.Address.ProvinceName = province.Name;
                    seeded.Address.CountryName = "Spain";
                    box.Address = seeded.Address;
                }
                if (seeded.Card != null)
                {
                    box.Payment = book.Cards[$"pm_seed{seeded.UserId}"] = seeded.Card with { Id = $"pm_seed{seeded.UserId}" };
                }
                book.Boxes[seeded.UserId] = box;
            }

            authorized.MapGet("/shop/provinces", (Store store) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(store.Data.Provinces);
                }
            });

            authorized.MapGet("/mybox", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(MyBox(store, book, http.Me(), false));
                }
            });

            authorized.MapGet("/mybox/settings", () => Results.Json(new { canUndoClosedBox = true }));

            // The wizard's first step: the box being made, with its editions → MyBoxInProgress.
            authorized.MapPost("/mybox/initialize", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    Open(store, book, user);
                    return Results.Json(MyBox(store, book, user, true));
                }
            });

            authorized.MapGet("/mybox/editions", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var box = Box(book, http.Me());
                    var editions = box?.Editions.Select(s => EditionShape(store, store.EditionById(s.EditionId)!, box, s.Paused ? EditionPaused : 0)).ToList();
                    return Results.Json(editions ?? new List<object>());
                }
            });

            // Editions that may be added, by tab (mode) and title filter → IEnumerableWithCount<BoxEdition>.
            authorized.MapGet("/mybox/editions/available", (HttpContext http, Store store, int mode, string? filter, int page) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var box = Box(book, user);
                    var list = Available(store, box, user, mode);
                    if (!string.IsNullOrWhiteSpace(filter))
                    {
                        list = list.Where(e => e.Title.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase));
                    }
                    return Results.Json(Api.Page(list, page, e => EditionShape(store, e, box, 0)));
                }
            });

            // One edition for the add popup → MyBoxEditionStatus.
            authorized.MapGet("/mybox/edition/{id:int}", (HttpContext http, Store store, int id) =>
            {
                lock (store.Sync)
                {
                    var edition = store.EditionById(id);
                    if (edition == null)
                    {
                        return Api.NotFound($"Edition {id}");
                    }
                    var box = Box(book, http.Me());
                    var added = box?.Editions.Any(s => s.EditionId == id) == true;
                    return Results.Json(new
                    {
                        addedToBox = added,
                        edition = EditionShape(store, edition, box, 0),
                        issuesInBox = added ? Items(store, box!).Where(c => c.SeriesId == id).Select(c => BoxItem(store, c)).ToList() : null
                    });
                }
            });

            // → AddSerieBoxResponse: the edition's comics that go into the current box. Finished editions can't be added.
            authorized.MapPost("/mybox/editions/add", (HttpContext http, Store store, int id) =>
            {
                lock (store.Sync)
                {
                    var edition = store.EditionById(id);
                    if (edition == null)
                    {
                        return Api.NotFound($"Edition {id}");
                    }
                    if (edition.Closed)
                    {
                        return Results.Json(new { success = false, newItems = (object?)null });
                    }
                    var box = Open(store, book, http.Me());
                    if (!box.Editions.Any(s => s.EditionId == id))
                    {
                        box.Editions.Add(new BoxSubscription { EditionId = id });
                    }
                    return Results.Json(new { success = true, newItems = Items(store, box).Where(c => c.SeriesId == id).Select(c => BoxItem(store, c)).ToList() });
                }
            });

            authorized.MapPost("/mybox/editions/remove", (HttpContext http, Store store, int id) =>
            {
                lock (store.Sync)
                {
                    var box = Box(book, http.Me());
                    return Results.Json(box != null && box.Editions.RemoveAll(s => s.EditionId == id) > 0);
                }
            });

            // Pause (1) or activate (0) an edition of the box.
            authorized.MapPost("/mybox/editions/update", (HttpContext http, Store store, int id, int status) =>
            {
                lock (store.Sync)
                {
                    var subscription = Box(book, http.Me())?.Editions.FirstOrDefault(s => s.EditionId == id);
                    if (subscription == null || status is < 0 or > 1)
                    {
                        return Results.Json(false);
                    }
                    subscription.Paused = status == EditionPaused;
                    return Results.Json(true);
                }
            });

            // Take a comic out of the current box, or put all taken out back → BoxResponseBase (+ ignoredItemsCount).
            authorized.MapPost("/mybox/items/remove", (HttpContext http, Store store, int id) =>
            {
                lock (store.Sync)
                {
                    var box = Box(book, http.Me());
                    if (box == null || !Items(store, box).Any(c => c.Id == id))
                    {
                        return Api.Error(400, "not_in_box", $"Comic {id} is not in the box.");
                    }
                    box.Removed.Add(id);
                    return Results.Json(BoxResponse(store, box));
                }
            });

            authorized.MapPost("/mybox/items/restore", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var box = Box(book, http.Me());
                    if (box == null)
                    {
                        return Api.NotFound("The box");
                    }
                    box.Removed.Clear();
                    return Results.Json(BoxResponse(store, box));
                }
            });

            // Models/UserAddress.cs → bool: the required fields, a 5-character zip and a known province.
            authorized.MapPost("/mybox/address", (HttpContext http, Store store, BoxAddress address) =>
            {
                lock (store.Sync)
                {
                    var province = store.Data.Provinces.FirstOrDefault(p => p.IdProvince == address.IdProvince);
                    if (province == null || address.ZipCode?.Trim().Length != 5 || new[] { address.Name, address.LastName, address.Street1, address.City }.Any(string.IsNullOrWhiteSpace))
                    {
                        return Results.Json(false);
                    }
                    var box = Open(store, book, http.Me());
                    address.Id = box.Address?.Id ?? book.NextId++;
                    address.IdCountry = province.IdCountry;
                    address.ProvinceName = province.Name;
                    address.CountryName = "Spain";
                    box.Address = address;
                    return Results.Json(true);
                }
            });

            authorized.MapPost("/mybox/shipping", (HttpContext http, Store store, int id) =>
            {
                lock (store.Sync)
                {
                    if (!ShippingCosts.ContainsKey(id))
                    {
                        return Results.Json(false);
                    }
                    Open(store, book, http.Me()).ShippingMode = id;
                    return Results.Json(true);
                }
            });

            // A new card (and, with pay, the unpaid box) → PaymentResult<UserPayment>.
            authorized.MapPost("/mybox/payment", (HttpContext http, Store store, NewPaymentBody body) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    if (body.IdMode != 3 || body.Token == null || !book.Cards.TryGetValue(body.Token, out var card))
                    {
                        return Results.Json(Declined("No such payment method."));
                    }
                    return Results.Json(Charge(http, store, book, user, card.Id, body.Pay));
                }
            });

            // After the bank's authentication: token is the charge waiting for it.
            authorized.MapPost("/mybox/paymentcapture", (HttpContext http, Store store, NewPaymentBody body) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(Capture(store, book, http.Me(), body.Token));
                }
            });

            // Pay the unpaid (closed) box with the card in force → PaymentResult<object>.
            authorized.MapPost("/mybox/pay", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    var box = Box(book, user);
                    if (box == null || box.Status != BoxErrorPayment)
                    {
                        return Results.Json(Declined("There is no box to pay."));
                    }
                    return Results.Json(Charge(http, store, book, user, null, true));
                }
            });

            authorized.MapPost("/mybox/paycapture", (HttpContext http, Store store, string? token) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(Capture(store, book, http.Me(), token));
                }
            });

            // → ApiResult<MyBox>: the box ends; its editions, address and card go with it.
            authorized.MapPost("/mybox/cancel", (HttpContext http, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = http.Me();
                    if (!book.Boxes.Remove(user.Id))
                    {
                        return Api.Refused("no_box", "There is no box to cancel.");
                    }
                    return Api.Success(MyBox(store, book, user, false));
                }
            });

            // Stripe's POST /v1/payment_methods (form-encoded, as Stripe.net sends it): a card becomes a payment method.
            app.MapPost("/v1/payment_methods", async (HttpContext http, Store store) =>
            {
                var form = await http.Request.ReadFormAsync();
                var number = form["card[number]"].ToString();
                if (string.IsNullOrEmpty(http.Request.Headers.Authorization.ToString()))
                {
                    return Results.Json(new { error = new { type = "invalid_request_error", message = "You did not provide an API key." } }, statusCode: 401);
                }
                if (form["type"] != "card" || number.Length < 12 || !number.All(char.IsDigit))
                {
                    return Results.Json(new { error = new { type = "card_error", code = "invalid_number", message = "Your card number is incorrect." } }, statusCode: 402);
                }
                // Stripe's brand code, and the name the box's payment description shows.
                var (code, brand) = number.StartsWith('4') ? ("visa", "Visa") : number.StartsWith("34") || number.StartsWith("37") ? ("amex", "American express")
                    : number[0] is '2' or '5' ? ("mastercard", "Master card") : ("unknown", "Card");
                var card = new Card(BoxBook.NewId("pm_"), brand, number[^4..]);
                lock (store.Sync)
                {
                    book.Cards[card.Id] = card;
                }
                return Results.Json(new
                {
                    id = card.Id,
                    @object = "payment_method",
                    type = "card",
                    created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    livemode = false,
                    billing_details = new { name = form["billing_details[name]"].ToString() },
                    card = new { brand = code, last4 = card.Last4, exp_month = int.TryParse(form["card[exp_month]"], out var m) ? m : 0, exp_year = int.TryParse(form["card[exp_year]"], out var y) ? y : 0 }
                });
            });

            // Test-only: what billing answers from now on. Only a test calls it; the app never does.
            app.MapPost("/testing/billing", (Store store, string outcome) =>
            {
                if (outcome is not ("decline" or "accept" or "sca"))
                {
                    return Results.BadRequest();
                }
                lock (store.Sync)
                {
                    book.Outcome = outcome;
                }
                return Results.Ok();
            });

            // Test-only: the month's end for one user's box: it closes with its comics and is charged.
            app.MapPost("/testing/mybox/close", (HttpContext http, Store store, string user) =>
            {
                lock (store.Sync)
                {
                    var owner = store.UserByNickname(user);
                    var box = owner == null ? null : Box(book, owner);
                    if (box == null || !box.Created || box.Status != BoxActive)
                    {
                        return Results.BadRequest();
                    }
                    box.Frozen = Items(store, box).Select(c => c.Id).ToList();
                    box.Status = BoxClosed;
                    box.OrderId = book.NextId++;
                    box.OrderStatus = OrderCreated;
                    var result = Charge(http, store, book, owner!, null, true);
                    return Results.Json(result);
                }
            });
        }

        /// <summary>
        /// Models/BoxStatusSummary.cs for Discover's box widget: not created (0), active (1), closed and paid,
        /// ready to ship (2), or its charge declined (3).
        /// </summary>
        public static BoxStatusSummaryDto Summary(Store store, BoxBook book, User user)
        {
            var box = Box(book, user);
            if (box == null || !box.Created)
            {
                return new BoxStatusSummaryDto { Status = 0 };
            }
            return new BoxStatusSummaryDto
            {
                Status = box.Status switch { BoxActive => 1, BoxErrorPayment => 3, _ => 2 },
                ComicCount = Items(store, box).Count,
                BoxDate = Api.UnixSeconds(box.Start),
                ShippingDate = Api.UnixSeconds(box.Closing.AddDays(3))
            };
        }

        /// <summary>
        /// Models/BoxEditionStatus.cs for the series page's box widget: in the user's box (3, with its comics in
        /// the current box), open to add to a box in force (2), open but no box yet (1), or finished (0).
        /// </summary>
        public static object EditionBox(Store store, BoxBook book, User user, Edition edition)
        {
            var box = Box(book, user);
            var inBox = box?.Editions.Any(s => s.EditionId == edition.Id) == true;
            var status = inBox ? 3 : edition.Closed ? 0 : box is { Created: true } ? 2 : 1;
            return new { status, issues = inBox ? Items(store, box!).Where(c => c.SeriesId == edition.Id).Select(c => BoxItem(store, c)).ToList() : new List<object>() };
        }

        #region Rules

        static UserBox? Box(BoxBook book, User user) => book.Boxes.GetValueOrDefault(user.Id);

        /// <summary>The user's box, made (not yet in force) on first use; its first box starts two weeks ago.</summary>
        static UserBox Open(Store store, BoxBook book, User user)
        {
            if (!book.Boxes.TryGetValue(user.Id, out var box))
            {
                box = new UserBox { Id = book.NextId++, Start = store.Today.AddDays(-14) };
                book.Boxes[user.Id] = box;
            }
            return box;
        }

        /// <summary>The comics of the current box: frozen once closed, else the active editions' releases in its time.</summary>
        static List<Comic> AllItems(Store store, UserBox box)
        {
            if (box.Frozen != null)
            {
                return box.Frozen.Select(id => store.ComicById(id)!).ToList();
            }
            var active = box.Editions.Where(s => !s.Paused).Select(s => s.EditionId).ToHashSet();
            return store.Data.Comics.Where(c => active.Contains(c.SeriesId) && c.ReleaseDate >= box.Start && c.ReleaseDate <= box.Closing)
                .OrderBy(c => c.ReleaseDate).ThenBy(c => c.Id).ToList();
        }

        static List<Comic> Items(Store store, UserBox box) => AllItems(store, box).Where(c => !box.Removed.Contains(c.Id)).ToList();

        /// <summary>The active editions' comics due in the 30 days after the current box.</summary>
        static List<Comic> NextItems(Store store, UserBox box)
        {
            var active = box.Editions.Where(s => !s.Paused).Select(s => s.EditionId).ToHashSet();
            return store.Data.Comics.Where(c => active.Contains(c.SeriesId) && c.ReleaseDate > box.Closing && c.ReleaseDate <= box.Closing.AddDays(30))
                .OrderBy(c => c.ReleaseDate).ThenBy(c => c.Id).ToList();
        }

        /// <summary>
        /// Open editions not in the box: all of them (mode 0), those the user collects (1), those with a wanted
        /// comic or wished for (2), or those first out in the last 60 days (3).
        /// </summary>
        static IEnumerable<Edition> Available(Store store, UserBox? box, User user, int mode)
        {
            var list = store.Data.Series.Where(e => !e.Closed && box?.Editions.Any(s => s.EditionId == e.Id) != true);
            return mode switch
            {
                ModeOwned => list.Where(e => store.OwnedIn(user, e.Id) > 0),
                ModeWanted => list.Where(e => user.Edition(e.Id)?.Wanted == true || store.EditionComics(e.Id).Any(c => user.Comic(c.Id)?.Wanted == true)),
                ModeNew => list.Where(e => store.FirstRelease(e.Id) > store.Today.AddDays(-60)),
                _ => list
            };
        }

        /// <summary>The box's price: 5% off each comic; shipping by the chosen mode, none for an empty box.</summary>
        static decimal Price(Comic comic) => Math.Round((decimal)comic.Price * 0.95m, 2);

        static (decimal Subtotal, decimal Discount, decimal Shipping, decimal Total) Totals(List<Comic> items, UserBox box)
        {
            var subtotal = items.Sum(Price);
            var discount = items.Sum(c => (decimal)c.Price) - subtotal;
            var shipping = items.Count > 0 ? ShippingCosts.GetValueOrDefault(box.ShippingMode) : 0m;
            return (subtotal, discount, shipping, subtotal + shipping);
        }

        /// <summary>
        /// A charge as billing answers it: declined unless a test said otherwise; "sca" waits for the bank. A
        /// card (cardId) is taken on when accepted; pay settles the unpaid box.
        /// </summary>
        static object Charge(HttpContext http, Store store, BoxBook book, User user, string? cardId, bool pay)
        {
            var box = Box(book, user);
            switch (book.Outcome)
            {
                case "accept":
                    return Accepted(store, book, user, cardId, pay);
                case "sca":
                    var pending = new PendingCharge(BoxBook.NewId("pi_"), user.Id, cardId, pay);
                    book.Pending[pending.Id] = pending;
                    var url = $"{http.Request.Scheme}://{http.Request.Host}/sca/{pending.Id}";
                    return new { status = PaymentAuthenticationRequested, errorCode = 0, errorMessage = (string?)null, actionUrl = url, data = (object?)null };
                default:
                    if (pay && box is { Status: BoxClosed, OrderStatus: not OrderPaid })
                    {
                        box.Status = BoxErrorPayment;
                    }
                    return Declined("Your card was declined.");
            }
        }

        static object Capture(Store store, BoxBook book, User user, string? token)
        {
            if (token == null || !book.Pending.TryGetValue(token, out var pending) || pending.UserId != user.Id)
            {
                return Declined("No such payment waits for authentication.");
            }
            book.Pending.Remove(token);
            return Accepted(store, book, user, pending.CardId, pending.PayBox);
        }

        static object Accepted(Store store, BoxBook book, User user, string? cardId, bool pay)
        {
            var box = Open(store, book, user);
            if (cardId != null)
            {
                box.Payment = book.Cards[cardId];
                box.Created = true;
            }
            if (pay && box.Status is BoxClosed or BoxErrorPayment)
            {
                box.Status = BoxClosed;
                box.OrderStatus = OrderPaid;
            }
            return new { status = PaymentSuccess, errorCode = 0, errorMessage = (string?)null, actionUrl = (string?)null, data = Payment(box) };
        }

        static object Declined(string message) =>
            new { status = PaymentFailure, errorCode = 402, errorMessage = message, actionUrl = (string?)null, data = (object?)null };

        #endregion

        #region Shapes

        /// <summary>Models/UserPayment.cs: idMode 3 (card), described by brand and last digits.</summary>
        static object? Payment(UserBox box) =>
            box.Payment == null ? null : new { id = box.Id, idMode = 3, description = $"{box.Payment.Brand} {box.Payment.Last4}" };

        /// <summary>Models/MyBox.cs (MyBoxInProgress adds myEditions).</summary>
        static object MyBox(Store store, BoxBook book, User user, bool inProgress)
        {
            var box = Box(book, user) ?? new UserBox { Start = store.Today.AddDays(-14) };
            var active = box.Editions.Count(s => !s.Paused);
            var status = !box.Created ? GlobalInactive : active > 0 || box.Status != BoxActive ? GlobalActive : GlobalEmpty;
            var suggestions = Available(store, box, user, ModeOwned).Concat(Available(store, box, user, ModeWanted)).Distinct().Take(5)
                .Select(e => EditionShape(store, e, box, 0)).ToList();
            return new
            {
                properties = new
                {
                    status,
                    payment = Payment(box),
                    address = box.Address,
                    idShippingMode = box.ShippingMode,
                    editionsCount = box.Editions.Count,
                    pausedEditionsCount = box.Editions.Count - active,
                    userHasBoxEditions = Available(store, box, user, ModeOwned).Any()
                },
                currentBox = CurrentBox(store, box),
                nextBoxItems = NextItems(store, box).Select(c => BoxItem(store, c)).ToList(),
                suggestions = suggestions.Count > 0 ? suggestions : null,
                previousBoxOrder = box.OrderId == null ? null : new
                {
                    id = box.OrderId,
                    status = box.OrderStatus,
                    boxDate = Api.UnixSeconds(box.Start),
                    url = $"/mybox/orders/{box.OrderId}"
                },
                announcement = (object?)null,
                showCoronavirusInfo = false,
                myEditions = inProgress ? box.Editions.Select(s => EditionShape(store, store.EditionById(s.EditionId)!, box, s.Paused ? EditionPaused : 0)).ToList() : null
            };
        }

        /// <summary>Models/BoxDetail.cs: dates in Unix seconds; deadline two days, payment one and shipping three after closing.</summary>
        static object CurrentBox(Store store, UserBox box)
        {
            var items = Items(store, box);
            var (subtotal, discount, shipping, total) = Totals(items, box);
            return new
            {
                id = box.Id,
                startDate = Api.UnixSeconds(box.Start),
                closingDate = Api.UnixSeconds(box.Closing),
                shippingDate = Api.UnixSeconds(box.Closing.AddDays(3)),
                paymentDate = Api.UnixSeconds(box.Closing.AddDays(1)),
                deadlineDate = Api.UnixSeconds(box.Closing.AddDays(-2)),
                items = items.Select(c => BoxItem(store, c)).ToList(),
                subtotal,
                discount,
                shippingCost = shipping,
                total,
                status = box.Status,
                comicCount = items.Count,
                ignoredItemsCount = AllItems(store, box).Count(c => box.Removed.Contains(c.Id))
            };
        }

        /// <summary>Models/BoxOrderResponse.cs (a BoxResponseBase with the count taken out).</summary>
        static object BoxResponse(Store store, UserBox box)
        {
            var items = Items(store, box);
            var (subtotal, discount, shipping, total) = Totals(items, box);
            return new
            {
                boxItems = items.Select(c => BoxItem(store, c)).ToList(),
                nextBoxItems = NextItems(store, box).Select(c => BoxItem(store, c)).ToList(),
                subtotal,
                discount,
                shippingCost = shipping,
                total,
                ignoredItemsCount = AllItems(store, box).Count(c => box.Removed.Contains(c.Id))
            };
        }

        /// <summary>Models/BoxItem.cs: a comic (its edition's title and number) at the box's price.</summary>
        static object BoxItem(Store store, Comic comic) => new
        {
            id = comic.Id,
            title = store.EditionById(comic.SeriesId)?.Title,
            subtitle = "#" + comic.IssueNumber,
            image = comic.Image,
            price = Price(comic),
            basePrice = (decimal)comic.Price,
            releaseDate = Api.UnixSeconds(comic.ReleaseDate)
        };

        /// <summary>Models/BoxEdition.cs: the next issue the box would bring and how many are out.</summary>
        static object EditionShape(Store store, Edition edition, UserBox? box, int status)
        {
            var from = box?.Start ?? store.Today;
            var comics = store.EditionComics(edition.Id).ToList();
            return new
            {
                status,
                id = edition.Id,
                title = edition.Title,
                subtitle = store.PublisherById(edition.PublisherId)?.Name,
                cover = edition.Image,
                nextIssue = comics.FirstOrDefault(c => c.ReleaseDate >= from)?.IssueNumber,
                publishedIssues = comics.Count(c => c.ReleaseDate <= store.Today)
            };
        }

        #endregion
    }
}
