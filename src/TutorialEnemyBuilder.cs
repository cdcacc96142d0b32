/*
 * Builds tutorial enemy data from serialized inspector entries. Each TutorialEnemyDetail becomes
 * an Enemy, with one EnemyBehaviour for each of its behaviour entries. Build wraps those enemies
 * and the time scale in EnemyNeverDie, which never reports death. The enemy list is built on first
 * access and then reused.
 */
using System.Collections.Generic;

[System.Serializable]
public class TutorialEnemyBehavior
{
    public int atk;
    public int coolDown;
}

[System.Serializable]
public class TutorialEnemyDetail
{
    public string 	phantomKeyName;
    public int 		hp;
    public bool 	boss;
    public TutorialEnemyBehavior[]  phantomKeyBehavior;
    public EnemyDetails             detail;
}

/**
 * Builds enemies that never die.
 */
public class TutorialEnemyBuilder : BaseMonoBehaviour, EnemyDataBuilder
{
    /// <summary>
    /// Each entry's position in this array becomes the index of its Enemy.
    /// </summary>
    public TutorialEnemyDetail[] phantomKeyDetails;
    public float timeScale;
    public int damageGoal;
    public float extraCd = 0f;
    public float extraCdPercent = 0f;
    public float extraHpPercent = 0f;
    public float extraAtkPercent = 0f;

    private List<Enemy> enemies;

    void Start()
    {
    }

    /**
     * {@inheritDoc}
     */
    public EnemyData Build()
    {
        // Build passes only Enemies and TimeScale on; the other settings here are not given to the
        // constructor.
        EnemyData enemyData = new EnemyNeverDie(Enemies, TimeScale);
        return enemyData;
    }

    public List<Enemy> Enemies 
    {
        get 
        {
            // Built once, then cached; the setter can replace the list, and a null from the setter
            // makes the next get rebuild it.
            if (enemies != null)
            {
                return enemies;
            }
            enemies = new List<Enemy>();
            int index = 0;
            foreach (TutorialEnemyDetail enemyDetail in phantomKeyDetails)
            {
                List<EnemyBehaviour> behaviours = new List<EnemyBehaviour>();
                foreach (TutorialEnemyBehavior enemyBehavior in enemyDetail.phantomKeyBehavior)
                {
                    EnemyBehaviour behaviour = new EnemyBehaviour();
                    behaviour.Atk = enemyBehavior.atk;
                    // The serialized coolDown value becomes the behaviour's Cd as it is.
                    behaviour.Cd = enemyBehavior.coolDown;
                    behaviours.Add(behaviour);
                }
                // Every tutorial enemy gets Genre.None, whatever its detail holds.
                Enemy enemy = new Enemy(index, enemyDetail.detail, enemyDetail.hp, enemyDetail.boss, behaviours, Genre.None);
                enemies.Add(enemy);
                index++;
            }
            return enemies;
        }
        set
        {
            enemies = value;
        }
    }

    public float TimeScale 
    {
        get
        {
            return timeScale;
        }
        set
        {
            timeScale = value;
        }
    }

    public int DamageGoal
    {
        get
        {
            return damageGoal;
        }
        set
        {
            damageGoal = value;
        }
    }

    public List<EnemyData.DamageFilter> DamageFilters 
    {
        get; set;
    }

    public float ExtraCd
    {
        get
        {
            return extraCd;
        }
        set
        {
            extraCd = value;
        }
    }

    public float ExtraCdPercent
    {
        get
        {
            return extraCdPercent;
        }
        set
        {
            extraCdPercent = value;
        }
    }

    public float ExtraHpPercent
    {
        get
        {
            return extraHpPercent;
        }
        set
        {
            extraHpPercent = value;
        }
    }

    public float ExtraAtkPercent
    {
        get
        {
            return extraAtkPercent;
        }
        set
        {
            extraAtkPercent = value;
        }
    }
}

public class EnemyNeverDie : EnemyData
{
    /// <summary>
    /// Passes the list and time scale to the base class unchanged.
    /// </summary>
    public EnemyNeverDie(List<Enemy> enemies, float timeScale) : base(enemies, timeScale){}

    public override bool IsDeath
    {
        get
        {
            // Always false, whatever damage is taken.
            return false;
        }
    }
}
