// Stand-in for the app's web API on this machine: the Pro subscription — WebApiProvider.ProPreorderAsync,
// ProCommitSubscriptionAsync and ProRestoreSubscriptionAsync. The store's answer comes from the billing stand-in,
// which answers unpaid; only a purchase a test queued there reaches /pro/subscribe.
using Microsoft.AspNetCore.Mvc;

namespace SelritroApi.Routes
{
    public static class ProRoutes
    {
        /// <summary>CommonSettings.PRODUCT_PRO_MONTHLY / PRODUCT_PRO_YEARLY.</summary>
        const string Monthly = "selritro.pro.monthly", Yearly = "selritro.pro.yearly";

        // ESubscriptionRestoredStatus.
        const int RestoredNone = 0, AlreadyPro = 1, Restored = 2;

        public static void Map(RouteGroupBuilder authorized)
        {
            // ?productId&store → the preorder id the app sends back as the purchase payload; 0 for an unknown product.
            authorized.MapPost("/pro/preorder", (HttpContext http, Store store, string? productId, [FromQuery(Name = "store")] int storeId) =>
            {
                lock (store.Sync)
                {
                    if (productId != Monthly && productId != Yearly)
                    {
                        return Results.Json(0);
                    }
                    var preorder = new ProPreorder
                    {
                        Id = store.Data.Preorders.Count + 1,
                        UserId = http.Me().Id,
                        ProductId = productId,
                        Store = storeId
                    };
                    store.Data.Preorders.Add(preorder);
                    return Results.Json(preorder.Id);
                }
            });

            // JSON InAppPurchase → the user (UserData). A purchased store order for the caller's unused preorder of
            // the same product makes the user Pro for a month or a year; anything else leaves them as they were.
            authorized.MapPost("/pro/subscribe", (HttpContext http, Store store, InAppPurchaseBody purchase) =>
            {
                lock (store.Sync)
                {
                    var me = http.Me();
                    var preorder = int.TryParse(purchase.Payload, out var preorderId)
                        ? store.Data.Preorders.FirstOrDefault(p => p.Id == preorderId) : null;
                    if (preorder != null && preorder.UserId == me.Id && !preorder.Used && preorder.ProductId == purchase.ProductId
                        && purchase.PurchaseState == 0 && !string.IsNullOrEmpty(purchase.Token)
                        && !store.Data.Subscriptions.Any(s => s.Token == purchase.Token))
                    {
                        preorder.Used = true;
                        store.Data.Subscriptions.Add(new ProSubscription
                        {
                            UserId = me.Id,
                            ProductId = preorder.ProductId,
                            Token = purchase.Token!,
                            OrderId = purchase.OrderId,
                            ExpiresOn = preorder.ProductId == Yearly ? store.Today.AddYears(1) : store.Today.AddMonths(1)
                        });
                        me.IsUnlimited = true;
                    }
                    return Results.Json(Shapes.UserData(store, me, me));
                }
            });

            // JSON RestoreSubscription → SubscriptionRestoreResult {status, expirationDate, user}: a live subscription
            // of the caller with that store token turns Pro back on (Restored), or is reported (AlreadyPro).
            authorized.MapPost("/pro/restore", (HttpContext http, Store store, RestoreSubscriptionBody body) =>
            {
                lock (store.Sync)
                {
                    var me = http.Me();
                    var subscription = store.Data.Subscriptions.FirstOrDefault(s => s.UserId == me.Id && s.Token == body.Token
                        && (body.ProductId == null || s.ProductId == body.ProductId) && s.ExpiresOn >= store.Today);
                    var status = RestoredNone;
                    if (subscription != null)
                    {
                        status = me.IsUnlimited ? AlreadyPro : Restored;
                        me.IsUnlimited = true;
                    }
                    return Results.Json(new
                    {
                        status,
                        expirationDate = subscription == null ? null : Api.DateTime(subscription.ExpiresOn),
                        user = Shapes.UserData(store, me, me)
                    });
                }
            });
        }
    }
}
