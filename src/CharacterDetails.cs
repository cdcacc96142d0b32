/*
 * Holds the static definition shared by characters of one kind: stat ranges, star count, level
 * cap, the skill and buff ids that Character.Init resolves, and the parent link used for evolution
 * lookups. Equality is decided by id.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Xml.Serialization;

[Serializable]
public class CharacterDetails {
	public int id;
	public string uid;
	public string name;
	public MusicalInstrument musicianType;
	public ObscuredInt stars;
	public ObscuredInt maxLevel;
	public int skillId;
	public int inventoryBuffId;
	public int parentId;
	public int sell;
	public int evolvePrice;
	public ObscuredInt minHp;
	public ObscuredInt minAtk;
	public ObscuredInt minRec;
	public ObscuredFloat minCritical;
	public ObscuredInt maxHp;
	public ObscuredInt maxAtk;
	public ObscuredInt maxRec;
	public ObscuredFloat maxCritical;
	public ObscuredInt weight;
	public Age age;
	public string parentUid;
	public CharacterClass characterClass;
	public string set;
	
	public CharacterDetails(){}

    public bool IsReleasedForm
    {
        get { return age == Age.Released; }
    }

	public override int GetHashCode ()
	{
		// Sums 33, id, stars and maxLevel. For example, id 5, stars 3 and maxLevel 50 give 91.
		return 33 + id + (int)stars + (int)maxLevel;
	}

	public override bool Equals(object obj)
	{
		// Checks reference first, then type, so any object that is not a CharacterDetails returns
		// false.
		if (this == obj) return true;
		if (obj == null) return false;
		if (obj is CharacterDetails) {
			CharacterDetails other = (CharacterDetails)obj;
			return this.id == other.id;
		} else {
			return false;
		}
	}
}
