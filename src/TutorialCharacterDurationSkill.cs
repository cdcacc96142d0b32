/*
 * Wraps another character skill under a new name with a settable duration. It forwards the action,
 * id, description and character to the wrapped skill.
 */
using UnityEngine;

public class TutorialCharacterDurationSkill : CharacterSkill, DurationSkill
{
	private float duration;
	private CharacterSkill skill;
    private string name;

	public TutorialCharacterDurationSkill(CharacterSkill skill, string name, float duration)
    {
		this.skill = skill;
        this.name = name;
        this.duration = duration;
    }

    public float Duration
	{
		get
		{
			return duration;
		}
		set
		{
			duration = value;
		}
	}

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
			// Setting the character changes it on the wrapped skill, which the getter also reads
			// from.
			skill.Character = value;
		}
	}
}
