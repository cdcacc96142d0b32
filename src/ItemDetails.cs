/*
 * Catalog entry for one item kind. Equality is by id, which lets it key the inventory's item
 * groups, and after deserialization every other field is refilled from the repository entry with
 * the same id.
 */
using System;
using Ixrovel;

public class ItemDetails : IDeserialized {
    
    public int id;
    public string uid;
    public string name;
    public string description;
    public int weight;
    public int sell;

    public ItemDetails()
    {

    }

    public override int GetHashCode()
    {
        return Hash.HashObject(Hash.HashValue(17, this.id),
                this.uid);
    }

    /// <summary>
    /// Checks for the same reference first, then compares id alone; uid and the other fields are
    /// not compared.
    /// </summary>
    public override bool Equals(System.Object obj)
    {
        if (obj == this)
            return true;

        if (obj == null)
            return false;

        if (obj is ItemDetails)
        {
            ItemDetails that = (ItemDetails)obj;
            return this.id == that.id;
        }
        else
        {
            return false;
        }
    }

    [System.Obsolete]
    public bool IsDestinyStone
    {
        get { return this.uid.Equals(Keys.DestinyStoneUID); }
    }

    [System.Obsolete]
    public bool IsReStone
    {
        get { return this.uid.Equals(Keys.ReStoneUID); }
    }

    /// <summary>
    /// Only id is relied on after deserialization. uid, name, description, weight and sell are
    /// copied from the repository's entry for that id.
    /// </summary>
    public void Deserialized()
    {
        ItemDetailsRepository repo = ItemDetailsRepositoryFactory.Get();
        ItemDetails found = repo.FindById(id);
        this.uid = found.uid;
        this.name = found.name;
        this.description = found.description;
        this.weight = found.weight;
        this.sell = found.sell;
    }
}
