/*
 * Static entry point for store operations, which forwards each call unchanged to the
 * RestfulInAppProductService singleton. Callers need no reference to that service, and every
 * result arrives through the callbacks they pass in.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public static class InAppPurchaseManager
{

    public static void GetMelodianStonePacks(Action<string, List<MelodianStonePack>> callback)
    {
        DynamicSingleton<RestfulInAppProductService>.Instance.GetMelodianStonePacks(callback);
    }

    public static void GetPromotionPacks(Action<string, List<PromotionPack>> callback)
    {
        DynamicSingleton<RestfulInAppProductService>.Instance.GetPromotionPacks(callback);
    }

    public static void Purchase(IInAppProduct inAppProduct, Action<string, ItemPack> callback, Action canceledCallback)
    {
        DynamicSingleton<RestfulInAppProductService>.Instance.Purchase(inAppProduct, callback, canceledCallback);
    }

    /// <summary>
    /// The bool comes straight from the service, and the callback is passed along with no change.
    /// </summary>
    public static bool TryFinishTheLastTransactionIfExists(Action<string, ItemPack> callback)
    {
        return DynamicSingleton<RestfulInAppProductService>.Instance.TryFinishTheLastTransactionIfExists(callback);
    }

    /// <summary>
    /// The callback is optional and is passed through even when left null.
    /// </summary>
    public static void CancelTheLastTransaction(Action<string> callback = null)
    {
        DynamicSingleton<RestfulInAppProductService>.Instance.CancelTheLastTransaction(callback);
    }

}
