/*
 * A passive enemy skill that shortens the combo timeout by second while its enemy is on the board,
 * and gives the time back when that enemy dies. Execute builds a RushHourState, subscribes it to
 * five game events and stores it in the game context under STATE_KEY plus the enemy id. From then
 * on the state does everything through HandleEvent. It keeps the first combo timeout it saw so
 * that silencing can restore it, and it shows a top and a bottom effect once the enemy's appear
 * animation ends. When its enemy dies it hides the effects, unsubscribes and removes its own
 * context entry.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class RushHour : BaseEnemyPassvieSkill
{	
	public const string EFFECT_PREFAB_TOP = "Rush_Hour_top";

	public const string EFFECT_PREFAB_BOTTOM = "Rush_Hour_under";

	public const string STATE_KEY = "RushHour";

    /// <summary>
    /// Seconds taken off the combo timeout. If the context has no "second", the constructor only
    /// logs and the value stays zero.
    /// </summary>
    private float second;
	
	protected RushHour ()
	{
	}
	
	public RushHour (int id, string name, string description, SkillContext context) : base (id, name, description)
	{
		if (! context.TryGet ("second", out second)) {
			SkillContext.LogParameterMissing ("second");
		}
		// immuneToSilent is optional; when it is absent, ImmuneToSilent keeps the base class's
		// value.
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
            return "Rush_Hour";
        }
    }
	
	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
        // The state copies the enemy id, second and ImmuneToSilent at this point, so later changes
        // to this skill do not reach it.
        RushHourState rush = new RushHourState(Enemy.Id, second, ImmuneToSilent);
        EventManager.instance.AddListener(rush, Events.GameStart);
        EventManager.instance.AddListener(rush, Events.Enemy_Death);
        EventManager.instance.AddListener(rush, Events.Enemy_Appear_Animation_Finished);
        EventManager.instance.AddListener(rush, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(rush, Events.SilencePassiveSkillInActive);

        // For enemy 7 the key is "RushHour7". HandleEvent removes the same key built from a string
        // literal on death, so the two must change together.
        gameContext.SetValue(STATE_KEY + Enemy.Id.ToString(), rush);
	}

    internal static GameObject CreateTopEffect()
    {
        // Both effects come from the resource pool. HandleEvent keeps the returned objects and
        // hides them with SetActive(false).
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB_TOP));
		return go;
    }

    internal static GameObject CreateBottomEffect()
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB_BOTTOM));
		// The bottom effect gets a fixed local offset; the top effect is not repositioned here.
		go.transform.localPosition = new Vector2(-0.27f, -0.93f);
        return go;
    }
}

[SerializeAll]
class RushHourState : IDeserialized, IEventListener {
    private float second;
    private int enemyId;
    /// <summary>
    /// Effects are not saved. After a load they stay null until the next
    /// Enemy_Appear_Animation_Finished for this enemy.
    /// </summary>
    [DoNotSerialize]
    internal GameObject topEffect;
    [DoNotSerialize]
    internal GameObject bottomEffect;
	/// <summary>
	/// firstTimeSkill and tempComboTime record the combo timeout seen at the first GameStart; later
	/// GameStarts and the silence toggles all work from that base value.
	/// </summary>
	private bool firstTimeSkill = true;
    private bool isSkillSilence;
    private float tempComboTime;
    private bool immuneToSilent;

    protected RushHourState() {

    }

    internal RushHourState(int enemyId, float second, bool immuneToSilent) {
        this.enemyId = enemyId;
        this.second = second;
        this.immuneToSilent = immuneToSilent;
    }

    /// <summary>
    /// Subscribes to the same five events Execute does, so a restored state receives them again.
    /// </summary>
    public void Deserialized() {
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
    }

    public bool HandleEvent(IEvent evt) {
        Events eventType = EnumHelper.Parse<Events>(evt.GetName());
        switch (eventType) {
            case Events.Enemy_Death:
                GameContext gameContext = DataInitializer.Instance.GameContext;
                if (gameContext.EnemyData.Enemy.Id == enemyId) {
					if (!isSkillSilence) {
						// Death adds second to the current timeout, not to tempComboTime. With
						// base 5 and second 2 it goes from 3 back to 5. While silenced, the
						// timeout already sits at the base, so nothing is added.
						gameContext.GameData.setComboTimeOut(gameContext.GameData.ComboTimeout + second);
					}
                    // The effects exist only after Enemy_Appear_Animation_Finished for this enemy,
                    // so a death before that finds null fields.
                    if (topEffect != null) topEffect.SetActive(false);
                    if (bottomEffect != null) bottomEffect.SetActive(false);
                    // Detaching all five events ends this state. The context key removed below
                    // matches the one Execute set.
                    EventManager.instance.DetachListener(this, Events.GameStart);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.Enemy_Appear_Animation_Finished);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
					DataInitializer.Instance.GameContext.Remove("RushHour"+enemyId);
                }
                break;
            case Events.Enemy_Appear_Animation_Finished:
                gameContext = DataInitializer.Instance.GameContext;
                if (gameContext.EnemyData.Enemy.Id == enemyId) {
                    // New effects are fetched on every appear-animation event for this enemy.
                    // While silenced they are hidden at once, so lifting silence can show them.
                    topEffect = RushHour.CreateTopEffect();
                    bottomEffect = RushHour.CreateBottomEffect();
                    if (isSkillSilence) {
                        topEffect.SetActive(false);
                        bottomEffect.SetActive(false);
                    }
                }
                break;
			case Events.GameStart:
				if(firstTimeSkill)
				{
					firstTimeSkill = false;
					gameContext = DataInitializer.Instance.GameContext;
                    // Only the first GameStart samples the timeout, and later GameStarts reuse it
                    // so the cut is not stacked. With base 5 and second 2, every GameStart for
                    // this enemy sets 3.
                    tempComboTime = gameContext.GameData.ComboTimeout;
				}
                gameContext = DataInitializer.Instance.GameContext;
				if(!isSkillSilence && gameContext.EnemyData.Enemy.Id == enemyId)
				{
					gameContext.GameData.setComboTimeOut(tempComboTime - second);
				}
				break;
            case Events.SilencePassiveSkillActive:
                // Silence restores the base timeout and hides the effects; an immune state ignores
                // both toggles.
                if (!immuneToSilent) {
                    isSkillSilence = true;
                    gameContext = DataInitializer.Instance.GameContext;
                    if (gameContext.EnemyData.Enemy.Id == enemyId) {
                        gameContext.GameData.setComboTimeOut(tempComboTime);
                        if (topEffect != null) topEffect.SetActive(false);
                        if (bottomEffect != null) bottomEffect.SetActive(false);
                    }
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (!immuneToSilent) {
                    isSkillSilence = false;
                    gameContext = DataInitializer.Instance.GameContext;
                    if (gameContext.EnemyData.Enemy.Id == enemyId) {
                        // Lifting silence applies the shortened timeout again and shows any
                        // effects that exist.
                        gameContext.GameData.setComboTimeOut(tempComboTime - second);
                        if (topEffect != null) topEffect.SetActive(true);
                        if (bottomEffect != null) bottomEffect.SetActive(true);
                    }
                }
                break;
        }
        return false;
    }
}
