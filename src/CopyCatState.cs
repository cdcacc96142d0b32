/*
 * Serializable per-character state for CopyCat. It remembers the character whose differently named
 * skill last finished its activation animation, that skill's duration, and the copied stack-skill
 * uses together with their state keys and character ids. On Data_Initialized it installs
 * SkillWrapper on the copier's character and starts listening for skill animations and stack
 * destruction. After a restore, Deserialized subscribes to Data_Initialized again so the same
 * setup runs once more. CopyCatAction reads TempCharacterId and the stack fields and increments
 * currentStack, and destruction events decrement it and reposition the remaining stack effects.
 */
using System.Collections.Generic;

[SerializeAll]
public class CopyCatState : IDeserialized, IEventListener {

    private string stateKey;
    private string skillName;
    private int tempCharacterId;
    private float tempDuration= 0;
    private int characterId;

    internal int stack;
    internal int currentStack;
    /// <summary>
    /// These two lists are kept parallel: entry i of the keys belongs to entry i of the ids, so
    /// they are added to and removed from together.
    /// </summary>
    internal List<string> allStackStateKeys = new List<string>();
    internal List<int> allTempStackCharacterIds = new List<int>();
    

    protected CopyCatState() { }

    public CopyCatState(string stateKey, string skillName, int characterId, int stack)
    {
        this.stateKey = stateKey;
        this.skillName = skillName;
        this.characterId = characterId;
        this.stack = stack;
        currentStack = 0;
        // The id stays -1 until a skill with another name finishes its animation.
        this.tempCharacterId = -1;
        this.tempDuration = 0;
    }

    

    public int TempCharacterId
    {
        get { return tempCharacterId; }
    }

    public float TempDuration
    {   
        get { return tempDuration; }
    }

    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    /// <summary>
    /// Searches the player's character dictionary by id, then the featuring character. Returns null
    /// when neither one matches.
    /// </summary>
    internal Character GetCharacter(int characterId)
    {
        var playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
        Dictionary<MusicalInstrument, Character> characters = playerData.GetAllCharacters();
        foreach (Character character in characters.Values)
        {
            if (character.Id == characterId)
            {
                return character;
            }
        }

        if (playerData.FeaturingCharacter.Id == characterId)
        {
            return playerData.FeaturingCharacter;
        }

        return null;
    }

    /// <summary>
    /// Uses the same lookup as GetCharacter, here applied to the copied character's id.
    /// </summary>
    internal Character GetTempCharacter(int tempCharacterId)
    {
        var playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
        Dictionary<MusicalInstrument, Character> characters = playerData.GetAllCharacters();
        foreach (Character character in characters.Values)
        {
            if (character.Id == tempCharacterId)
            {
                return character;
            }
        }

        if (playerData.FeaturingCharacter.Id == tempCharacterId)
        {
            return playerData.FeaturingCharacter;
        }

        return null;
    }

    /// <summary>
    /// Reads the state from GameContext by stateKey rather than using this instance. The skill is
    /// returned unchanged unless a copied character exists whose skill is a DurationSkill. In that
    /// case the CopyCat is wrapped in an adapter carrying the stored duration.
    /// </summary>
    CharacterSkill SkillWrapper(CharacterSkill skill)
    {
        if (!Singleton<DataInitializer>.Instance.GameContext.ContainsKey(stateKey))
            return skill;

        CopyCatState state = Singleton<DataInitializer>.Instance.GameContext.GetValue<CopyCatState>(stateKey, null);

        if (state.GetTempCharacter(state.TempCharacterId) == null)
            return skill;

        if (state.GetTempCharacter(state.TempCharacterId).Skill is DurationSkill)
            return new CopyCatDurationSkillAdapter(skill as CopyCat, state.TempDuration);

        return skill;
    }

	public bool HandleEvent (IEvent evt)
	{
        Events eventName = EnumHelper.Parse<Events>(evt.GetName());
        switch (eventName)
        {
            case Events.Data_Initialized:
                // Installing the wrapper here makes the copier's skill reflect the copied duration
                // skill.
                GetCharacter(characterId).skillWrapper = SkillWrapper;
                EventManager.instance.AddListener(this, Events.Skill_Activated_Animation_Finished);
                EventManager.instance.AddListener(this, Events.Stack_SkillStack_Destroy);
                break;

            case Events.Skill_Activated_Animation_Finished:
                CharacterSkill skill = (CharacterSkill)evt.GetData();

                // A skill with another name becomes the copy target and, if it has a duration,
                // records it. A skill with this name only refreshes tempDuration, and the target
                // stays the same.
                if (skill.Name != skillName)
                {
                    tempCharacterId = skill.Character.Id;
                    if (skill is DurationSkill)
                    {
                        tempDuration = ((DurationSkill)skill).Duration;
                    }
                }
                else if (skill is DurationSkill)
                {
                    tempDuration = ((DurationSkill)skill).Duration;
                }
                break;

             case Events.Stack_SkillStack_Destroy:
                GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
                int currentCharacterId = (int)evt.GetData();

                // Only destruction events for the copier's own character id count.
                if (characterId == currentCharacterId)
                {
                    currentStack--;
                    
                    // While stacks remain, each stored key still present in GameContext has its
                    // effects repositioned to the new count. Keys that are gone are removed from
                    // both lists together, and i steps back so the next entry is not skipped.
                    if (currentStack > 0)
                    {
                        if (allStackStateKeys.Count > 0)
                        {
                            for (int i = 0; i < allStackStateKeys.Count; i++)
                            {

                                if (allStackStateKeys[i] != null)
                                {
                                    if (gameContext.ContainsKey(allStackStateKeys[i]))
                                    {

                                        string stateKey = allStackStateKeys[i];
                                        CharacterSkill stackSkill = GetTempCharacter(allTempStackCharacterIds[i]).Skill;

                                        ((StackSkill)stackSkill).ResetAllStackEffectPos(stateKey, currentStack);
                                    }
                                    else
                                    {
                                        allStackStateKeys.RemoveAt(i);
                                        allTempStackCharacterIds.RemoveAt(i);
                                        i--;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // At zero or below, every stack record is dropped.
                        allStackStateKeys.Clear();
                        allTempStackCharacterIds.Clear();
                    }
                }
                break;
        }

        return false;
	}

}
