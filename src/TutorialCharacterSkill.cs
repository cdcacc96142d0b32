/*
 * Wraps another character skill under a different name; the action, id, description and character
 * all come from the wrapped skill.
 */
using UnityEngine;

public class  TutorialCharacterSkill : CharacterSkill
{
    private CharacterSkill skill;
    private string name;

    public TutorialCharacterSkill(CharacterSkill skill, string name)
    {
        this.skill = skill;
        this.name = name;
    }

    /// <summary>
    /// Returns the wrapped skill's action unchanged, so using it runs that skill's behavior.
    /// </summary>
    public SkillCharacterAction GetAction()
    {
        return skill.GetAction();
    }

    public int Id
    {
        get
        {
            return skill.Id;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
    }

    public string Description
    {
        get
        {
            return skill.Description;
        }
    }

    public Character Character
    {
        get
        {
            return skill.Character;
        }
        set
        {
            skill.Character = value;
        }
    }
}
