/*
 * Provides a regeneration skill in two forms: GetAction builds a timed AutoRecAction keyed per
 * character and wrapped in the Auto_Recover effect, while Execute registers an AutoRecBuffAction
 * that heals for the whole stage.
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class AutoRecovery : BaseCharacterSkill, Buff, DurationSkill, PassiveSkill
{
	public const string EFFECT_PREFAB = "Auto_Recover";
	public const string STATE_KEY = "autoRecAction";

	private float percent;
	private float duration;
	private float perSeconds;

	protected AutoRecovery() {}

	public AutoRecovery (
		int id,
		string name, 
		string description,
		SkillContext context) : base (id, name, description)
	{
		if(!context.TryGet<float>("percent", out percent))
			SkillContext.LogParameterMissing("percent");
		if(!context.TryGet<float>("perSeconds", out perSeconds))
			SkillContext.LogParameterMissing("perSeconds");
		if(!context.TryGet<float>("duration", out duration))
			SkillContext.LogParameterMissing("duration");
	}

	#region DurationSkill implementation

	public float Duration {
		get {
			return duration;
		}
        set
        {
            duration = value;
        }
	}

	#endregion

	public override SkillCharacterAction GetAction ()
	{

		GameContext gameCtx = Singleton<DataInitializer>.Instance.GameContext;
		// Keying by character id means a new activation replaces only that character's running
		// regeneration.
		string stateKey = STATE_KEY + this.Character.Id;
		// The heal is rounded up and fixed now; e.g. 0.03 of MaxHp 1234 is 37.02, giving 38 per
		// tick.
		AutoRecAction action = new AutoRecAction(
									stateKey,
									Mathf.CeilToInt(this.percent * gameCtx.PlayerData.MaxHp),
									this.duration,
									this.perSeconds);
		// A freshly built action is not deserialized, so its event listeners are registered here.
		EventManager.instance.AddListener(action, Events.Enemy_Death);
		EventManager.instance.AddListener(action, Events.GameStart);
        return new EffectCharacterActionDecorator(action, EFFECT_PREFAB, this);
	}

	public void Execute(GameDataBuilder gameDataBuilder,PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		
		float curTime = Time.time;
		
		// Embedding Time.time gives calls made at different times distinct keys, so earlier buffs
		// are not overwritten.
		string actionKey = STATE_KEY + "PhantomkeyAutoRecoveryBuff" + curTime.ToString();

		AutoRecBuffAction  action = new AutoRecBuffAction(percent,perSeconds);
		EventManager.instance.AddListener(action, Events.GameStart);
		EventManager.instance.AddListener(action, Events.Enemy_Death);
		gameContext.SetValue(actionKey,action);
	}
}
