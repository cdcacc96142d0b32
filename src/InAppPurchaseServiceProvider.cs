/*
 * The store-side layer: InitStore turns product builders into built items through a callback.
 * Purchase then reports an IInAppPurchaseResult carrying success, cancel, transaction, receipt and
 * error fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IInAppPurchaseResult
{
	bool IsSuccess{ get; }
	bool IsCanceled{ get; }
	string TransactionId { get; }
	string Receipt { get; }
	string Signature { get; } // Android
	string Error { get; }
}

public interface InAppPurchaseServiceProvider
{
	void InitStore<V, T>(List<V> builders, Action<string, List<T>> callback) where V : IProductBuilder<T> where T : IInAppPurchaseItem;
	
	void Purchase(string productId, Action<IInAppPurchaseResult> callback);
}
