/*
 * Action built by ChangeHeartToLevel2Stone. Execute spawns that skill's effect prefab at the
 * player health trail position, then passes the stored stone type to
 * GameData.ChangeAllHeartToLevel2Stone. The combined position is not used.
 */
using UnityEngine;

public class ChangeHeartToLevel2StoneAction : CharacterAction, SkillCharacterAction
{
    private CharacterSkill skill;
    private StoneType stoneType;

    protected ChangeHeartToLevel2StoneAction() { }

    public ChangeHeartToLevel2StoneAction(StoneType stoneType, CharacterSkill skill)
    {
        this.stoneType = stoneType;
        this.skill = skill;
    }

    public void Execute(Vector3 combinedPosition)
    {
        CharacterSkillEffectFactory.CreateEffect(ChangeHeartToLevel2Stone.EFFECT_PREFAB, Singleton<PlayerHealth>.Instance.GetTrailPosition(), Quaternion.identity);
        Singleton<DataInitializer>.Instance.GameContext.GameData.ChangeAllHeartToLevel2Stone(stoneType);
    }

    public CharacterSkill Skill
	{
		get { return skill; }
	}
}
