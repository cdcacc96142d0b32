/*
 * Implements an enemy passive that degrades the stone the player first touches and plays an effect
 * there when the degrade succeeds. PhantomTouch reads level and immuneToSilent from the skill
 * context. Execute creates a PhantomTouchState, subscribes it directly to touch, death and silence
 * events, and stores it in the GameContext. Deserialized subscribes all four events at once, with
 * no Data_Initialized step. Enemy_Death drops the subscriptions and removes the stored state.
 */
using UnityEngine;
[SerializeAll]
class PhantomTouchState : IDeserialized,IEventListener
{
	int enemyId ;
	/// <summary>
	/// Passed unchanged to DegradedSpecificStone; it comes from the skill's level parameter.
	/// </summary>
	int level;
	bool isSkillSilence;
	bool immuneToSilent;
	protected PhantomTouchState()
	{

	}

	internal PhantomTouchState(int enemyId,int level,bool immuneToSilent)
	{
		this.enemyId = enemyId;
		this.level = level;
		this.immuneToSilent = immuneToSilent;
	}

	/// <summary>
	/// Same event set as Execute, so a loaded state listens to the same events as a newly created
	/// one.
	/// </summary>
	public void Deserialized ()
	{ 
		EventManager.instance.AddListener (this,Events.Enemy_Death);
		EventManager.instance.AddListener (this,Events.Touch_State);
		EventManager.instance.AddListener (this,Events.SilencePassiveSkillActive);
		EventManager.instance.AddListener (this,Events.SilencePassiveSkillInActive);
	}

	public bool HandleEvent (IEvent evt)
	{
		var eventEnum = evt.GetName().Parse<Events>();
		var dataContext = Singleton<DataInitializer>.Instance.GameContext;
		switch (eventEnum) 
		{
			case Events.Enemy_Death:
			// Cleanup is not gated by silence; it depends only on the enemy id matching.
			if (dataContext.EnemyData.Enemy.Id == enemyId)
			{
				EventManager.instance.DetachListener (this,Events.Enemy_Death);
				EventManager.instance.DetachListener (this,Events.Touch_State);
				EventManager.instance.DetachListener (this,Events.SilencePassiveSkillActive);
				EventManager.instance.DetachListener (this,Events.SilencePassiveSkillInActive);
				Singleton<DataInitializer>.Instance.GameContext.Remove (PhantomTouch.STATE_KEY+enemyId.ToString());
			}
			break;
			case Events.Touch_State:
			if (!isSkillSilence && dataContext.EnemyData.Enemy.Id==enemyId)
			{
				var gc = GameController.Instance;
				// Uses the touch's initial cell. The effect is spawned at that cell's board
				// position only when DegradedSpecificStone returns true.
				var row = gc.InitialRIndex;
				var column = gc.InitialCIndex;
				if(gc.DegradedSpecificStone(level,row,column))
					PhantomTouch.CreateEffect(gc.GetPosition(row,column));
			}
		break;
		case Events.SilencePassiveSkillActive:
			if (!immuneToSilent)
			{
				isSkillSilence = true;
			}
			break;
		case Events.SilencePassiveSkillInActive:
			if (!immuneToSilent)
			{
				isSkillSilence = false;
			}
			break;
		}
		return false;
	}
}
public class PhantomTouch :BaseEnemyPassvieSkill
{
	public const string EFFECT_PREFAB = "Phantom_touch";
	public const string STATE_KEY = "PhantomTouch";

	private int level;

	protected PhantomTouch()
	{

	}

	public PhantomTouch (int id, string name, string description, SkillContext context) : base (id, name, description)
	{
		
		// A missing level is logged, but construction continues.
		if(!context.TryGet("level", out level)) 
		{
			SkillContext.LogParameterMissing("level");
		}

		bool immuneToSilent;
		if(context.TryGet ("immuneToSilent", out immuneToSilent))
		{
			this.ImmuneToSilent = immuneToSilent;
		}
	}

	public override string SkillLogo {
		get {
			return "Phantom_Touch";
		}
	}

	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		PhantomTouchState state = new PhantomTouchState (this.Enemy.Id,level,this.ImmuneToSilent);
		EventManager.instance.AddListener(state,Events.Touch_State);
		EventManager.instance.AddListener(state,Events.Enemy_Death);
		EventManager.instance.AddListener(state,Events.SilencePassiveSkillActive);
		EventManager.instance.AddListener(state,Events.SilencePassiveSkillInActive);
		gameContext.SetValue (STATE_KEY+this.Enemy.Id.ToString(), state);
	}

	/// <summary>
	/// Takes a pooled object by its prefab path and places it. Unity's implicit conversion widens
	/// the Vector2 to a Vector3 with z set to 0.
	/// </summary>
	static internal void CreateEffect(Vector2 pos)
	{
		var eftObj = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
		eftObj.transform.localPosition = pos;

	}
}
