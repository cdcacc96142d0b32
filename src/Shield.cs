/*
 * A passive enemy skill that removes a share of each hit's damage to its enemy and plays a shield
 * effect on those hits. Execute creates a ShieldState, which waits for Data_Initialized to receive
 * the GameContext. It then hooks DamageFilter into the enemy's damage filters and subscribes to
 * damage, silence and death events. DamageFilter changes the damage value, while the
 * Enemy_TakeDamage handler only plays visuals, and both test the same conditions. Each Shield
 * takes a number from a static counter so its state gets its own context key, and the state
 * removes that key when the enemy dies.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class Shield : BaseEnemyPassvieSkill
{
	public const string STATE_KEY = "Shield";
	
	public const string EFFECT_PERFAB = "Cuica_Shield";
	
	/// <summary>
	/// Shared by all Shield instances. Each constructor increments it and copies the result into
	/// sequence, so the first Shield gets 1 and the second gets 2.
	/// </summary>
	private static int generateSequence = 0;
    /// <summary>
    /// This field is static, so a skillLogo read by any Shield constructor, or restored by any
    /// ShieldState's Deserialized, changes SkillLogo for every Shield.
    /// </summary>
    internal static string SKILLLOGO = "Shield";

    private float percent;
    private bool blockCritical;
	private int sequence = 0;
    public string effectName = EFFECT_PERFAB;
	
	protected Shield ()
	{
	}
	
	public Shield (int id, string name, string description, SkillContext context) : base (id, name, description)
	{
		sequence = generateSequence = generateSequence + 1;

        // A missing "percent" is only logged and percent stays zero.
        if (!context.TryGet("percent", out percent)) {
			SkillContext.LogParameterMissing ("percent");
		}

        string effectName;
        if (context.TryGet("effectName", out effectName)) {
            this.effectName = effectName;
        }

        // blockCritical is optional and stays false when absent, so critical hits pass through
        // unreduced by default.
        context.TryGet("blockCritical", out blockCritical);

        bool immuneToSilent;
        if (context.TryGet("immuneToSilent", out immuneToSilent)) {
            ImmuneToSilent = immuneToSilent;
        }

        string skillLogo;
        // A null or empty skillLogo is ignored, and the static logo keeps its current value.
        if (context.TryGet<string>("skillLogo", out skillLogo)) {
            if (!string.IsNullOrEmpty(skillLogo)) {
                SKILLLOGO = skillLogo;
            }   
        }
	}
	
	public override string SkillLogo {
		get {
            return SKILLLOGO;
		}
	}
	
	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
        // The current SKILLLOGO is copied into the state so that Deserialized can put it back
        // after a load.
        ShieldState shield = new ShieldState(percent, Enemy.Id, effectName, blockCritical, ImmuneToSilent, SKILLLOGO);
        // Only Data_Initialized is subscribed here; the state adds its other listeners itself once
        // it has the GameContext.
        EventManager.instance.AddListener(shield, Events.Data_Initialized);
		
		// Stored under STATE_KEY plus the sequence number, and the death handler in ShieldState
		// removes the same key.
		shield.stateKey = Shield.STATE_KEY + sequence;
		gameContext.SetValue (shield.stateKey, shield);
	}
}

[SerializeAll]
partial class ShieldState : IDeserialized, IEventListener {

    private float percent;
    private int enemyId;
    private string effectName;
    private bool blockCritical;
    private bool isSkillSilence;
    private bool immuneToSilent;
    private string skillLogo;
    /// <summary>
    /// Defaults to the bare STATE_KEY. Execute overwrites it with the numbered key before storing
    /// the state.
    /// </summary>
    internal string stateKey = Shield.STATE_KEY;
    /// <summary>
    /// The context, effect and particle system are not saved. gameContext is set again by the next
    /// Data_Initialized, which Deserialized subscribes to.
    /// </summary>
    [DoNotSerialize]
    private GameContext gameContext;
    [DoNotSerialize]
    private GameObject shieldEffect;
    [DoNotSerialize]
    private ParticleSystem particleSystem;

	protected ShieldState()
	{
        
	}
	
    internal ShieldState(float percent, int enemyId, string effectName, bool blockCritical, bool immuneToSilent, string skillLogo) {
        this.percent = percent;
        this.enemyId = enemyId;
        this.effectName = effectName;
        this.blockCritical = blockCritical;
        this.immuneToSilent = immuneToSilent;
        this.skillLogo = skillLogo;
	}
	
	public bool HandleEvent (IEvent evt)
    {
		Events eventType = EnumHelper.Parse<Events> (evt.GetName ());
		switch (eventType) {
			case Events.Data_Initialized:
                // The event's data is taken as the GameContext. DamageFilter and the other
                // handlers read this field, so they rely on this event arriving first.
                this.gameContext = evt.GetData() as GameContext;
				this.gameContext.EnemyData.DamageFilters += this.DamageFilter;
                EventManager.instance.AddListener(this, Events.Enemy_TakeDamage);
                EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
                EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
                EventManager.instance.AddListener(this, Events.Enemy_Death);
				break;
            case Events.Enemy_TakeDamage:
                if (!isSkillSilence) {
                    EnemyData enemyData = gameContext.EnemyData;
                    Damage damage = (Damage)evt.GetData();
                    // The visual test matches DamageFilter: not silenced, enemy ready, same enemy
                    // id, and the hit is not critical unless blockCritical is set.
                    if (enemyData.IsReady && enemyData.Enemy.Id == enemyId) {
                        if (blockCritical) {
                            // An effect is reused while it is still active. Once it has been
                            // deactivated, a new one is fetched from the pool at the enemy's 3D
                            // position.
                            if (shieldEffect == null || (!shieldEffect.activeSelf)) {
                                shieldEffect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(effectName), EnemyGraphic.Instance.Position3d);
                                particleSystem = shieldEffect.particleSystem;
                            }    
                            // Clear then Play restarts the particles on each hit. The sound plays
                            // only when the particle system has an AudioSource.
                            particleSystem.Clear();
                            particleSystem.Play();
                            if (particleSystem.audio != null) {
                                particleSystem.audio.Play();
                            }
                        } else if (!damage.IsCritical) {
                            if (shieldEffect == null || (!shieldEffect.activeSelf)) {
                                shieldEffect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(effectName), EnemyGraphic.Instance.Position3d);
                                particleSystem = shieldEffect.particleSystem;
                            }
                            particleSystem.Clear();
                            particleSystem.Play();
                            if (particleSystem.audio != null) {
                                particleSystem.audio.Play();
                            }  
                        }
                    }
                }
                break;
            case Events.SilencePassiveSkillActive:
                if (!immuneToSilent) {
                    isSkillSilence = true;
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (!immuneToSilent) {
                    isSkillSilence = false;
                }
                break;
            case Events.Enemy_Death:
                // Detaches all five events and removes the numbered key, so a Shield on another
                // enemy keeps its own entry.
                if (this.gameContext.EnemyData.Enemy.Id == this.enemyId) {
                    EventManager.instance.DetachListener(this, Events.Data_Initialized);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
                    EventManager.instance.DetachListener(this, Events.Enemy_TakeDamage);
                    DataInitializer.Instance.GameContext.Remove(this.stateKey);
                }
                
				break;
        }

        return false;
	}
     
    public void Deserialized() {
        // Restores the static logo from the saved copy, then waits for Data_Initialized to attach
        // everything else.
        Shield.SKILLLOGO = this.skillLogo;
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    /// <summary>
    /// Cuts this enemy's damage by percent (rounded up) while the shield is not silenced; critical
    /// hits pass unless blockCritical is set.
    /// </summary>
    private void DamageFilter(ref Damage damage, bool prediction) {
        EnemyData enemyData = gameContext.EnemyData;
        if (!isSkillSilence && enemyData.IsReady && enemyData.Enemy.Id == enemyId && (blockCritical || !damage.IsCritical)) {
            // The cut is rounded up: a value of 10 with percent 0.25 loses ceil(2.5) = 3, leaving
            // 7. All other damage fields are copied into the new Damage unchanged.
            damage = new Damage(damage.Value - Mathf.CeilToInt(percent * damage.Value), damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
        }
    }
}
