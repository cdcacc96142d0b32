/*
 * Adapts the Ultimate Mobile plugin to InAppPurchaseServiceProvider. InitStore keeps the builders
 * and callback, then runs a coroutine on the SceneLoader that tears down any existing plugin
 * managers, waits for the store to disconnect, subscribes to the billing-connect event and calls
 * Init. The one-shot connect handler matches store products to builders by product id, fills in
 * their prices, builds the products and returns them, then drops the stored state. Purchase
 * subscribes a self-removing handler before starting the store flow, and results come back wrapped
 * in UM_PurchaseResultAdapter so callers see platform-neutral fields.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;

public class UltimateMobileInAppPurchaseServiceProvider<V, T> : InAppPurchaseServiceProvider where V : IProductBuilder<T> where T : IInAppPurchaseItem
{
	private Action<string, List<T>> callback;
	private List<V> builders;
	
	void InAppPurchaseServiceProvider.InitStore<V2, T2>(List<V2> builders, Action<string, List<T2>> callback)
	{
		// The cast through object succeeds only when V2 and T2 are the same types as V and T;
		// otherwise it throws InvalidCastException.
		this.callback = (Action<string, List<T>>)(object)callback;
		this.builders = (List<V>)(object)builders;

	    // This class is not a MonoBehaviour, so the coroutine runs on the SceneLoader instance.
	    SceneLoader.Instance.StartCoroutine(_InitStore<V2, T2>(builders));
    }
    
	IEnumerator _InitStore<V2, T2>(List<V2> builders) where V2 : IProductBuilder<T2> where T2 : IInAppPurchaseItem
	{
        UM_InAppPurchaseManager iap = SA_Singleton<UM_InAppPurchaseManager>.instance;
        
		{{
			// Clean Up
            CleanUp();

			if(iap.IsStoreConnected){
                iap.UnloadStore();
            }
			
			// Waits one frame at a time until UnloadStore has finished, so Init starts on a
			// disconnected store.
			while(iap.IsStoreConnected){
				yield return null;
			}

            // Init Store
            UM_InAppPurchaseManager.OnBillingConnectFinishedAction += OnBillingConnectFinishedAction;
			iap.Init();
			
			// Keeps the coroutine alive until the plugin reports as many products as there are
			// builders.
			while(builders.Count != iap.InAppProducts.Count)
			{
				yield return null;
			}
		}};
	}
	
    public void Purchase(string productId, Action<IInAppPurchaseResult> callback)
	{
        // The handler removes itself after the first purchase result, so each Purchase call gets
        // exactly one callback.
        UM_InAppPurchaseManager.OnPurchaseFlowFinishedAction += OnPurchaseFlowFinishedActionWrapper(callback);
        SA_Singleton<UM_InAppPurchaseManager>.instance.Purchase(productId);
	}

    private void OnBillingConnectFinishedAction(UM_BillingConnectionResult result)
    {
        // Unsubscribes first, so a later reconnect does not reuse the builders and callback that
        // are cleared below.
        UM_InAppPurchaseManager.OnBillingConnectFinishedAction -= OnBillingConnectFinishedAction;
        if(result.isSuccess){
            List<T> products = new List<T>(SA_Singleton<UM_InAppPurchaseManager>.Instance.InAppProducts.Count);
            for(int i = 0; i < SA_Singleton<UM_InAppPurchaseManager>.Instance.InAppProducts.Count; i++){
                UM_InAppProduct product = SA_Singleton<UM_InAppPurchaseManager>.Instance.InAppProducts[i];
                // Store products with no actual price are skipped, and so are products whose id
                // matches no builder; only the first matching builder is used.
                if(!string.IsNullOrEmpty(product.ActualPrice)){
                    for(int j = 0; j < builders.Count; j++){
                        V builder = builders[j];
                        if(builder.InAppProductDetail.ProductId.Equals(product.id)){
                            builder.Price = product.LocalizedPrice;
                            builder.PriceValue = product.ActualPriceValue;
                            products.Add(builder.Build());
                            break;
                        }
                    }
                }
            }
            callback(null, products);
        }else{
            callback(result.message, null);
        }
        
        // Clears the state kept by InitStore, so each InitStore call is answered once.
        callback = null;
        builders = null;
    }

    private Action<UM_PurchaseResult> OnPurchaseFlowFinishedActionWrapper(Action<IInAppPurchaseResult> callback)
    {
        // Declared before assignment so the anonymous method can refer to itself when it
        // unsubscribes.
        Action<UM_PurchaseResult> onPurchaseFlowFinishedAction = default(Action<UM_PurchaseResult>);
        onPurchaseFlowFinishedAction = delegate(UM_PurchaseResult result) {
            UM_InAppPurchaseManager.OnPurchaseFlowFinishedAction -= onPurchaseFlowFinishedAction;
            callback.Invoke(new UM_PurchaseResultAdapter(result)); // delegate referral from caller need this
        };
        return onPurchaseFlowFinishedAction;
    }

	private void CleanUp()
	{
		if(SA_Singleton<UM_InAppPurchaseManager>.HasInstance)
		{
			GameObject.Destroy(SA_Singleton<UM_InAppPurchaseManager>.Instance.gameObject);
		}

        switch(Application.platform)
        {
            case RuntimePlatform.Android:
                if(SA_Singleton<AndroidInAppPurchaseManager>.HasInstance)
                {
                    GameObject.Destroy(SA_Singleton<AndroidInAppPurchaseManager>.Instance.gameObject);
                }
                break;
            case RuntimePlatform.IPhonePlayer:
                if(ISN_Singleton<IOSInAppPurchaseManager>.HasInstance)
                {
                    GameObject.Destroy(ISN_Singleton<IOSInAppPurchaseManager>.Instance.gameObject);
                }
                break;
        }
	}
}

public class UM_PurchaseResultAdapter : IInAppPurchaseResult
{
    private UM_PurchaseResult result;

    public UM_PurchaseResultAdapter(UM_PurchaseResult result){
        this.result = result;
    }

    public bool IsSuccess {
        get { return result.isSuccess; }
    }

    /// <summary>
    /// On Android a cancel is recognised only by response code -1005; on iOS only by the
    /// payment-cancelled error code. Other platforms log an error and report false.
    /// </summary>
    public bool IsCanceled {
        get {
            switch(Application.platform){
                case RuntimePlatform.Android:
                    return result.ResponceCode == -1005;
                case RuntimePlatform.IPhonePlayer:
                    return result.IOS_PurchaseInfo.TransactionErrorCode == IOSTransactionErrorCode.SKErrorPaymentCancelled;
                default:
                    Debug.LogError("Unsupported Platform");
                    return false;
            }
        }
    }

    public string TransactionId {
        get { return result.TransactionId; }
    }

    public string Receipt {
        get {
            switch(Application.platform){
                case RuntimePlatform.Android:
                    return result.Google_PurchaseInfo.originalJson;
                case RuntimePlatform.IPhonePlayer:
                    return result.IOS_PurchaseInfo.Receipt;
                default:
                    Debug.LogError("Unsupported Platform");
                    return null;
            }
        }
    }

    /// <summary>
    /// Only Android supplies a signature; every other platform returns null.
    /// </summary>
    public string Signature {
        get { 
            switch(Application.platform){
                case RuntimePlatform.Android:
                    return result.Google_PurchaseInfo.signature;
                default:
                    return null;
            }
        }
    }

    public string Error {
        get {
            switch(Application.platform){
                case RuntimePlatform.Android:
                    // Android gives no detailed message, only a generic one when the purchase
                    // failed; iOS uses the error description when present.
                    return result.isSuccess ? null : "Unexpected Error";
                case RuntimePlatform.IPhonePlayer:
                    return result.IOS_PurchaseInfo.Error != null ? result.IOS_PurchaseInfo.Error.Description : "Unexpected Error";
                default:
                    return "Unsupported Platform";
            }
        }
    }
}

public static class InAppProductDetailUltimateMobileExtension
{
    /// <summary>
    /// Copies the shared, iOS and Android ids and the consumable flag from a product detail into a
    /// new plugin product.
    /// </summary>
    public static UM_InAppProduct Create_UM_InAppProduct(this InAppProductDetail product)
    {
        return new UM_InAppProduct(){
            id = product.ProductId,
            IOSId = product.IOSId,
            AndroidId = product.AndroidId,
            IsConsumable = product.IsConsumable
        };
    }
}
