/*
 * Holds one battle enemy: its id, boss flag, hit points, genre and ordered list of behaviours. The
 * static EnemyDetails is kept across serialization only as detailsId. After construction or
 * deserialization, InitBehaviours points every skill back at this enemy. The skill behaviours are
 * split into active and passive lists by the type of the skill.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;

[SerializeAll]
public class Enemy : IDeserialized
{
    private int id;
        
    [DoNotSerialize]
    private EnemyDetails details;

    private int detailsId;

    private bool isBoss;
    
    /// <summary>
    /// Kept as an ObscuredInt from the anti-cheat library and serialized through the
    /// ObscuredTypeSpecialist named in the attribute.
    /// </summary>
    [Serialization.Specialist(typeof(ObscuredTypeSpecialist))]
    private ObscuredInt hp;

    private List<EnemyBehaviour> behaviours;
    private Genre genre;

    protected Enemy() { }

    public Enemy(int id, EnemyDetails details, int hp, bool isBoss, List<EnemyBehaviour> behaviours, Genre genre)
    {
        this.id = id;
        this.details = details;
        // Details must not be null here; only this id is serialized, and Deserialized uses it to
        // look the details up again.
        this.detailsId = details.id;
        this.hp = hp;
        this.isBoss = isBoss;
        this.behaviours = behaviours;
        this.genre = genre;

        InitBehaviours();
    }

    public Genre Genre
    {
        get { return genre; }
        set { this.genre = value; }
    }

    public EnemyBehaviour MainBehaviour
    {
        // Treats the first behaviour as the main one, so the list must not be empty or this
        // throws.
        get { return behaviours[0]; }
    }

    public List<EnemyBehaviour> ActiveSkillBehaviours
    {
        get
        {
            // Behaviours without a skill appear in neither this list nor PassiveSkillBehaviours;
            // each call builds a new list.
            List<EnemyBehaviour> ret = new List<EnemyBehaviour>(2);
            for (int i = 0; i < behaviours.Count; i++)
            {
                if (behaviours[i].HasSkill && !(behaviours[i].Skill is EnemyPassiveSkill))
                {
                    ret.Add(behaviours[i]);
                }
            }
            return ret;
        }
    }

    public List<EnemyBehaviour> PassiveSkillBehaviours
    {
        get
        {
            List<EnemyBehaviour> ret = new List<EnemyBehaviour>(2);
            for (int i = 0; i < behaviours.Count; i++)
            {
                if (behaviours[i].HasSkill && behaviours[i].Skill is EnemyPassiveSkill)
                {
                    ret.Add(behaviours[i]);
                }
            }
            return ret;
        }
    }

    public EnemyDetails Details
    {
        get { return details; }
    }

    public void Deserialized()
    {
        // Restores the unserialized details from the repository by id, then sets the Enemy
        // reference of each skill to this restored object.
        EnemyDetailsRepository repository = EnemyDetailsRepositoryFactory.Get();
        details = repository.FindById(detailsId);
        InitBehaviours();
    }

    public List<EnemyBehaviour> Behaviours
    {
        get { return behaviours; }
    }
    
    public string AttackEffectName
    {
        get { return details.attackEffectName; }
    }
    
    public string AuraEffectName
    {
        get { return details.auraEffectName; }
    }

    public bool IsBoss
    {
        get { return isBoss; }
    }

    private void InitBehaviours()
    {
        if (behaviours != null)
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                if (behaviours[i].HasSkill)
                {
                    behaviours[i].Skill.Enemy = this;
                }
            }
        }
    }

    public int Id
    {
        get { return id; }
    }

    public string Name
    {
        get { return details.name; }
    }

    public int Hp
    {
        get { return hp; }
    }

    public override bool Equals(object obj)
    {
        if (this == obj)
            return true;

        if (obj == null)
            return false;

        if (obj is Enemy)
        {
            Enemy other = (Enemy) obj;
            // Equality uses id alone, so two enemies with the same id but different details
            // compare equal.
            return id == other.id;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return Hash.HashValue(Hash.HashValue(17, id), detailsId);
    }
}
