/*
 * Replays the skill of the character that CopyCatState recorded as the last differently named
 * skill to fire. A duration skill runs with its Duration swapped for the CopyCat duration. Any
 * other skill runs with a decorator character that joins the copier's details and id to the copied
 * character's stats. Stack skills are limited by the state's stack counter.
 */
using UnityEngine;

public class CopyCatAction: CharacterAction, SkillCharacterAction
{
    private CharacterSkill skill;
    private CopyCatState copyCatState;
    private int characterId;
    private float duration;

    protected CopyCatAction(){}

    public CopyCatAction(int characterId, CopyCat skill, string stateKey)
    {
        this.characterId = characterId;
        this.skill = skill;
        this.duration = skill.duration;
        
        // The state is read once here. If no state is stored under the key, copyCatState stays
        // null.
        if (Singleton<DataInitializer>.Instance.GameContext.ContainsKey(stateKey))
        {
            copyCatState = Singleton<DataInitializer>.Instance.GameContext.GetValue<CopyCatState>(stateKey, copyCatState);
        }
    }

    public void Execute(Vector3 combinedPosition)
    {
        Character tempCharacter = copyCatState.GetTempCharacter(copyCatState.TempCharacterId);
        Character character = copyCatState.GetCharacter(characterId);

        if (tempCharacter != null && character != null)
        {
            CharacterSkill tempSkill = tempCharacter.Skill;
            // Nothing runs when the recorded skill has the same name as this skill, so CopyCat
            // never copies itself.
            if (skill.Name != tempSkill.Name)
            {
                if (tempSkill is DurationSkill)
                {
                    // The skill's own duration is saved and put back after the call, so the copy
                    // leaves the skill unchanged.
                    float oldDuration = ((DurationSkill)tempSkill).Duration;
                    ((DurationSkill)tempSkill).Duration = duration;
                    tempSkill.GetAction().Execute(combinedPosition);
                    ((DurationSkill)tempSkill).Duration = oldDuration;
                }
                else
                {
                    tempSkill.Character = new CopyCatCharacterDecorator(character.Details, tempCharacter.Genre, tempCharacter.Atk, 
                                                                            tempCharacter.Rec, tempCharacter.Critical ,tempCharacter.Hp, character.Id);
                    if (tempSkill is StackSkill)
                    {
                        // The key is the copied skill's name plus the copier's id: a skill named
                        // "Shield" copied by character 3 gives "Shield3".
                        string stateKey = tempSkill.Name + character.Id.ToString();

                        // With stack 2, a third copy of a stack skill is ignored until
                        // Stack_SkillStack_Destroy lowers currentStack.
                        if (copyCatState.currentStack < copyCatState.stack)
                        {
                            copyCatState.currentStack++;
                            tempSkill.GetAction().Execute(combinedPosition);
                            ((StackSkill)tempSkill).ResetAllStackEffectPos(stateKey, copyCatState.currentStack);
                            copyCatState.allStackStateKeys.Add(stateKey);
                            copyCatState.allTempStackCharacterIds.Add(tempCharacter.Id);
                        }
                    }
                    else
                    {
                        tempSkill.GetAction().Execute(combinedPosition);
                    }
                    // Placing back the old character
                    tempSkill.Character = tempCharacter;
                }
            }
          
        }

    }

    public CharacterSkill Skill
    {
        get { return skill; }
    }
}
