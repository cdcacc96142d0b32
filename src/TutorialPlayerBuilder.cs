/*
 * Builds tutorial player data from serialized character entries. Start gives the first three
 * entries a skill: entry 0 an instant skill, entries 1 and 2 a timed skill using their duration.
 * Characters later turns every entry into a Character keyed by its instrument, copying the skill
 * set by Start, so Start has to run before Characters is first read. Build wraps that dictionary
 * in PlayerData. The other stat properties only store their values for other code to read.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TutorialCharacterDetail
{
	public MusicalInstrument	musicalInstrument;
	public string               characterName;
	public Genre                genre;
	public int					characterLevel;
    public string               skillName;
    public bool                 hasSkill;
    public CharacterDetails     detail;
    public CharacterSkillConfig skillConfig;
    public CharacterSkill       skill;
    public float                duration;
}

public class TutorialPlayerBuilder : BaseMonoBehaviour, PlayerDataBuilder
{
    public TutorialCharacterDetail[] characterDetails;

    public int extraHp = 0;
    public int extraRec = 0;
    public int extraAtk = 0;
    public int extraStonesForSkill = 0;
    public int featuringPoint = 0;
    public float extraCri = 0f;
    public float extraHpPercent = 0;
    public float extraRecPercent = 0;
    public float extraAtkPercent = 0;
    public float extraCriticalRate = 0f;
    public float extraFeaturingPointSkill = 0f;
    public float extraExpPercent = 0f;
    public float defendPercent = 0f;
	private Dictionary<MusicalInstrument, Character>    characters;
    private FriendData                                  featuring;
    private Baton                                       baton;
    private PhantomKey                                  phantomKey;

	void Start ()
	{
        // At least three entries are needed, or this indexing throws; entries after the third keep
        // the skill they were serialized with.
        characterDetails[0].skill = CreateCharacterSkill(characterDetails[0]);
        characterDetails[1].skill = CreateCharacterDurationSkill(characterDetails[1]);
        characterDetails[2].skill = CreateCharacterDurationSkill(characterDetails[2]);
	}
	
    private CharacterSkill CreateCharacterSkill(TutorialCharacterDetail characterDetail)
    {
        // Without hasSkill no skill is made and the character ends up with a null Skill.
        if (characterDetail.hasSkill)
        {
            // The skill logic comes from the factory (built with true) for this entry's config,
            // wrapped with the entry's skill name.
            return new TutorialCharacterSkill(new CharacterSkillFactoryImpl(true).Get(characterDetail.skillConfig), characterDetail.skillName);
        }
        return null;
    }

    private CharacterSkill CreateCharacterDurationSkill(TutorialCharacterDetail characterDetail)
    {
        if (characterDetail.hasSkill)
        {
            // Same as CreateCharacterSkill, but the wrapper also takes the entry's duration.
            return new TutorialCharacterDurationSkill(new CharacterSkillFactoryImpl(true).Get(characterDetail.skillConfig), 
                                                      characterDetail.skillName, characterDetail.duration);
        }
        return null;
    }

    public PlayerData Build()
    {
        // Only Characters comes from this builder; the other arguments are null and a literal 300.
        PlayerData playerData = new PlayerData(Characters, null, null, null, 300);
        return playerData;
    }

    public Dictionary<MusicalInstrument, Character> Characters
    {
        get
        {
            // Built once, then cached; later changes to characterDetails or their skills are not
            // seen unless the setter is used.
            if (characters != null)
            {
                return characters;
            }
            characters = new Dictionary<MusicalInstrument, Character>();
            foreach (TutorialCharacterDetail characterDetail in characterDetails)
            {
                CharacterDetails detail = characterDetail.detail;
                // The id comes from the detail asset, and the level and genre from the tutorial
                // entry.
                Character character = new Character(detail.id,
                    detail, characterDetail.characterLevel, 0, 0, null, 0, characterDetail.genre, false, true);
                character.Skill = characterDetail.skill;
                // Dictionary.Add throws ArgumentException when two entries use the same
                // instrument.
                characters.Add(characterDetail.musicalInstrument, character);
            }
            return characters;
        }
        set
        {
            characters = value;
        }
    }

    public float ExtraCri 
    {
        get 
        {
            return extraCri;
        }
        set 
        {
            extraCri = value;
        }
    }

    public int ExtraHp
    {
        get
        {
            return extraHp;
        }
        set
        {
            extraHp = value;
        }
    }

    public int ExtraRec
    {
        get
        {
            return extraRec;
        }
        set
        {
            extraRec = value;
        }
    }

    public int ExtraAtk
    {
        get
        {
            return extraAtk;
        }
        set
        {
            extraAtk = value;
        }
    }

    public int ExtraStonesForSkill
    {
        get
        {
            return extraStonesForSkill;
        }
        set
        {
            extraStonesForSkill = value;
        }
    }

    public float ExtraHpPercent 
    {
        get
        {
            return extraHpPercent;
        }
        set
        {
            extraHpPercent = value;
        }
    }

    public float ExtraRecPercent
    {
        get
        {
            return extraRecPercent;
        }
        set
        {
            extraRecPercent = value;
        }
    }

    public float ExtraAtkPercent
    {
        get
        {
            return extraAtkPercent;
        }
        set
        {
            extraAtkPercent = value;
        }
    }

    public float ExtraCriticalRate
    {
        get
        {
            return extraCriticalRate;
        }
        set
        {
            extraCriticalRate = value;
        }
    }

    /// <summary>
    /// Backed by the extraFeaturingPointSkill field.
    /// </summary>
    public float ExtraFeaturingPointPercent
    {
        get
        {
            return extraFeaturingPointSkill;
        }
        set
        {
            extraFeaturingPointSkill = value;
        }
    }

    public float ExtraExpPercent
    {
        get
        {
            return extraExpPercent;
        }
        set
        {
            extraExpPercent = value;
        }
    }

    public int FeaturingPoint
    {
        get
        {
            return featuringPoint;
        }
        set
        {
            featuringPoint = value;
        }
    }

    public float DefendPercent
    {
        get
        {
            return defendPercent;
        }
        set
        {
            defendPercent = value;
        }
    }

    public FriendData Featuring
    {
        get
        {
            return featuring;
        }
        set
        {
            featuring = value;
        }
    }
    public Baton Baton
    {
        get
        {
            return baton;
        }
        set
        {
            baton = value;
        }
    }

    public PhantomKey PhantomKey
    {
        get
        {
            return phantomKey;
        }
        set
        {
            phantomKey = value;
        }
    }

    public bool DisablePhantomKeyNegativeBuff { get; set; }

    public float ExtraCoinsPercent { get; set; }
    public float ExtraGenreDamagePercentDisplay { get; set; }
    public float DecreasePhantomKeySkillDurationDisplay { get; set; }
    public float ExtraSkillDurationDisplay { get; set; }
}
