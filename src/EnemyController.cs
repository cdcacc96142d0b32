using System.Collections.Generic;
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

/// <summary>
/// Runs the current enemy's attack cooldown in game time and makes the enemy hit the band when it
/// runs out; skills may slow or stop the countdown, shorten it or add a random delay.
/// </summary>
public class EnemyController : Singleton<EnemyController>, IEventListener
{
    /// <summary>
    /// Cleared when the enemy's skill is silenced for its next attack.
    /// </summary>
    public bool canUseSkill = true;

    /// <summary>
    /// Set by a player skill: the enemy attacks without its skill until the band is hit.
    /// </summary>
    public bool playerUnActiveSkill;

    private GameContext gameContext;
    private bool started;
    private float elapsed;
    private float randomRange;
    private float transientTimeScale = 1f;
    private float transientTimeScaleLeft;
    private float transientReducePercent;
    private float transientReduceLeft;
    private int skillIndex;

    private void Awake()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.GameOver);
    }

    public bool HandleEvent(IEvent evt)
    {
        switch (EnumHelper.Parse<Events>(evt.GetName()))
        {
            case Events.Data_Initialized:
                gameContext = evt.GetData() as GameContext;
                EventManager.instance.QueueEvent(new BaseEvent(Events.EnemyController_Initialized, this));
                break;
            case Events.GameStart:
                started = true;
                EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_Enter_Waiting_EnterState, this));
                break;
            case Events.Enemy_Death:
                // The next enemy starts with a full cooldown and its first skill.
                started = false;
                elapsed = 0f;
                skillIndex = 0;
                break;
            case Events.GameOver:
                started = false;
                break;
        }
        return false;
    }

    /// <summary>
    /// The current cooldown: the enemy's, cut by the transient reduce percent, plus the random
    /// range.
    /// </summary>
    private float TotalCoolDown
    {
        get { return gameContext.EnemyData.Cooldown * (1f - transientReducePercent) + randomRange; }
    }

    /// <summary>
    /// Seconds left until the next attack.
    /// </summary>
    public float CoolDown
    {
        get { return gameContext == null ? 0f : Mathf.Max(0f, TotalCoolDown - elapsed); }
    }

    public float CoolDownPercent
    {
        get { return gameContext == null || TotalCoolDown <= 0f ? 0f : CoolDown / TotalCoolDown; }
    }

    /// <summary>
    /// Seconds added to the cooldowns from now on; 0 removes the delay.
    /// </summary>
    public void SetRandomRange(float range)
    {
        randomRange = range;
    }

    /// <summary>
    /// Runs the countdown at scale (0 stops it) for duration seconds of game time.
    /// </summary>
    public void SetTransientTimeScale(float scale, float duration)
    {
        transientTimeScale = scale;
        transientTimeScaleLeft = duration;
    }

    public void ClearTransientTimeScale()
    {
        transientTimeScale = 1f;
        transientTimeScaleLeft = 0f;
    }

    /// <summary>
    /// Cuts the cooldown by percent (0.3 is 30 %) for duration seconds of game time.
    /// </summary>
    public void SetTransientReduceCooldown(float percent, float duration)
    {
        transientReducePercent = percent;
        transientReduceLeft = duration;
    }

    public void ClearTransientReduceCooldown()
    {
        transientReducePercent = 0f;
        transientReduceLeft = 0f;
    }

    private void Update()
    {
        if (!started || gameContext == null)
        {
            return;
        }
        EnemyData enemyData = gameContext.EnemyData;
        if (!enemyData.IsReady || enemyData.IsDeath || enemyData.IsFlee || gameContext.PlayerData.IsDeath)
        {
            return;
        }

        float deltaTime = TimeManager.deltaTime;
        if (transientTimeScaleLeft > 0f && (transientTimeScaleLeft -= deltaTime) <= 0f)
        {
            ClearTransientTimeScale();
        }
        if (transientReduceLeft > 0f && (transientReduceLeft -= deltaTime) <= 0f)
        {
            ClearTransientReduceCooldown();
        }

        elapsed += deltaTime * enemyData.TimeScale * transientTimeScale;
        if (CoolDown <= 0f)
        {
            Attack(true);
            elapsed = 0f;
            EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_Enter_Waiting_EnterState, this));
        }
    }

    /// <summary>
    /// One attack with the enemy's attack; with useSkill its active skills take turns, unless the
    /// skill is silenced.
    /// </summary>
    public void Attack(bool useSkill)
    {
        if (gameContext == null || !gameContext.EnemyData.IsReady)
        {
            return;
        }
        EnemySkill skill = null;
        if (useSkill && canUseSkill && !playerUnActiveSkill)
        {
            List<EnemyBehaviour> skills = gameContext.EnemyData.Enemy.ActiveSkillBehaviours;
            if (skills.Count > 0)
            {
                skill = skills[skillIndex % skills.Count].Skill;
                skillIndex++;
            }
        }
        Attack(gameContext.EnemyData.Atk, skill);
    }

    /// <summary>
    /// Hits the band for atk raised by the enemy's ExtraAtkPercent (rounded up), in the enemy's
    /// genre, after running skill when one is given.
    /// </summary>
    public void Attack(int atk, EnemySkill skill)
    {
        if (gameContext == null)
        {
            return;
        }
        EnemyData enemyData = gameContext.EnemyData;
        if (!enemyData.IsReady || enemyData.IsDeath || gameContext.PlayerData.IsDeath)
        {
            return;
        }

        EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_Attacked, enemyData.Enemy));
        if (skill != null)
        {
            if (skill.AttackEffectName != null)
            {
                EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_Special_Attack_Effect_Started, skill));
            }
            skill.Execute();
        }
        int value = atk + Mathf.CeilToInt(atk * enemyData.ExtraAtkPercent);
        gameContext.PlayerData.TakeDamage(new Damage(value, enemyData.Enemy.Genre, false, 1, enemyData.DirectAttack));
    }
}
