/*
 * Talks to the game server and the platform store to list and sell in-app packs. Listing fetches
 * pack JSON, turns each entry whose product detail is known locally into a builder, and hands the
 * builders to a store provider that fills in prices and builds the products, which are then
 * sorted. Buying runs in three steps: a server transaction, the store purchase, then server
 * completion. Between store success and completion, the transaction data is kept in ObscuredPrefs,
 * so an interrupted purchase can be finished by TryFinishTheLastTransactionIfExists or dropped by
 * CancelTheLastTransaction. While TRANSACTION_ID_KEY exists, new purchases are refused. Every
 * server call goes through Execute, which turns network and server error codes into error strings.
 */
using System.Collections.Generic;
using System;
using SimpleJSON;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class RestfulInAppProductService : DynamicSingleton<RestfulInAppProductService>, InAppProductService
{
    public const string TRANSACTION_ID_KEY = "transactionId";
    private const string PLATFORM_TRANSACTION_ID_KEY = "platformTransactionId";
    private const string RECEIPT_KEY = "receipt";
    private const string SIGNATURE_KEY = "signature";

	public string getMelodianStonePacksUrl;
	public string getPromotionPacksUrl;
	public string newPurchaseTransactionUrl;
	public string cancelPurchaseTransactionUrl;
	public string completeAppleStoreTransactionUrl;
	public string completeGooglePlayTransactionUrl;

	public float requestTimeout = 30f; // detik
	public int maxRetryRequests = 3;
	/// <summary>
	/// Shared across calls; Purchase sets it to zero before its first completion attempt, and the
	/// completion wrapper increments it on each failure.
	/// </summary>
	private int retrysCount;
	
	private GameService gameService;
    private InAppPurchaseServiceProvider serviceProvider;
    private Inventory inventory;
	
	protected override void OnAwake()
    {
		gameService = GameServiceFactory.Get ();
		// Keeps this service alive across scene loads so that callbacks still in flight can
		// finish.
		SceneLoader.DontDestroyOnLoad (gameObject);
    }
	
	public void GetMelodianStonePacks(Action<string, List<MelodianStonePack>> callback)
	{
		Execute(getMelodianStonePacksUrl, null, delegate(string error, JSONNode data)
		{
			if(error != null)
			{
				callback(error, null);
				return;
			}
			
			// An empty pack array returns an empty list at once and never initialises the store.
			if(data["melodianStonePacks"].Count == 0)
			{
				callback(null, new List<MelodianStonePack>(0));
				return;
			}
			
			// Entries whose productDetailId has no local detail are dropped inside
			// CreateProductBuilderList, so the list can be shorter than the JSON array.
			List<MelodianStonePackBuilder> builders = CreateProductBuilderList<MelodianStonePackBuilder, MelodianStonePack>(data["melodianStonePacks"], delegate(JSONNode json, int index)
            {
				return new MelodianStonePackBuilder()
				{
					Id = json["id"].AsInt,
					MelodianStones = json["number"].AsInt
				};
			});

            InAppPurchaseServiceProvider serviceProvider = InAppPurchaseServiceProviderFactory.Get<MelodianStonePackBuilder, MelodianStonePack>();
            serviceProvider.InitStore<MelodianStonePackBuilder, MelodianStonePack>(builders, (error2, products) => {
				if(error2 != null){
					callback(error2, null);
				}
				else{
					// Sorting uses the product type's own ordering; the provider returns products
					// in store order.
					products.Sort();
					callback(null, products);
				}
			});
		});
	}
	
	public void GetPromotionPacks(Action<string, List<PromotionPack>> callback)
	{
		Execute(getPromotionPacksUrl, null, delegate(string error, JSONNode data)
		{
			if(error != null)
			{
				callback(error, null);
				return;
			}
			
			if(data["promotionPacks"].Count == 0)
			{
				callback(null, new List<PromotionPack>(0));
				return;
			}

			if(Application.isEditor){
                Debug.LogWarning("store items count:" + data["promotionPacks"].Count);
			}

			List<PromotionPackBuilder> builders = CreateProductBuilderList<PromotionPackBuilder, PromotionPack>(data["promotionPacks"], delegate(JSONNode json, int index){
				return new PromotionPackBuilder()
				{
					Id = json["id"].AsInt,
					ImageUrl = json["imageUrl"],
					TotalDays = json["totalDays"].AsInt,
					DailyMelodianStones = json["dailyDiamonds"].AsInt,
					ExtraReputation = json["extraReputations"].AsInt,
					ItemPack = DataManager.CreateItemPackFromJson<ItemPack>(json["itemPack"], new ItemPack()),
					IsStarterPack = index == 0
				};
			});

            InAppPurchaseServiceProvider serviceProvider = InAppPurchaseServiceProviderFactory.Get<PromotionPackBuilder, PromotionPack>();
			serviceProvider.InitStore<PromotionPackBuilder, PromotionPack>(builders, delegate(string error2, List<PromotionPack> products) {
				if(error2 != null){
					callback(error2, null);
				}
				else{
					products.Sort();
					callback(null, products);
				}
			});
		});
	}
	
	/// <summary>
	/// Purchase produk dengan cara pertama request ke server untuk membuat transaksi baru di game server, jika sukses, request purchase ke store.
	/// </summary>
	public void Purchase(IInAppProduct inAppProduct, Action<string, ItemPack> callback, Action canceledCallback)
	{
        // A saved transaction id means an earlier purchase was never completed or cancelled; it
        // must be cleared first.
        if(ObscuredPrefs.HasKey(TRANSACTION_ID_KEY))
		{
			callback(Errors.FromErrorCode(ErrorCode.PENDING_TRANSACTION_EXISTS), null);
			return;
		}

        NewPurchaseTransaction(inAppProduct, (error, transactionId) => {
			if(error != null)
			{
				callback(error, null);
				return;
			}
			
			InAppPurchaseServiceProvider serviceProvider = InAppPurchaseServiceProviderFactory.Get<IProductBuilder<IInAppPurchaseItem>, IInAppPurchaseItem>();
			serviceProvider.Purchase(inAppProduct.ProductId, result =>
			{
				if(result.IsSuccess)
				{
					// These values are saved and flushed before the completion request, so a crash
					// or failed request afterwards can still be completed from the saved values.
					ObscuredPrefs.SetString(TRANSACTION_ID_KEY, transactionId);
					ObscuredPrefs.SetString(PLATFORM_TRANSACTION_ID_KEY, result.TransactionId);
					ObscuredPrefs.SetString(RECEIPT_KEY, result.Receipt);
                    // Only Android results carry a signature, so the key is absent on iOS and
                    // CompleteStoreTransaction checks for it.
                    if(!string.IsNullOrEmpty(result.Signature)){
                        ObscuredPrefs.SetString(SIGNATURE_KEY, result.Signature);
                    }
                    ObscuredPrefs.Save();

					retrysCount = 0; // reset
					CompleteStoreTransaction(CompleteStoreTransactionCallbackWrapper(callback));
				}
				else
				{
                    // The server transaction is cancelled whether the store failed or the user
                    // backed out, and the caller is told only once the cancel request returns,
                    // whatever its own error.
                    CancelTransaction(transactionId, cancelError => {
						if(result.IsCanceled)
						{
							canceledCallback(); // gak perlu kasih tahu error karena user memilih cancel
						}
						else
						{
							callback(result.Error, null);
						}
					});
				}
			});
		});
	}
	
	/// <summary>
	/// Returns true when a saved transaction exists and a completion request has been started; the
	/// result arrives later through the callback. The inventory is loaded first because the
	/// completion wrapper writes gift boxes into it.
	/// </summary>
	public bool TryFinishTheLastTransactionIfExists(Action<string, ItemPack> callback)
	{
		if(ObscuredPrefs.HasKey(TRANSACTION_ID_KEY))
		{
			inventory = InventoryFactory.Instance.Get();
			if(inventory == null)
			{
				PersistenceInventory.Init(delegate(PersistenceInventory inven2) {
					inventory = inven2;
					CompleteStoreTransaction(CompleteStoreTransactionCallbackWrapper(callback));
				});
			}
			else
			{
				CompleteStoreTransaction(CompleteStoreTransactionCallbackWrapper(callback));
			}
            return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Builds one builder per JSON element whose product detail is found, setting the detail, the
	/// display name looked up by the builder's Id, and the optional additional. Missing details are
	/// logged and skipped, but i still advances, so the factory sees each element's array position.
	/// </summary>
	private List<T> CreateProductBuilderList<T, V>(JSONNode data, Func<JSONNode, int, T> factoryMethod) where T : AbstractProductBuilder<V> where V : IInAppProduct
	{
		List<T> builders = new List<T>(data.Count);
		
		InAppProductNameRepository name_repo = InAppProductNameRepositoryFactory.Get();
		InAppProductDetailRepository detail_repo = new FlatFileInAppProductDetailRepository();
		InAppProductAdditionalRepository additional_repo = new FlatFileInAppProductAdditionalRepository();

		int i = 0;
		foreach(JSONNode json in data.AsArray)
		{
			int detailId = json["productDetailId"].AsInt;
			InAppProductDetail detail = detail_repo.FindById(detailId);
			if(detail != null)
			{
                detail.IsConsumable = true; // hack
				T builder = factoryMethod(json, i);

				builder.InAppProductDetail = detail;
				builder.Name = name_repo.FindNameById(builder.Id);

                if(json["additionalId"] != null){
					builder.Additional = additional_repo.FindById(json["additionalId"].AsInt);
				}
				builders.Add(builder);
			}
			else
			{
				Debug.LogWarning("InAppProductDetail id:" + detailId + " is missing!");
			}
			i++;
		}

		return builders;
	}
	
    /// <summary>
    /// Syncs the inventory with the server before asking for a new transaction id, loading the
    /// persistent inventory first when none is open.
    /// </summary>
    private void NewPurchaseTransaction(IInAppProduct inAppProduct, Action<string, string> callback){
        gameService.SyncData(GameDataFlags.INVENTORY, (error, data) => {
			if(error != null)
			{
				callback(error, null);
				return;
			}
			
            Inventory inven = InventoryFactory.Instance.Get();
			if(inven == null)
			{
                PersistenceInventory.Init(delegate(PersistenceInventory inven2) {
				    NewPurchaseTransaction(inAppProduct, callback, data, inven2);
                });
			}
			else
			{
				NewPurchaseTransaction(inAppProduct, callback, data, inven);
			}
		});
    }

    private void NewPurchaseTransaction(IInAppProduct inAppProduct, Action<string, string> callback, JSONNode data, Inventory inven)
    {        
        DataManager.SyncInventory(data, inven);
		// Stored for the completion wrapper, which adds gift boxes to this inventory and closes
		// it.
		inventory = inven;
		
        WWWForm form = new WWWForm();
        form.AddField("productId", inAppProduct.Id);
		form.AddField("platform", Player.PaymentPlatform.ToString());
		
		if(inAppProduct.Additional != null){
            form.AddField("additionalId", inAppProduct.Additional.Id);
            // The token expires 600 × 1000 = 600,000 ms, ten minutes, after the server's current
            // time.
            long expires = Server.CurrentTimeMillis + (600 * 1000);
            form.AddField("expires", expires.ToString());

            // Token
            form.AddField("token", GenerateAdditionalToken(Player.Instance.UserId, inAppProduct.Id, inAppProduct.Additional.Id, Player.PaymentPlatform, expires));
		}

        Execute(newPurchaseTransactionUrl, form, (error2, data2) => {
			if(error2 != null)
			{
				callback(error2, null);
				return;
			}

            // Passes on the server-issued transaction id, which Purchase saves only after the
            // store succeeds.
            callback(null, data2[TRANSACTION_ID_KEY]);
		});
    }

    /// <summary>
    /// Sends the saved transaction id, platform transaction id, receipt and, if stored, signature
    /// to the completion endpoint for the current store. On platforms other than Android and iOS,
    /// url stays null, no request is sent and the callback is not invoked.
    /// </summary>
    private void CompleteStoreTransaction(Action<string, JSONNode> callback)
	{
        string transactionId = ObscuredPrefs.GetString(TRANSACTION_ID_KEY);
        string platformTransactionId = ObscuredPrefs.GetString(PLATFORM_TRANSACTION_ID_KEY);
		WWWForm form = new WWWForm();
		form.AddField(TRANSACTION_ID_KEY, transactionId);
        form.AddField(PLATFORM_TRANSACTION_ID_KEY, platformTransactionId);
        form.AddField(RECEIPT_KEY, ObscuredPrefs.GetString(RECEIPT_KEY));
        if(ObscuredPrefs.HasKey(SIGNATURE_KEY)){
            form.AddField(SIGNATURE_KEY, ObscuredPrefs.GetString(SIGNATURE_KEY));
        }

        string url = null;
		switch(Application.platform)
		{
			case RuntimePlatform.Android:
				url = completeGooglePlayTransactionUrl;
				break;
			case RuntimePlatform.IPhonePlayer:
				url = completeAppleStoreTransactionUrl;
				break;
		}
		
		if(url != null) Execute(url, form, callback);
	}

    /// <summary>
    /// Wraps the caller's callback for completion. On error it retries CompleteStoreTransaction
    /// while retrysCount++ &lt; maxRetryRequests; with the default of 3, failures at counts 0, 1
    /// and 2 retry, and the fourth failure reports the error. On success it clears the saved data,
    /// credits the currencies, stores any gift boxes and returns the optional extras.
    /// </summary>
    private Action<string, JSONNode> CompleteStoreTransactionCallbackWrapper(Action<string, ItemPack> callback)
    {
        Action<string, JSONNode> internalCallback = null; // harus ada, supaya bisa dipanggil lagi..
        internalCallback = delegate(string error, JSONNode data) {
            if(error != null)
            {
                Debug.LogError(error);

                if(retrysCount++ < maxRetryRequests){
                    // Re-issues the request with this same delegate, which is why the variable is
                    // declared before it is assigned.
                    CompleteStoreTransaction(internalCallback);
                }else{
                    CloseInventoryInGameScene();
                    callback(error, null);
                }
            }
            else
            {
                // Handle item purchase successfully
                ClearSavedData();
				Player.Instance.Diamonds += data["diamonds"].AsInt;
				Player.Instance.Coins += data["coins"].AsInt;
				Player.Instance.Chips += data["chips"].AsInt;
                Player.Instance.ExtraReputation += data["extraReputation"].AsInt;
				
				List<GiftBox> giftBoxes = DataManager.CreateGiftBoxes(data["giftBoxes"]);
                // Flush is called only when at least one gift box was saved.
                if(giftBoxes.Count > 0){
                    foreach(GiftBox giftBox in giftBoxes){
				        inventory.SaveOrUpdateGiftBox(giftBox);
                    }
				    inventory.Flush();
                }

                CloseInventoryInGameScene();

                ItemPack extras = null;
                if(data["extras"] != null) {
                    extras = DataManager.CreateItemPackFromJson<ItemPack>(data["extras"], new ItemPack());
                }
                callback(null, extras);
            }
        };
        return internalCallback;
    }

    private void CloseInventoryInGameScene()
    {
        // The inventory is closed only inside a game scene, on both success and final failure.
        if(inventory != null && SceneLoader.IsGameScene){
            inventory.Close();
        }
    }
	
    /// <summary>
    /// With no saved transaction, it reports success at once. Otherwise the local data is cleared
    /// before the server cancel is sent, so the local state is gone even if that request fails.
    /// </summary>
    public void CancelTheLastTransaction(Action<string> callback = null)
	{
        if(!ObscuredPrefs.HasKey(TRANSACTION_ID_KEY))
		{
            if(callback != null) callback(null);
			return;
		}
        string transactionId = ObscuredPrefs.GetString(TRANSACTION_ID_KEY);
        ClearSavedData();

        CancelTransaction(transactionId, callback);
	}
    
    private void CancelTransaction(string transactionId, Action<string> callback = null)
    {
        WWWForm form = new WWWForm();
        form.AddField(TRANSACTION_ID_KEY, transactionId);
        Execute(cancelPurchaseTransactionUrl, form, (error, data) => {
            if(error != null){
                Debug.LogError(error);
            }
            if(callback != null) callback(error);
        });
    } 
	
	private void SyncUserData(Action<string> callback)
	{
        GameService gameService = GameServiceFactory.Get();
        // Syncs user and inventory data together and passes only the error to the caller.
        gameService.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, (_error, data) => callback(_error));
	}
	
    private void ClearSavedData()
	{
		ObscuredPrefs.DeleteKey(TRANSACTION_ID_KEY);
		ObscuredPrefs.DeleteKey(PLATFORM_TRANSACTION_ID_KEY);
		ObscuredPrefs.DeleteKey(RECEIPT_KEY);
        ObscuredPrefs.DeleteKey(SIGNATURE_KEY);
        ObscuredPrefs.Save();
	}

	/// <summary>
	/// The parentheses make the three longs add up numerically before string concatenation:
	/// additionalId 2, productId 5 and expires 1000 append 1007 after userId and the platform name,
	/// so the server must build the same sum.
	/// </summary>
	public static string GenerateAdditionalToken(string userId, long productId, long additionalId, PaymentPlatform platform, long expires)
    {
        string salt = Player.Instance.Salt;
        return TokenGenerator.Generate(userId + platform + (additionalId + productId + expires), salt);
    }

    private void Execute(string relativeUrl, WWWForm form, Action<string, JSONNode> callback)
    {
        // Resolves the configured URL through Server, then sends the form with the auth header,
        // requestTimeout seconds and maxRetryRequests retries at the transport level.
        string absoluteUrl = Server.GetRelativeUrl(relativeUrl);
        RequestExecutor.Execute(absoluteUrl, delegate(string error, string text, byte[] bytes)
        {
            if(error != null)
            {
                Debug.LogError(error);
                // The transport error is logged, and callers get only the generic network error.
                callback(Errors.FromErrorCode(ErrorCode.NETWORK_ERROR), null);
                return;
            }

            JSONNode json = null;
            if(!String.IsNullOrEmpty(text)){
                // Empty response text leaves json null, which is still passed to GetErrorCode.
                json = JSON.Parse(text);
            }

            ErrorCode errorCode = RestfulGameService.GetErrorCode(json);
            if(!errorCode.Equals(ErrorCode.ERROR_OK))
            {
                callback(Errors.FromErrorCode(errorCode), null);
            }
            else
            {
                // simpan inventory hash barang yg baru dibeli..
                if(json != null){
                    // Responses can carry an updated inventory hash, which is saved before the
                    // caller sees the data.
                    RestfulGameService.SaveInventoryHashIfExist(json);
                }

                callback(null, json);
            }
        }, requestTimeout, form, RestfulGameService.CreateAuthenticationHeader(), maxRetryRequests);
    }
}

/// <summary>
/// Holds the fields that both the service and the store provider fill in before Build: Id, Name,
/// detail and additional come from the service, while Price and PriceValue come from the store.
/// </summary>
abstract class AbstractProductBuilder<T> : IProductBuilder<T> where T : IInAppProduct
{
	internal int Id { get; set;}
	internal string Name { get; set;}
	public string Price { get; set;}
	public float PriceValue { get; set;}
	public InAppProductDetail InAppProductDetail { get; set;}
	internal InAppProductAdditional Additional { get; set;}
	
    public abstract T Build();
}

class MelodianStonePackBuilder : AbstractProductBuilder<MelodianStonePack>
{
	internal int MelodianStones { get; set;}
	
	public override MelodianStonePack Build()
	{
		return new MelodianStonePack(Id, Name, InAppProductDetail, Price, PriceValue, Additional, MelodianStones);
	}
}

class PromotionPackBuilder : AbstractProductBuilder<PromotionPack>
{
	internal int TotalDays { get; set;}
	internal int DailyMelodianStones { get; set;}
	internal int ExtraReputation { get; set;}
	internal string ImageUrl { get; set;}
	internal ItemPack ItemPack { get; set;}
	internal bool IsStarterPack { get; set;}
	
	public override PromotionPack Build()
	{
        return new PromotionPack(Id, Name, InAppProductDetail, ItemPack, Price, PriceValue, Additional, ImageUrl, TotalDays, DailyMelodianStones, ExtraReputation, IsStarterPack);
	}
}
