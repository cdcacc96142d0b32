/// <summary>
/// A CharacterAction that also exposes a CharacterSkill.
/// </summary>
public interface SkillCharacterAction : CharacterAction
{
	CharacterSkill Skill { get; }

}
