/*
 * Holds the id, name and description shared by enemy skills, and gives empty or null defaults for
 * Execute, SkillLogo and AttackEffectName that subclasses override.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[SerializeAll]
public class BaseEnemySkill : EnemySkill
{
    protected int id;
    protected string name;
    protected string description;

    protected BaseEnemySkill() { }
    public BaseEnemySkill(int id, String name, String description){
        this.id = id;
        this.name = name;
        this.description = description;
    }

    /// <summary>
    /// Not serialized with the skill; the passive skills' Execute reads Enemy.Id from it.
    /// </summary>
    [DoNotSerialize]
    public Enemy Enemy { get; set; }

    public virtual void Execute() { }
    public virtual String SkillLogo { get { return null; } }
    public virtual String AttackEffectName { get { return null; } }

    public int Id { get { return id; }}
    public string Name { get { return name; }}
    public string Description { get { return description; }}
}
