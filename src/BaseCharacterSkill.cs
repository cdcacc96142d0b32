/*
 * This class extract the common code among skill classes
 */
public abstract class BaseCharacterSkill: CharacterSkill {
    
    protected int id;
    protected string name;
	protected string description;
    //foreign key
    protected int characterId;
    protected Character character;
    public abstract SkillCharacterAction GetAction();

    protected BaseCharacterSkill() {} 
    public BaseCharacterSkill(int id, string name, string description) {
        this.id = id;
        this.name = name;
        this.description = description;
    }

    public override int GetHashCode ()
	{
        // Hash covers id only, matching Equals, so skills that compare equal hash the same.
        return Hash.HashValue(17, id);
	}
	
	public override bool Equals (object obj)
	{
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if(obj != null && obj is BaseCharacterSkill)
        {
            BaseCharacterSkill other = obj as BaseCharacterSkill;
            // Equality is by id alone, so any two skill instances built from the same id count as
            // equal whatever character they are attached to.
            return id == other.id;
        }
        return false;
	}

    public int Id { 
        get { return id; }
    }

    public string Name {
        get { return name; }
    }

    public string Description {
        get { return description; }
    }

    public Character Character
    {
        get { return character; }
        set
        {
            // characterId is copied from value.Id, so assigning null throws here rather than
            // clearing the character.
            character = value;
            characterId = value.Id;
        }
    }

    /// <summary>
    /// Stone threshold by level: First needs 6, Second 5, Third 3, each plus ExtraStonesForSkill.
    /// For example, with 1 extra stone, a Second-level group needs at least 6 stones.
    /// </summary>
    public virtual bool IsActivate(CombinationInfo info)
    {
        PlayerData playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
        int count = info.stoneGroup.Count;
        switch (info.stoneGroup.Level)
        {
            case StoneLevel.First:
                return count >= 6 + playerData.ExtraStonesForSkill;
            case StoneLevel.Second:
                return count >= 5 + playerData.ExtraStonesForSkill;
            case StoneLevel.Third:
                return count >= 3 + playerData.ExtraStonesForSkill;
            default:
                // Any level outside First, Second and Third throws instead of counting as not
                // activated.
                throw new System.ArgumentOutOfRangeException();
        }
    }
}
