// Plain stand-in for the game's server (not the real service): the in-app product side. Packs are listed,
// a purchase transaction can be opened and cancelled, but billing is unpaid: no store confirms a receipt, so
// completing a transaction is refused and never credits anything.
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    private void AddInAppProductRoutes()
    {
        Route("getMelodianStonePacks", r => WithUser(r, u => Reply.Json(new JsonObject { ["melodianStonePacks"] = tables.Server["melodianStonePacks"].DeepClone() })));
        Route("getPromotionPacks", r => WithUser(r, u =>
        {
            JsonNode packs = tables.Server["promotionPacks"].DeepClone();
            foreach (JsonNode pack in packs.AsArray())
            {
                pack["imageUrl"] = BaseUrl + "/image/pack" + (int)pack["id"];
            }
            return Reply.Json(new JsonObject { ["promotionPacks"] = packs });
        }));
        Route("newPurchaseTransaction", NewPurchaseTransaction);
        Route("cancelPurchaseTransaction", r => WithUser(r, u =>
        {
            if (u.PendingTransaction == null || u.PendingTransaction != r.Field("transactionId"))
            {
                return Reply.Error("UNKNOWN_ERROR");
            }
            u.PendingTransaction = null;
            return Reply.Empty();
        }));
        Route("completeGooglePlayTransaction", CompleteTransaction);
        Route("completeAppleStoreTransaction", CompleteTransaction);
    }

    /// <summary>The product must be a listed pack and no other transaction may be open; a pack with an
    /// additional carries the client's token (user id + platform + the sum of ids and expiry, hashed with the
    /// user's salt).</summary>
    private Reply NewPurchaseTransaction(Request request)
    {
        return WithUser(request, user =>
        {
            int productId = request.Int("productId");
            bool listed = tables.Server["melodianStonePacks"].AsArray().Concat(tables.Server["promotionPacks"].AsArray())
                .Any(p => (int)p["id"] == productId && tables.ProductDetails.Contains((int)p["productDetailId"]));
            if (!listed)
            {
                return Reply.Error("ITEM_OUT_OF_STOCK");
            }
            if (user.PendingTransaction != null)
            {
                return Reply.Error("PENDING_TRANSACTION_EXISTS");
            }
            if (request.Has("additionalId"))
            {
                long sum = request.Long("additionalId") + productId + request.Long("expires");
                if (request.Long("expires") < Now() || request.Field("token") != TokenGenerator.Generate(user.UserId + request.Field("platform") + sum, UserSalt(user.UserId)))
                {
                    return Reply.Error("INVALID_HASH");
                }
            }
            user.PendingTransaction = System.Guid.NewGuid().ToString("N");
            user.PendingProduct = productId;
            return Reply.Json(new JsonObject { ["transactionId"] = user.PendingTransaction });
        });
    }

    /// <summary>Unpaid billing: the receipt can't be confirmed by any store, so the transaction stays open
    /// and nothing is credited.</summary>
    private Reply CompleteTransaction(Request request)
    {
        return WithUser(request, user => Reply.Error("UNKNOWN_ERROR"));
    }
}
