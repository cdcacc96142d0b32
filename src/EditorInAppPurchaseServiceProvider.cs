/*
 * Simulates an in-app purchase store when running in the Unity editor; outside the editor the
 * object destroys itself in Awake. InitStore sets each product builder's price from the
 * inspector's PriceMappings and builds items only for product ids that have a mapping. Purchase
 * reports a result shaped by the returnError and userCanceled switches. When returnError is set,
 * InitStore fails at once with no items.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class EditorInAppPurchaseServiceProvider : Singleton<EditorInAppPurchaseServiceProvider>, InAppPurchaseServiceProvider
{
	public bool returnError;
	public bool userCanceled;
	public PriceMapping[] priceMappings;

	void Awake()
	{
		if (!Application.isEditor) {
			Destroy (gameObject);
		} else {
			SceneLoader.DontDestroyOnLoad(gameObject);
		}
	}

	public void
		InitStore<V, T>
	(
		List<V> builders,
		Action<string, List<T>> callback
		)
		where V : IProductBuilder<T>
		where T : IInAppPurchaseItem
	{
		if (returnError)
		{
			callback("Error From Simulation", null);
			return;
		}

		Dictionary<string, PriceMapping> map = new Dictionary<string, PriceMapping>(priceMappings.Length);
		for (int i = 0; i < priceMappings.Length; i++)
		{
			// If two mappings share a productId, the later one overwrites the earlier one.
			map[priceMappings[i].productId] = priceMappings[i];
		}

		List<T> items = new List<T>(builders.Count);
		for (int i = 0; i < builders.Count; i++)
		{
			V builder = builders[i];
			// Builders with no matching mapping are dropped, so items can be shorter than
			// builders.
			if (map.ContainsKey(builder.InAppProductDetail.ProductId))
			{
				PriceMapping mapping = map[builder.InAppProductDetail.ProductId];
				builder.Price = mapping.price;
				builder.PriceValue = mapping.priceValue;

				T item = builder.Build();
				items.Add(item);
			}
		}

		callback(null, items);
	}

	public void Purchase
		(
			string productId,
			Action<IInAppPurchaseResult> callback
		)
	{
		// A purchase succeeds only when neither flag is set. With both flags set, the result is a
		// failure that carries both the error text and IsCanceled true.
		EditorInAppPurchaseResult result = new EditorInAppPurchaseResult(!(returnError || userCanceled), returnError? "Error From Simulation" : null, productId, userCanceled);
		callback(result);
	}
}

class EditorInAppPurchaseResult : IInAppPurchaseResult
{
	private bool isSuccess;
	private string error;
	private string productId;
	private bool isCanceled;
	
	internal EditorInAppPurchaseResult(bool isSuccess, string error, string productId, bool isCanceled)
	{
		this.isSuccess = isSuccess;
		this.error = error;
		this.productId = productId;
		this.isCanceled = isCanceled;
	}

	public bool IsSuccess
	{
		get
		{
			return isSuccess;
		}
	}
	
	public bool IsCanceled
	{
		get
		{
			return isCanceled;
		}
	}

	public string TransactionId
	{
		get
		{
			// The token is recomputed on every read from the stored "transactionId" and the
			// player's salt.
			return TokenGenerator.Generate(ObscuredPrefs.GetString("transactionId"), Player.Instance.Salt);
		}
	}
	
	public string Receipt
	{
		get
		{
			// The receipt uses the same stored id and the user id, plus the TransactionId
			// generated above.
			string receipt = SignatureReceiptGenerator.Generate(ObscuredPrefs.GetString("transactionId"), Player.Instance.UserId, TransactionId);
			return receipt;
		}
	}
	
	public string Signature
	{
		get
		{
			return null;
		}
	}

	public string Error
	{
		get
		{
			return this.error;
		}
	}
}

[Serializable]
public class PriceMapping
{
	public string productId;

	public string price;

	public float priceValue;
}
