/*
 * Static enemy data held in public fields and marked System.Serializable. Two instances are equal
 * when their ids match, while the hash also mixes in uid and name.
 */
using UnityEngine;

[System.Serializable]
public class EnemyDetails
{
    public int id;
    public string uid;
    public string name;
    public int sell;
    public int weight;
    public int maxLevel;
    public string appearEffect;
    public float appearEffectDelay;
    public string attackEffectName;
    public string auraEffectName;
    public int durability;
    public int positiveBuffId;
    public int negativeBuffId;

    public EnemyDetails()
    {

    }

    public override int GetHashCode()
    {
        return Hash.HashObject(Hash.HashObject(Hash.HashValue(17, id), uid), name);
    }

    public override bool Equals(object obj)
    {
        if (this == obj)
            return true;

        if (obj == null)
            return false;

        if (obj is EnemyDetails)
        {
            EnemyDetails other = (EnemyDetails) obj;
            // Only id is compared; uid, name and every other field are ignored.
            return id == other.id;
        }

        return false;
    }
}
