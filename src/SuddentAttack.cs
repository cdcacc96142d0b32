/*
 * A passive enemy skill that makes its enemy attack once, at the first GameStart where it is the
 * current enemy and not silenced. Execute subscribes a SuddentAttackState to GameStart, death and
 * silence events and stores it under STATE_KEY plus the enemy id. The state sets didAttack before
 * attacking, so later GameStarts do nothing. On its enemy's death it unsubscribes and removes that
 * key.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class SuddentAttack : BaseEnemyPassvieSkill
{	
	public const string STATE_KEY = "SuddentAttack";

	protected SuddentAttack ()
	{
	}
	
	public SuddentAttack (int id, string name, string description, SkillContext context) : base (id, name, description)
	{
		// any context configuration
		bool immuneToSilent;
		if(context.TryGet("immuneToSilent", out immuneToSilent))
		{
			ImmuneToSilent = immuneToSilent;
		}
	}

    public override string SkillLogo
    {
        get 
        {
            return "Surprise";
        }
    }

	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		SuddentAttackState attack = new SuddentAttackState(Enemy.Id, ImmuneToSilent);
        EventManager.instance.AddListener(attack, Events.GameStart);
        EventManager.instance.AddListener(attack, Events.Enemy_Death);
        EventManager.instance.AddListener(attack, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(attack, Events.SilencePassiveSkillInActive);
		
		// For enemy 4 the key is "SuddentAttack4", the same string the death handler removes.
		gameContext.SetValue (SuddentAttack.STATE_KEY + Enemy.Id, attack);
	}
}

[SerializeAll]
public class SuddentAttackState : IDeserialized, IEventListener
{		
	private int enemyId;
	/// <summary>
	/// Saved with the state, so a restored game does not attack a second time.
	/// </summary>
	private bool didAttack;
    private bool isSkillSilence;
    private bool immuneToSilent;
	
	protected SuddentAttackState()
	{
	}
	
	public SuddentAttackState(int enemyId, bool immuneToSilent)
	{
		this.enemyId = enemyId;
		this.didAttack = false;
        this.immuneToSilent = immuneToSilent;
	}

    public bool HandleEvent(IEvent evt) {
        Events eventType = EnumHelper.Parse<Events>(evt.GetName());
        // The context is read once, up front, for every event, including the silence toggles that
        // do not use it.
        GameContext gameContext = DataInitializer.Instance.GameContext;
        switch (eventType) {
            case Events.GameStart:
                if (gameContext.EnemyData.Enemy.Id == this.enemyId) {
                    // A GameStart that arrives while silenced is skipped without setting
                    // didAttack, so the next unsilenced GameStart still attacks.
                    if (!didAttack && !isSkillSilence) {
                        didAttack = true;
                        EnemyController.Instance.Attack(false);
                    }
                }
                break;
            case Events.Enemy_Death:
                if (gameContext.EnemyData.Enemy.Id == enemyId) {
                    EventManager.instance.DetachListener(this, Events.GameStart);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
                    // "SuddentAttack" plus the id equals STATE_KEY plus the id stored by Execute.
                    DataInitializer.Instance.GameContext.Remove("SuddentAttack" + enemyId);
                }
                break;
            case Events.SilencePassiveSkillActive:
                // An immune state ignores both silence toggles, so isSkillSilence stays false.
                if (!immuneToSilent) {
                    isSkillSilence = true;
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (!immuneToSilent) {
                    isSkillSilence = false;
                }
                break;
        }
        return false;
    }

    public void Deserialized() {
        // Subscribes to the same four events Execute does, so a restored state keeps reacting.
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
    }
}
