/*
 * Passive enemy skill that drains a fixed share of the player's max HP once per second of game
 * time and shows an aura while it runs. Execute builds a DamagePerSecondState, subscribes it to
 * start, death and silence events and stores it under STATE_KEY plus the enemy id. On GameStart
 * for its enemy, the state starts a coroutine on the EventManager and fetches the aura. The
 * coroutine ticks until the enemy dies or flees or the game ends, and silence pauses its timer and
 * hides the aura. The logo lives in a static field that both the constructor and Deserialized
 * write.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class DamagePerSecond : BaseEnemyPassvieSkill
{
    /// <summary>
    /// Static, so every DamagePerSecond shares it; the last constructor or deserialized state to
    /// set it decides the logo all of them report.
    /// </summary>
    internal static string SKILLLOGO = "Trailer";
    public const string STATE_KEY = "DamagePerSecond";
    private float percent;
    /// <summary>
    /// Fallback effect, kept when the context gives no effectName or an empty one.
    /// </summary>
    private string effectName = "Triller_Fx";

    protected DamagePerSecond() { }

    public DamagePerSecond(int id, string name, string description, SkillContext context) : base(id, name, description)
    {
        // A missing percent is only logged; the skill is still built.
        if (!context.TryGet("percent", out percent))
        {
            SkillContext.LogParameterMissing("percent");
        }

        string tempEffectName;
        if (context.TryGet("effectName", out tempEffectName) && (!string.IsNullOrEmpty(tempEffectName)))
        {
            effectName = tempEffectName;
        }

        string tempSkillLogo;
        if (context.TryGet("skillLogo", out tempSkillLogo) && (!string.IsNullOrEmpty(tempSkillLogo)))
        {
            SKILLLOGO = tempSkillLogo;
        }
        bool immuneToSilent;
        if (context.TryGet("immuneToSilent", out immuneToSilent))
        {
            ImmuneToSilent = immuneToSilent;
        }
    }

    public override String SkillLogo { get { return SKILLLOGO; }}

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {        
        DamagePerSecondState state = new DamagePerSecondState(percent, ImmuneToSilent, Enemy.Id, effectName, SKILLLOGO);
        EventManager.instance.AddListener(state, Events.GameStart);
		EventManager.instance.AddListener(state, Events.Enemy_Death);
		EventManager.instance.AddListener(state, Events.SilencePassiveSkillActive);
		EventManager.instance.AddListener(state, Events.SilencePassiveSkillInActive);
		gameContext.SetValue(STATE_KEY + this.Enemy.Id, state);
    }
}

[SerializeAll]
public class DamagePerSecondState : IDeserialized, IEventListener
{
    bool immuneToSilent;
	bool isSkillSilence;
	float percent;
    int enemyId;
    string effectName;
    /// <summary>
    /// Set on death so the coroutine's loop ends on its next check.
    /// </summary>
    bool isEnemyDeath;
    string skillLogo;
    [DoNotSerialize]
    GameObject auraEffect;
    protected DamagePerSecondState() { }

    public DamagePerSecondState(float percent, bool immuneSilent, int enemyId, string effectName, string skillLogo)
    {
        this.percent = percent;
        this.immuneToSilent = immuneSilent;
        this.enemyId = enemyId;
        this.effectName = effectName;
        this.skillLogo = skillLogo;
        this.isEnemyDeath = false;
    }

    public static GameObject CreateAuraEffect(string effectName)
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(effectName));
        return go;
    }

    /// <summary>
    /// Adds TimeManager.deltaTime each frame and deals damage whenever the total reaches 1, then
    /// resets it to 0, dropping any overshoot, e.g. MaxHp 333 at percent 0.05 gives
    /// RoundToInt(16.65) = 17 per tick.
    /// </summary>
    IEnumerator DamagePerSecondLogic()
    {
        float timer = 0;
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        PlayerData playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
        GameController gameController = GameController.Instance;
        while (!isEnemyDeath && !enemyData.IsFlee && !gameController.currentState.Equals(GameController.State.GameOver))
        {
            // While silenced the timer is frozen, not reset, so time already counted carries over
            // when silence ends.
            if(!isSkillSilence)
            {
                timer += TimeManager.deltaTime;
                if (timer >= 1)
                {
                    timer = 0;
                    int damage = Mathf.RoundToInt(playerData.MaxHp * percent);
                    playerData.TakeDamage(damage);
                }
            }
            // Yields one frame per pass; the loop ends when the enemy dies or flees or the game
            // reaches GameOver.
            yield return null;
        }
        // Hides the aura whichever of the three conditions ends the loop.
        if (auraEffect != null)
        {
            auraEffect.SetActive(false);
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        var eventName = EnumHelper.Parse<Events>(evt.GetName());
        GameContext context = Singleton<DataInitializer>.Instance.GameContext;
        switch (eventName)
        {
            case Events.GameStart:
                if (enemyId == context.EnemyData.Enemy.Id)
                {
                    // StartCoroutine runs the loop up to its first yield right away; the aura is
                    // fetched next, and a silence flag restored from a save hides it at once.
                    EventManager.instance.StartCoroutine(DamagePerSecondLogic());
                    auraEffect = CreateAuraEffect(effectName);
                    if (isSkillSilence)
                    {
                        auraEffect.SetActive(false);
                    }
                }
                break;
            case Events.Enemy_Death:
                if (enemyId == context.EnemyData.Enemy.Id)
                {
                    // The flag stops the coroutine's loop; then listeners are dropped, the aura
                    // hidden and the state removed from the context.
                    isEnemyDeath = true;
                    EventManager.instance.DetachListener(this, Events.GameStart);
					EventManager.instance.DetachListener(this, Events.Enemy_Death);
					EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
					EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
					auraEffect.SetActive(false);
					Singleton<DataInitializer>.Instance.GameContext.Remove(DamagePerSecond.STATE_KEY + enemyId);
				}
                break;

            case Events.SilencePassiveSkillActive:
				if (!immuneToSilent)
				{
					isSkillSilence = true;
					// The aura may not exist yet if silence arrives before GameStart, hence the
					// null check.
					if (auraEffect != null)
					{
						auraEffect.SetActive(false);
					}
				}
				break;
			case Events.SilencePassiveSkillInActive:
				if (!immuneToSilent)
				{
					isSkillSilence = false;
					if (auraEffect != null)
					{
						auraEffect.SetActive(true);
					}
				}
				break;
		}
        return false;
    }

    public void Deserialized()
    {
        // Restores the static logo from the saved state and re-registers the same four events
        // Execute subscribed to.
        DamagePerSecond.SKILLLOGO = skillLogo;
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
    }
}
