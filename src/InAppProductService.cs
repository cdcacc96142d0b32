/*
 * Defines purchasable products and the server-side purchase flow. IInAppProduct extends
 * IInAppPurchaseItem with an id, a name, a store product id, extra data and a description.
 * InAppProductService lists stone packs and promotion packs, and runs a purchase with separate
 * success and cancel callbacks. A pending last transaction can be finished, with a bool result, or
 * cancelled.
 */
using System;
using System.Collections.Generic;

public interface IInAppProduct : IInAppPurchaseItem
{
	int Id{get;}
	string Name { get;}
	string ProductId{ get;}
	InAppProductAdditional Additional { get;}
	string Description { get;}
}

public interface IInAppPurchaseItem
{
	InAppProductDetail InAppProductDetail{get; }
	float PriceValue{ get;}
	string Price{ get;}
}

/// <summary>
/// [WIKI] Server service for In-App-Purchase
/// </summary>
public interface InAppProductService
{
	void GetMelodianStonePacks(Action<string, List<MelodianStonePack>> callback);

	void GetPromotionPacks(Action<string, List<PromotionPack>> callback);

	void Purchase(IInAppProduct inAppProduct, Action<string, ItemPack> callback, Action canceledCallback);

	bool TryFinishTheLastTransactionIfExists(Action<string, ItemPack> callback);

	void CancelTheLastTransaction(Action<string> callback = null);
}
