using System;
using System.Collections.Generic;
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

/// <summary>
/// The enemies of a battle, fought one after another, with the current one's HP, attack and
/// cooldown. Built by an EnemyDataBuilder; Next makes the first enemy current.
/// </summary>
[SerializeAll]
public class EnemyData
{
    /// <summary>
    /// Changes a damage by ref; prediction is set when the damage is only being previewed.
    /// </summary>
    public delegate void DamageFilter(ref Damage damage, bool prediction);

    private List<Enemy> enemies;
    private float timeScale;
    private int currentIndex = -1;
    private int hp;
    private int atk;
    private bool directAttack;
    private bool isFlee;
    private float extraAtkPercent;
    private float extraCd;
    private float extraCdPercent;
    private float extraHpPercent;

    /// <summary>
    /// Run on every damage that is not direct, before the SpecialDamageFilters.
    /// </summary>
    [field: DoNotSerialize] public event DamageFilter DamageFilters;
    /// <summary>
    /// The enemy's own rules (such as which stones may hurt it), run last.
    /// </summary>
    [field: DoNotSerialize] public event DamageFilter SpecialDamageFilters;
    [field: DoNotSerialize] public event Action<Enemy> OnNextEnemyListeners;

    protected EnemyData()
    {
    }

    public EnemyData(List<Enemy> enemies, float timeScale)
    {
        this.enemies = enemies;
        this.timeScale = timeScale;
    }

    #region enemies
    /// <summary>
    /// The current enemy, or null before the first Next.
    /// </summary>
    public Enemy Enemy
    {
        get { return IsReady ? enemies[currentIndex] : null; }
    }

    public int CurrentIndex
    {
        get { return currentIndex; }
    }

    /// <summary>
    /// One-based position of the current enemy; it equals EnemiesCount at the last one.
    /// </summary>
    public int Sequence
    {
        get { return currentIndex + 1; }
    }

    public int EnemiesCount
    {
        get { return enemies.Count; }
    }

    public bool HasNext()
    {
        return currentIndex + 1 < enemies.Count;
    }

    /// <summary>
    /// Makes the next enemy current, at full HP with its attack behaviour's attack.
    /// </summary>
    public void Next()
    {
        currentIndex++;
        hp = MaxHp;
        atk = AttackBehaviour.Atk;
        isFlee = false;
        if (OnNextEnemyListeners != null)
        {
            OnNextEnemyListeners(Enemy);
        }
    }

    public bool IsReady
    {
        get { return enemies != null && currentIndex >= 0 && currentIndex < enemies.Count; }
    }

    public bool IsBoss
    {
        get { return IsReady && Enemy.IsBoss; }
    }

    public bool HasBoss
    {
        get { return enemies.Exists(enemy => enemy.IsBoss); }
    }

    public bool IsWorldBoss
    {
        get { return enemies.Exists(enemy => enemy is WorldBossPhantomKey); }
    }

    public bool IsFlee
    {
        get { return isFlee; }
    }

    public void EnemyFlee()
    {
        isFlee = true;
    }

    public void ResetEnemyFlee()
    {
        isFlee = false;
    }

    /// <summary>
    /// The behaviour the enemy attacks with: its first active skill's, else the main one.
    /// </summary>
    private EnemyBehaviour AttackBehaviour
    {
        get
        {
            List<EnemyBehaviour> skills = Enemy.ActiveSkillBehaviours;
            return skills.Count > 0 ? skills[0] : Enemy.MainBehaviour;
        }
    }
    #endregion

    #region stats
    public int Hp
    {
        get { return hp; }
    }

    public int getHp()
    {
        return hp;
    }

    /// <summary>
    /// The enemy's HP raised by ExtraHpPercent (floored), at most int.MaxValue.
    /// </summary>
    public int MaxHp
    {
        get
        {
            if (!IsReady)
            {
                return 0;
            }
            long baseHp = Enemy.Hp;
            return (int)Math.Min(int.MaxValue, baseHp + (long)Math.Floor(baseHp * (double)extraHpPercent));
        }
    }

    public int getMaxHp()
    {
        return MaxHp;
    }

    public float HpPercent
    {
        get { return MaxHp > 0 ? (float)hp / MaxHp : 0f; }
    }

    public virtual bool IsDeath
    {
        get { return IsReady && hp <= 0; }
    }

    /// <summary>
    /// The attack of one hit before ExtraAtkPercent; skills may change it for the current enemy.
    /// </summary>
    public int Atk
    {
        get { return atk; }
        set { atk = value; }
    }

    /// <summary>
    /// While set, the enemy's hits are direct damage, which the player's defence does not cut.
    /// </summary>
    public bool DirectAttack
    {
        get { return directAttack; }
        set { directAttack = value; }
    }

    public float ExtraAtkPercent
    {
        get { return extraAtkPercent; }
        set { extraAtkPercent = value; }
    }

    /// <summary>
    /// Seconds added to every cooldown.
    /// </summary>
    public float ExtraCd
    {
        get { return extraCd; }
        set { extraCd = value; }
    }

    public float ExtraCdPercent
    {
        get { return extraCdPercent; }
        set { extraCdPercent = value; }
    }

    public float ExtraHpPercent
    {
        get { return extraHpPercent; }
        set { extraHpPercent = value; }
    }

    /// <summary>
    /// How fast the enemy's cooldown runs, 1 being normal.
    /// </summary>
    public float TimeScale
    {
        get { return timeScale; }
    }

    /// <summary>
    /// Seconds between attacks: the attack behaviour's cooldown raised by ExtraCdPercent, plus
    /// ExtraCd.
    /// </summary>
    public float Cooldown
    {
        get
        {
            if (!IsReady)
            {
                return 0f;
            }
            float cd = AttackBehaviour.Cd;
            return cd + cd * extraCdPercent + extraCd;
        }
    }
    #endregion

    #region damage
    /// <summary>
    /// The genre rule that the damage's genre wins against the current enemy's genre, if any.
    /// </summary>
    private GenreConfiguration FindWinningGenre(Damage damage)
    {
        if (!IsReady || !Singleton<DataInitializer>.InstanceExists || DataInitializer.Instance.genreConfigurations == null)
        {
            return null;
        }
        foreach (GenreConfiguration configuration in DataInitializer.Instance.genreConfigurations)
        {
            if (configuration.WinnerGenre == damage.Genre && configuration.LoserGenre == Enemy.Genre && damage.Genre != Genre.None)
            {
                return configuration;
            }
        }
        return null;
    }

    /// <summary>
    /// 1 when the damage's genre wins against the enemy's, else 0 (the damage label's colour).
    /// </summary>
    public int CheckGenreStatus(Damage damage)
    {
        return FindWinningGenre(damage) != null ? 1 : 0;
    }

    /// <summary>
    /// Applies the genre scale (floored) and the filters, neither for direct damage, then takes
    /// the damage from HP and returns what was taken. A dead enemy takes nothing.
    /// </summary>
    public Damage TakeDamage(Damage damage)
    {
        if (!IsReady || IsDeath)
        {
            return new Damage(0, damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
        }
        if (!damage.DirectDamage)
        {
            GenreConfiguration genre = FindWinningGenre(damage);
            if (genre != null)
            {
                damage = new Damage(Mathf.FloorToInt(damage.Value * (float)genre.DamageScale), damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
            }
            if (DamageFilters != null)
            {
                DamageFilters(ref damage, false);
            }
            if (SpecialDamageFilters != null)
            {
                SpecialDamageFilters(ref damage, false);
            }
        }
        hp = Mathf.Max(0, hp - damage.Value);

        EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_TakeDamage, damage));
        if (IsDeath)
        {
            EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_Death, damage));
        }
        return damage;
    }

    public void Cure(int cure)
    {
        if (!IsReady || IsDeath)
        {
            return;
        }
        hp = Mathf.Min(MaxHp, hp + cure);
        EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_Cure, cure));
    }
    #endregion
}
