/*
 * Models one owned character. Its saved fields hold the id, details id, level, exp and deck
 * entries, while name, class and stat ranges come from a CharacterDetails record. After
 * construction or deserialization, Init builds the skill and inventory buff from the details' ids
 * through their factories. Deserialized first reloads the details by detailsId and then runs Init.
 * Combat stats are interpolated by level between the details' min and max through GetStatus, and
 * Equals compares characters by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[SerializeAll]
public class Character : IDeserialized, IEquatable<Character>{
	
	public delegate CharacterSkill SkillWrapper(CharacterSkill skill);
	
	private int id;
	private int detailsId;
	[Serialization.Specialist(typeof(ObscuredTypeSpecialist))]
	private ObscuredInt level;
	private int exp;
	private int nextLevelExp;

	[DoNotSerialize]
	protected CharacterDetails details;

	[DoNotSerialize]
	private CharacterSkill skill;

	[DoNotSerialize]
	public SkillWrapper skillWrapper;
	
	[DoNotSerialize]
	private Buff inventoryBuff;

	private MusicalInstrument musicianType;

	//for my character purposes
	private bool isBookmark;
	private long createdDate;
	private Genre genre;

	private List<DeckPosition> deckPositions;
	
	protected Character()
	{}
	
	public Character(int id, CharacterDetails details, int level, int exp, int nextLevelExp,
	                 List<DeckPosition> deckPositions, long createdDate, Genre genre, bool isBookmark = false, bool isNew = true)
		: this(id, details, level, exp, nextLevelExp, deckPositions, createdDate, genre, isBookmark, isNew, null, null)
	{}

	private Character(int id, CharacterDetails details, int level, int exp, int nextLevelExp, List<DeckPosition> deckPositions,
	                  long createdDate, Genre genre, bool isBookmark, bool isNew, CharacterSkill skill, Buff inventoryBuff)
	{
		this.id = id;
		this.genre = genre;
		this.details = details;
		// details must be non-null here; its id is kept so that Deserialized can look the record
		// up again.
		this.detailsId = details.id;
		this.level = level;
		this.exp = exp;
		this.nextLevelExp = nextLevelExp;
		// Goes through the Skill setter, which points the skill back at this character.
		this.Skill = skill;
		this.inventoryBuff = inventoryBuff;
		// A null list becomes an empty one, so the deck methods can use it without checks.
		if (deckPositions != null) {
			this.deckPositions = deckPositions;
		} else {
			this.deckPositions = new List<DeckPosition>();
		}
		this.createdDate = createdDate;
		this.isBookmark = isBookmark;
		this.IsNew = isNew;

		// Clone passes in its existing skill and buff, which are then reused; they are built from
		// the details only when both are null.
		if (skill == null && inventoryBuff == null) {
			Init(details);
		}
	}

	private static float GetStatus(float min, float max, int level, int maxLevel)
	{
		// Linear interpolation with t = (level - 1) / (maxLevel - 1). For min 100, max 500, level
		// 5 and maxLevel 9, t is 0.5 and the result is 300. Mathf.Lerp clamps t to 0..1.
		return Mathf.Lerp(min, max, (level - 1f) / (maxLevel - 1f));
	}

	public CharacterClass Class 
	{ 
		get { return details.characterClass; } 
	}
	public Age Age 
	{ 
		get { return details.age; } 
	}

	public string Set
	{
		get { return details.set; }
	}

	public bool IsNew
	{
		get;
		set;
	}

	public Buff InventoryBuff
	{
		get { return inventoryBuff; }
	}

	public bool CanEvolve
	{
		get {
			CharacterDetailsRepository repo = CharacterDetailsRepositoryFactory.Get();
			CharacterDetails evolveDetail = repo.FindByParent(this.Details);
			return evolveDetail == null ? false : true;
		}
	}
	
	public Character Evolution
	{
		get {
			CharacterDetailsRepository repo = CharacterDetailsRepositoryFactory.Get();
			CharacterDetails evolveDetail = repo.FindByParent(this.Details);			
			// The evolved form is a new character with id 0, level 1, no exp and no decks, keeping
			// this character's creation date and genre.
			return evolveDetail == null ? null : new Character(0, evolveDetail, 1, 0, 0, null, createdDate, genre, false, true);
		}
	}

	public virtual Genre Genre
	{
		set {
			genre = value;
		}
		get {
			return genre;
		}
	}

	public virtual long CreatedDate
	{
		get {
			return createdDate;
		}
	}

	public virtual bool IsBookmark
	{
		set {
			isBookmark = value;
		}
		get {
			return isBookmark;
		}
	}
	
	private void Init(CharacterDetails details)
	{
		// An id of 0 or below means none, and the matching field then keeps whatever value it
		// already had.
		if (details.skillId > 0) {
			CharacterSkillConfig skillConfig = CharacterSkillConfigRepositoryFactory.Get().FindById(details.skillId);
			skill = CharacterSkillFactoryFactory.Get().Get(skillConfig);
			skill.Character = this;
		}
		if (details.inventoryBuffId > 0) {
			InventoryBuffConfig inventoryBuffConfig = InventoryBuffConfigRepositoryFactory.Get().FindById(details.inventoryBuffId);
			inventoryBuff = InventoryBuffFactoryFactory.Get().Get(inventoryBuffConfig);
		}
	}
	/// <summary>
	/// Refresh this instance.
	/// use preserve data refresh status
	/// </summary>
	public void Refresh()
	{
		this.Deserialized();
	}
	
	public void Deserialized()
	{
		CharacterDetailsRepository repo = CharacterDetailsRepositoryFactory.Get();
		// Re-reads the details from the repository, since only detailsId is serialized.
		details = repo.FindById(detailsId);
		
		Init(details);
	}

	public virtual CharacterDetails Details
	{
		get { return details; }
	}

	public virtual MusicalInstrument MusicianType
	{
		get { return details.musicianType; }
	}

	public virtual bool IsMysteryKid {
		get { return MusicianType.Equals (MusicalInstrument.Mystery); }
	}

	public virtual HashSet<int> Decks
	{
		get {
			// Each deck id appears once, even if several positions share it.
			HashSet<int> decks = new HashSet<int> ();
			foreach (DeckPosition position in deckPositions) {
				decks.Add(position.DeckId);
			}
			return decks;
		}
	}

	public virtual HashSet<DeckPosition> DeckPositions {
		get {
			// Returns a copy, so changing the set leaves the stored list untouched.
			return new HashSet<DeckPosition> (deckPositions);
		}
	}

	public void AddToDeck (DeckPosition deckPosition)
	{
		// Contains uses DeckPosition equality, so an equal entry is not added twice.
		if (!deckPositions.Contains (deckPosition)) {
			deckPositions.Add (deckPosition);
		}
	}

	public void RemoveFromDeck (int deck)
	{
		// Removes only the first position with this deck id, then stops.
		for (int i = 0; i < deckPositions.Count; i++) {
			if (deckPositions[i].DeckId == deck) {
				deckPositions.Remove(deckPositions[i]);
				break;
			}
		}
	}

	public void ClearAllDecks ()
	{
		deckPositions.Clear ();
	}

	public void CopyDeckFrom (Character character)
	{
		this.deckPositions = character.deckPositions;
	}
	
	public virtual string Name
	{
		get { return details.name; }
	}
	
	public virtual int Star 
	{
		get { return (int)details.stars; }
	}
	
	public int Weight 
	{
		get { return (int)details.weight; }
	}
	
	public int MaxLevel
	{
		get {return (int)details.maxLevel; }
	}
	
	public bool HasSkill
	{
		get { return skill != null; }
	}
	
	[DoNotSerialize]
	public CharacterSkill Skill 
	{
		get {
			// With a wrapper set, every read returns the wrapper's result for the stored skill.
			// HasSkill still tests the stored field.
			if (skill != null && skillWrapper != null) {
				return skillWrapper(skill);
			}
			return skill;
		}
		set {
			skill = value;
			if (skill != null) {
				skill.Character = this;
			}
		}
	}

	public virtual int Id {
		get { return id; }
	}

	public virtual int Level
	{
		get { return level; }
	}

	public virtual int Atk
	{
		// Min and max are cast to int before interpolation and the result is floored. Hp and Rec
		// follow the same rule.
		get { return Mathf.FloorToInt (GetStatus ((int)details.minAtk, (int)details.maxAtk, level, MaxLevel)); }
	}
	
	public virtual int Hp
	{
		get { return Mathf.FloorToInt (GetStatus ((int)details.minHp, (int)details.maxHp, level, MaxLevel)); }
	}
	
	public virtual int Rec
	{
		get { return Mathf.FloorToInt (GetStatus ((int)details.minRec, (int)details.maxRec, level, MaxLevel)); }
	}
	
	public virtual float Critical
	{
		get { return GetStatus ((float)details.minCritical, (float)details.maxCritical, level, MaxLevel); }
	}
	
	public string CriticalFormat
	{
		// P0 formats a fraction as a whole percentage, so 0.25 shows as 25 percent.
		get { return Critical.ToString("P0"); }
	}
	
	public int Exp
	{
		get { return exp; }
	}
	
	public int NextLevelExp
	{
		get { return nextLevelExp; }
	}
	
	public float ExpPercent
	{
		get {
			// This equals exp / nextLevelExp: exp 30 of 120 gives 1 - 90/120 = 0.25.
			return 1 - (nextLevelExp - exp) / (float)nextLevelExp;
		}
	}
	
	public bool IsLevelMax
	{
		get { return level == MaxLevel; }
	}
	
	public int Sell
	{
		get { return details.sell; }
	}

	#region IEquatable implementation
	public bool Equals (Character other)
	{
		if (this == other) {
			return true;
		}
		if (other == null) {
			return false;
		}
		return this.id == other.id;
	}
	#endregion

	public override int GetHashCode ()
	{
		return Hash.HashValue (Hash.HashValue (Hash.HashValue (17, id), detailsId), createdDate);
	}

	public override string ToString ()
	{
		return string.Format ("[Character: Genre={0}, IsBookmark={1}, Id={2}, Level={3}, MusicianType={4}]", Genre, IsBookmark, Id, Level, MusicianType);
	}

	public Character Clone ()
	{
		// The deck list is copied so that the clone's deck edits stay separate, while the skill
		// and buff objects are passed on.
		Character clone = new Character(id, details, level, exp, nextLevelExp, new List<DeckPosition>(deckPositions), createdDate, genre, isBookmark, IsNew, Skill, this.InventoryBuff);
		return clone;
	}

	public void LevelUp (CharacterLevelUpInfo info)
	{
		// oldExp keeps the previous exp only when the level stays the same; any level change
		// records 0.
		if (level == info.level) {
			info.oldExp = exp; // this record the old exp for level up
		} else {
			info.oldExp = 0;
		}
		this.level = info.level;
		this.exp = info.exp;
		this.nextLevelExp = info.nextLevelExp;
	}
}
