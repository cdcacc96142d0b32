/*
 * Turns combined recovery stones into an attack on the enemy. Execute creates a
 * HeartAttackPercentAction, subscribes it to Stones_Combined and stores it in the game context
 * under a per-option key. For each combined group of Recover stones, the action works out the
 * recovery amount from the player's Recover stat and the group's level and count. It then takes
 * percent of that amount and deals it as damage. After loading, the action subscribes again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[SerializeAll]
public class HeartAttackPercentOption : BaseBatonOption
{
    public const string STATE_KEY = "heartAttackPercentOption";

    float percent;

    protected HeartAttackPercentOption ()
    {
    }

    public HeartAttackPercentOption (int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context)
        : base (id, detailsId, descrition, configParameters)
    {
        if (!context.TryGet<float> ("percent", out percent)) {
            SkillContext.LogParameterMissing ("percent");
        }
    }

    public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        if (gameDataBuilder == null || enemyDataBuilder == null) {
            return;
        }

        string state_Key = STATE_KEY + id;
        HeartAttackPercentAction action = new HeartAttackPercentAction (state_Key, percent);
        EventManager.instance.AddListener (action, Events.Stones_Combined);
        gameContext.SetValue (state_Key, action);
    }
}

[SerializeAll]
class HeartAttackPercentAction : IDeserialized, IEventListener
{
    float percent;

    protected HeartAttackPercentAction ()
    {
    }

    internal HeartAttackPercentAction (string _stateKey, float _percent)
    {
        percent = _percent;
    }

    public bool HandleEvent (IEvent evt)
    {
        
        var parsedEvent = EnumHelper.Parse<Events> (evt.GetName ());
        GameContext gameContext = DataInitializer.Instance.GameContext;

        switch (parsedEvent) {
        case Events.Stones_Combined:
            // The event data is cast to the list of combinations; groups of other stone types are
            // ignored.
            List<CombinationInfo> combinationInfos = (List<CombinationInfo>)evt.GetData ();
            foreach (CombinationInfo cInfo in combinationInfos) {
                if (cInfo.stoneGroup.Type == StoneType.Recover) {
                    
                    //防御DownActionの適用を考慮して元のdamageを取得
                    int originDamage = DefaultCharacterActionFactory.Instance.ApplyBonusAndRecoveryFilter (gameContext.PlayerData.Recover, cInfo.stoneGroup.Level, cInfo.stoneGroup.Count);
                    
                    // Example: a recovery amount of 250 with percent 0.3 gives floor(75.0) = 75
                    // damage.
                    originDamage = Mathf.FloorToInt(originDamage * this.percent);
                    
                    // Built with no genre as non-critical, single-hit, non-direct damage that
                    // keeps the stone type and level.
                    Damage damage = new Damage (originDamage, Genre.None, false, 1, false, cInfo.stoneGroup.Type, cInfo.stoneGroup.Level);
                
                    NormalAttackAnimation.Instance.Play (MusicalInstrument.String);

                    gameContext.EnemyData.TakeDamage (damage);
                }
            }
            break;
        }
        return false;
    }

    public void Deserialized ()
    {
        EventManager.instance.AddListener (this, Events.Stones_Combined);
    }
}
