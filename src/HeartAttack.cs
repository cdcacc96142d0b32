/*
 * A passive enemy skill that turns the player's recovery stones against them. While it is active
 * for the current enemy, the state adds a cure filter that zeroes healing from stones and a filter
 * that hides connection effects for Recover groups. For each combined Recover group it shows a
 * heart effect and deals damage to the player half a second later. Execute stores the state in the
 * game context under STATE_KEY plus the enemy id. Game start and silence events attach or detach
 * the filters, and enemy death detaches everything and removes the state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class HeartAttack : BaseEnemyPassvieSkill
{
    public const string EFFECT_PREFAB = "Heart_attack";
    public const string STATE_KEY = "HearAttack";

    #region Overrides of ICharacterSkill

    public override string SkillLogo
    {
        get
        {
            return "Heart_Attack";
        }
    }  
    #endregion

    protected HeartAttack() { }

    public HeartAttack(int id, string name, string description, SkillContext context) : base(id, name, description)
    {
        bool immuneToSilent;
        if (context.TryGet<bool>("immuneToSilent", out immuneToSilent))
            ImmuneToSilent = immuneToSilent;
    }

    #region overrides of silent skill
    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // One state per enemy, registered for the events it handles and stored under a key that
        // includes the enemy id.
        HeartAttackState state = new HeartAttackState(Enemy.Id,ImmuneToSilent);
        EventManager.instance.AddListener(state, Events.GameStart);
        EventManager.instance.AddListener(state, Events.Enemy_Death);
        EventManager.instance.AddListener(state, Events.Stones_Combined);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillInActive);

        gameContext.SetValue(STATE_KEY + Enemy.Id.ToString(), state);
    }
    #endregion


    internal static void CreateEffect(Vector2 pos)
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
        // pos comes from the controller's position for the combine cell and is applied as a local
        // position.
        go.transform.localPosition = pos;

    }
}

[SerializeAll]
internal class HeartAttackState : IDeserialized, IEventListener
{
    int enemyId;
    bool isSkillSilence = false;
    bool immuneToSilent = false;

    /// <summary>
    /// Refreshed at the start of every HandleEvent and read later by delayToTakeDamage; it is not
    /// saved.
    /// </summary>
    [DoNotSerialize]
    GameContext gameContext;

    protected HeartAttackState() { }

    internal HeartAttackState(int enemyId,bool immuneToSilent)
    {
        this.enemyId = enemyId;

        this.immuneToSilent = immuneToSilent;
    }

    #region event
    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.Stones_Combined);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
    }

    public bool HandleEvent(IEvent evt)
    {
        Events extType = EnumHelper.Parse<Events>(evt.GetName());
        gameContext = DataInitializer.Instance.GameContext;
        GameController gameController = GameController.Instance;

        switch (extType)
        {
            case Events.GameStart:
                // Filters are attached only for the current enemy and only when not silenced;
                // otherwise SilencePassiveSkillInActive attaches them later.
                if ( (gameContext.EnemyData.Enemy.Id == enemyId) && !isSkillSilence)
                {
                    gameContext.PlayerData.CureFilters += CureFilter;
                    gameController.ShowConnectFX += ConnectFXFileter;
                }
                break;
            case Events.Enemy_Death:
                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {
                    gameContext.PlayerData.CureFilters -= CureFilter;
                    gameController.ShowConnectFX -= ConnectFXFileter;

                    EventManager.instance.DetachListener(this, Events.GameStart);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.Stones_Combined);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
                    DataInitializer.Instance.GameContext.Remove(HeartAttack.STATE_KEY + enemyId.ToString());
                }
                return false;

            case Events.Stones_Combined:
                // While silenced, combines deal no damage to the player, matching the removal of
                // the cure filter.
                if(!isSkillSilence)
                {
                    if (gameContext.EnemyData.Enemy.Id == enemyId)
                    {
                        List<CombinationInfo> infos = (List<CombinationInfo>)evt.GetData();
                        DefaultCharacterActionFactory factory = DefaultCharacterActionFactory.Instance;

                        foreach (var _info in infos)
                        {
                            if(_info.stoneGroup.Type == StoneType.Recover)
                            {
                                float takeDamageDelayTime = 0.5f;
                                float takeDamageDelayTimer = 0f;

                                HeartAttack.CreateEffect(GameController.Instance.GetPosition(_info.combinePosition.row, _info.combinePosition.column));
                                // Damage is derived from the player's Recover stat and this
                                // group's level and count through the same factory used for bonus
                                // and recovery values.
                                int damage = factory.ApplyBonusAndRecoveryFilter(gameContext.PlayerData.Recover, _info.stoneGroup.Level, _info.stoneGroup.Count, 0f);

                                // Each Recover group gets its own coroutine, so several groups in
                                // one combine deal separate hits, each about 0.5 s later.
                                EventManager.instance.StartCoroutine(delayToTakeDamage(takeDamageDelayTimer, takeDamageDelayTime, damage));

                            }
                        }

                    }
                }
                return false;
            case Events.SilencePassiveSkillActive:
                // Silence detaches both filters so stone healing and its connection effect work
                // again; the flag also stops Stones_Combined damage.
                if(!immuneToSilent)
                {
                    isSkillSilence = true;
                    if (gameContext.EnemyData.Enemy.Id == enemyId)
                    {
                        gameContext.PlayerData.CureFilters -= CureFilter;
                        gameController.ShowConnectFX -= ConnectFXFileter;
                    }
                }
                return false;
            case Events.SilencePassiveSkillInActive:
                if(!immuneToSilent)
                {
                    isSkillSilence = false;
                    if (gameContext.EnemyData.Enemy.Id == enemyId)
                    {
                        gameContext.PlayerData.CureFilters += CureFilter;
                        gameController.ShowConnectFX += ConnectFXFileter;
                    }
                }
                return false;
        }

        return false;
    }

    /// <summary>
    /// Zeroes only cures that come from stones; other healing passes through unchanged.
    /// </summary>
    void CureFilter(ref int cure, bool isFromStone)
    {
        if (isFromStone)
        {
            cure = 0;
        }
    }

    /// <summary>
    /// Hides the connection effect only for Recover groups; other groups keep whatever value they
    /// had.
    /// </summary>
    void ConnectFXFileter(CombinationInfo info, ref bool isShowConnectFX)
    {
        if( (info.stoneGroup.Type == StoneType.Recover) )
        {
            isShowConnectFX = false;
        }
    }
    /// <summary>
    /// The check comes before the frame time is added, so the hit lands on the first frame after
    /// delayTime of TimeManager time has accumulated. Damage is dealt once, then the coroutine
    /// ends.
    /// </summary>
    IEnumerator delayToTakeDamage(float delayTimer, float delayTime, int damage)
    {
        while (true)
        {
            if (delayTimer >= delayTime)
            {
                gameContext.PlayerData.TakeDamage(damage);
                delayTimer = 0f;
                break;
            }
            delayTimer += TimeManager.deltaTime;
            yield return null;
        }

    }
    #endregion
}
