/*
 * Base for purchasable products: the constructor copies every value into properties that only
 * subclasses may change. Description and ProductId are derived from the attached detail and
 * additional records instead of being stored.
 */
using UnityEngine;
using System;

public abstract class AbstractInAppProduct : IInAppProduct, IInAppPurchaseItem
{
    protected AbstractInAppProduct(int id, string name, InAppProductDetail inAppProductDetail, string price, float priceValue, InAppProductAdditional additional)
    {
        this.Id = id;
        this.Name = name;
        this.InAppProductDetail = inAppProductDetail;
        this.Additional = additional;
        this.Price = price;
        this.PriceValue = priceValue;
    }

    public int Id
    {
        get;
        protected set;
    }

    public String Name
    {
        get;
        protected set;
    }

    public String Description
    {
        // A product built without an additional record reports an empty description instead of
        // failing.
        get { return Additional == null? string.Empty : Additional.Description; }
    }

    public string ProductId
    {
        // Unlike Description there is no null check, so the product must be built with a non-null
        // detail record.
        get { return this.InAppProductDetail.ProductId; }
    }

    public InAppProductDetail InAppProductDetail
    {
        get;
        protected set;
    }

    public InAppProductAdditional Additional
    {
        get;
        protected set;
    }

    public String Price
    {
        get;
        protected set;
    }

    public float PriceValue
    {
        get;
        protected set;
    }
}
