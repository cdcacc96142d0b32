// Stand-in for Ultimate Mobile's in-app billing (UM_InAppPurchaseManager and its result and product types;
// plain stand-in, no store): it answers unpaid. Init reports a connection that did not succeed and
// Purchase a purchase that did not succeed, neither of them cancelled by the user.
using System;
using System.Collections.Generic;

public class UM_InAppPurchaseManager : SA_Singleton<UM_InAppPurchaseManager>
{
    private const string UnavailableMessage = "In-app billing is not available on this device";

    public static event Action<UM_BillingConnectionResult> OnBillingConnectFinishedAction;
    public static event Action<UM_PurchaseResult> OnPurchaseFlowFinishedAction;

    private readonly List<UM_InAppProduct> inAppProducts = new List<UM_InAppProduct>();

    /// <summary>The store's products; empty, since no store is connected.</summary>
    public List<UM_InAppProduct> InAppProducts
    {
        get { return inAppProducts; }
    }

    public bool IsStoreConnected
    {
        get { return false; }
    }

    public void Init()
    {
        if (OnBillingConnectFinishedAction != null)
        {
            OnBillingConnectFinishedAction(new UM_BillingConnectionResult { isSuccess = false, message = UnavailableMessage });
        }
    }

    public void UnloadStore()
    {
    }

    public void Purchase(string productId)
    {
        UM_PurchaseResult result = new UM_PurchaseResult
        {
            isSuccess = false,
            ResponceCode = UM_PurchaseResult.BillingUnavailable,
            Google_PurchaseInfo = new UM_GooglePurchaseInfo(),
            IOS_PurchaseInfo = new UM_IOSPurchaseInfo
            {
                TransactionErrorCode = IOSTransactionErrorCode.SKErrorPaymentNotAllowed,
                Error = new UM_IOSError { Description = UnavailableMessage }
            }
        };
        if (OnPurchaseFlowFinishedAction != null)
        {
            OnPurchaseFlowFinishedAction(result);
        }
    }
}

public class UM_BillingConnectionResult
{
    public bool isSuccess;
    public string message;
}

public class UM_PurchaseResult
{
    /// <summary>Google Play's response code for billing that is not available.</summary>
    public const int BillingUnavailable = 3;

    public bool isSuccess;
    public string TransactionId;
    public int ResponceCode;
    public UM_GooglePurchaseInfo Google_PurchaseInfo;
    public UM_IOSPurchaseInfo IOS_PurchaseInfo;
}

public class UM_GooglePurchaseInfo
{
    public string originalJson;
    public string signature;
}

public class UM_IOSPurchaseInfo
{
    public IOSTransactionErrorCode TransactionErrorCode;
    public string Receipt;
    public UM_IOSError Error;
}

public class UM_IOSError
{
    public string Description;
}

/// <summary>StoreKit's transaction error codes.</summary>
public enum IOSTransactionErrorCode
{
    SKErrorPaymentCancelled = 2,
    SKErrorPaymentNotAllowed = 4
}

public class UM_InAppProduct
{
    public string id;
    public string IOSId;
    public string AndroidId;
    public bool IsConsumable;
    public string ActualPrice;
    public float ActualPriceValue;
    public string LocalizedPrice;
}
