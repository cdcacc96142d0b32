/*
 * Base for passive enemy skills: adds a silence-immunity flag that subclasses set from their
 * config, and an empty Execute that subclasses override to register their states.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[SerializeAll]
public class BaseEnemyPassvieSkill: BaseEnemySkill, EnemyPassiveSkill, PassiveSkill
{
    protected BaseEnemyPassvieSkill() { }
 
    public BaseEnemyPassvieSkill(int id, String name, String description) : base(id, name, description){}

    public bool ImmuneToSilent { get; protected set; }

    public virtual void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
    }
}
