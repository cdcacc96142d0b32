/*
 * A passive enemy skill under which the enemy is hurt only by the player's Recover stones. Its
 * state installs a special damage filter that zeroes any other damage. On each combine it turns
 * every Recover group into direct damage to the enemy, while other groups only spawn a block
 * effect. Execute stores the state in the game context under STATE_KEY plus the enemy id. The aura
 * appears when the enemy's appear animation ends and the filter is added on game start. Silence
 * removes and restores both unless the skill is immune, and enemy death tears everything down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class LoveIsTruePower : BaseEnemyPassvieSkill
{
    public const string AURA_EFFECT_PREFAB = "Only_love_Fx";
    public const string EFFECT_PREFAB = "only_love_re_block";
    public const string STATE_KEY = "LoveIsTruePower";
    #region Overrides of ICharacterSkill

    public override string SkillLogo
    {
        get
        {
            return "Only_Love";
        }
    }  
    #endregion

    protected LoveIsTruePower() { }

    public LoveIsTruePower(int id, string name, string description, SkillContext context) : base(id, name, description)
    {
        bool immuneToSilent;
        if (context.TryGet<bool>("immuneToSilent", out immuneToSilent))
            ImmuneToSilent = immuneToSilent;
    }

    #region overrides of silent skill
    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        LoveIsTruePowerState state = new LoveIsTruePowerState(Enemy.Id,ImmuneToSilent);

        EventManager.instance.AddListener(state, Events.Enemy_Death);
        EventManager.instance.AddListener(state, Events.GameStart);
        // The aura is created only when this event fires for the current enemy.
        EventManager.instance.AddListener(state, Events.Enemy_Appear_Animation_Finished);

        EventManager.instance.AddListener(state, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillInActive);
        EventManager.instance.AddListener(state, Events.Stones_Combined);

        gameContext.SetValue(STATE_KEY + Enemy.Id.ToString(), state);
    }
    #endregion


    internal static void CreateEffect()
    {
        ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
    }

    /// <summary>
    /// Returned so the state can hide and show the aura on silence and death.
    /// </summary>
    internal static GameObject CreateAuraEffect()
    {
        GameObject obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(AURA_EFFECT_PREFAB));
        return obj;
    }
}

[SerializeAll]
internal partial class LoveIsTruePowerState : IDeserialized, IEventListener
{
    int enemyId;
    bool isSkillSilence = false;
    bool immuneToSilent;

    [DoNotSerialize]
    internal GameObject auraEffect;

    protected LoveIsTruePowerState() { }

    internal LoveIsTruePowerState(int enemyId, bool immuneToSilent)
    {
        this.enemyId = enemyId;
        this.immuneToSilent = immuneToSilent;
    }

    #region event
    /// <summary>
    /// Re-registers the same six events Execute registers.
    /// </summary>
    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
        EventManager.instance.AddListener(this, Events.Stones_Combined);
        EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
    }

    public bool HandleEvent(IEvent evt)
    {
        Events extType = EnumHelper.Parse<Events>(evt.GetName());
        GameContext gameContext = DataInitializer.Instance.GameContext;

        switch (extType)
        {
            case Events.Enemy_Appear_Animation_Finished:
                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {
                    auraEffect = LoveIsTruePower.CreateAuraEffect();
                    if (isSkillSilence)
                        auraEffect.SetActive(false);
                }
                break;
            case Events.GameStart:
                // Attached only when not silenced; otherwise the unsilence case adds it later.
                if ( (gameContext.EnemyData.Enemy.Id == enemyId) && !isSkillSilence)
                    gameContext.EnemyData.SpecialDamageFilters += OnlyHeartCanAttack;
                break;
            case Events.Stones_Combined:
                if ((gameContext.EnemyData.Enemy.Id == enemyId) && !isSkillSilence)
                {
                    List<CombinationInfo> infos = (List<CombinationInfo>)evt.GetData();

                    foreach (var _info in infos)
                    {
                        // Non-Recover groups only spawn the block effect here.
                        if (_info.stoneGroup.Type != StoneType.Recover)
                        {
                            LoveIsTruePower.CreateEffect();
                        }
                        else
                        {
                            // The amount comes from the player's Recover stat with the group's
                            // level and count, and the Damage carries StoneType.Recover, which
                            // OnlyHeartCanAttack leaves unchanged.
                            int damage = DefaultCharacterActionFactory.Instance.ApplyBonusAndRecoveryFilter(gameContext.PlayerData.Recover, _info.stoneGroup.Level, _info.stoneGroup.Count, 0f);
                            Damage data = new Damage(damage, Genre.None, false, 1, false, _info.stoneGroup.Type, _info.stoneGroup.Level);
                            NormalAttackAnimation.Instance.Play(MusicalInstrument.String);
                            gameContext.EnemyData.TakeDamage(data);
                        }
                    }
                }
                break;
            case Events.SilencePassiveSkillActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = true;
                    if (gameContext.EnemyData.Enemy.Id == enemyId)
                    {
                        if (auraEffect != null)
                            auraEffect.SetActive(false);

                        // With the filter removed, damage of every stone type is no longer zeroed
                        // while silenced.
                        gameContext.EnemyData.SpecialDamageFilters -= OnlyHeartCanAttack;
                    }
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = false;
                    if (gameContext.EnemyData.Enemy.Id == enemyId)
                    {
                        if (auraEffect != null)
                            auraEffect.SetActive(true);

                        gameContext.EnemyData.SpecialDamageFilters += OnlyHeartCanAttack;
                    }
                }
                break;
            case Events.Enemy_Death:
                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {
                    if (auraEffect != null)
                        auraEffect.SetActive(false);

                    // The filter is removed on death so it does not stay attached to the enemy
                    // data.
                    gameContext.EnemyData.SpecialDamageFilters -= OnlyHeartCanAttack;

                    EventManager.instance.DetachListener(this, Events.GameStart);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
                    EventManager.instance.DetachListener(this, Events.Stones_Combined);
                    EventManager.instance.DetachListener(this, Events.Enemy_Appear_Animation_Finished);
                    DataInitializer.Instance.GameContext.Remove(LoveIsTruePower.STATE_KEY + enemyId.ToString());
                }
                break;
        }

        return false;
    }
    #endregion

    /// <summary>
    /// Only damage from Recover stones reaches the enemy.
    /// </summary>
    private void OnlyHeartCanAttack(ref Damage damage, bool prediction)
    {
        if (damage.StoneType != StoneType.Recover)
        {
            // Replaced by a copy with amount 0; every other field is kept.
            damage = new Damage(0, damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
        }
    }
}
