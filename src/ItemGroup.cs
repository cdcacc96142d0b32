/*
 * Holds a stack of one item type: an id, a count and the item's details. Only the details' id is
 * serialized, and the details object is looked up again from the repository once deserialization
 * finishes. Equality and hashing use the id and the details, ordering uses the details' name, and
 * none of them look at the count.
 */
using UnityEngine;
using System;

public class ItemGroup : IDeserialized, IComparable<ItemGroup>
{
    public int id;

    ItemDetails _itemDetails;

    [SerializeThis]
    private int itemDetailsId;

    [DoNotSerialize]
    public ItemDetails itemDetails
    {
        get { return _itemDetails; }
        // Keeping itemDetailsId in step here is what lets the details be restored after loading;
        // assigning null throws, because value.id is read.
        set { _itemDetails = value; itemDetailsId = _itemDetails.id; }
    }

    public int number;

    public ItemGroup Clone()
    {
        // The copy shares the same ItemDetails reference as the original.
        return new ItemGroup { id = id, itemDetails = itemDetails, number = number };
    }

    public int Weight
    {
        // Total weight of the stack: for example, details weight 3 with number 4 gives 12.
        get { return itemDetails.weight * number; }
    }

    public override bool Equals(object obj)
    {
        if (this == obj) return true;
        if (obj != null && obj is ItemGroup)
        {
            ItemGroup o = ((ItemGroup)obj);
            return id == o.id && o.itemDetails.Equals(itemDetails);
        }
        return false;
    }

    public override string ToString()
    {
        return string.Format("[id: {0}, itemDetails:{1}, number:{2}]", id, itemDetails, number);
    }

    public override int GetHashCode()
    {
        return Hash.HashObject(Hash.HashValue(17, id), itemDetailsId);
    }

    public int CompareTo(ItemGroup other)
    {
        if (itemDetails.Equals(other.itemDetails))
        {
            return 0;
        }

        // Different details that share the same name also compare as 0.
        return itemDetails.name.CompareTo(other.itemDetails.name);
    }

    public void Deserialized()
    {
        ItemDetailsRepository itemDetailsRepository = ItemDetailsRepositoryFactory.Get();
        // Restores the unserialized details object from the saved id; going through the property
        // rewrites that same id.
        itemDetails = itemDetailsRepository.FindById(itemDetailsId);
    }
}
