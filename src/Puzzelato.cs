/*
 * Implements an enemy passive that requires larger stone groups: while active, it raises
 * PlayerData.MinCombToAttack to size and hides the connect effect for smaller groups. Puzzelato
 * reads size and immuneToSilent, and Execute stores a PuzzelatoState subscribed to GameStart,
 * Stones_Combined, silence and death. The state applies the rule at game start and spawns
 * Puzzelato's effect on each undersized combination. It lifts the rule on silence or death by
 * setting MinCombToAttack to 0 and unhooking ConnectFXFilter from GameController.ShowConnectFX.
 */
using UnityEngine;
using System.Collections.Generic;


[SerializeAll]
class PuzzelatoState :IDeserialized,IEventListener
{
	int size ;
	int enemyId;
	bool isSkillSilence;
	protected PuzzelatoState()
	{
		
	}
	bool immuneToSilent;
	internal PuzzelatoState(int enemyId,int size,bool immuneToSilent)
	{
		this.size = size;
		this.enemyId = enemyId;
		this.immuneToSilent = immuneToSilent;
	}


	
	public bool HandleEvent (IEvent evt)
	{
		Events eventEnum = evt.GetName().Parse<Events>();
		var dataContext = Singleton<DataInitializer>.Instance.GameContext;
		var gc = GameController.Instance;
		switch (eventEnum) 
		{
		case Events.Enemy_Death:
			if (dataContext.EnemyData.Enemy.Id == enemyId)
			{
				dataContext.PlayerData.MinCombToAttack = 0;
				// Removing with a new delegate works because delegates compare by target and
				// method, so this drops the handler added at game start.
				gc.ShowConnectFX -= new GameController.ConnectFXFilter (ConnectFXFilter);
				EventManager.instance.DetachListener(this,Events.GameStart);
				EventManager.instance.DetachListener(this,Events.Enemy_Death);
				EventManager.instance.DetachListener(this,Events.Stones_Combined);
				EventManager.instance.DetachListener(this,Events.SilencePassiveSkillActive);
				EventManager.instance.DetachListener(this,Events.SilencePassiveSkillInActive);
				Singleton<DataInitializer>.Instance.GameContext.Remove(Puzzelato.STATE_KEY+enemyId.ToString());
			}
			break;
		case Events.GameStart:
			if(dataContext.EnemyData.Enemy.Id == enemyId &&!isSkillSilence)
			{
				// The rule is applied only when not silenced. A silence raised before game start
				// leaves it off until SilencePassiveSkillInActive arrives.
				dataContext.PlayerData.MinCombToAttack = size;
				gc.ShowConnectFX += new GameController.ConnectFXFilter (ConnectFXFilter);
			}
			break;
			
		case Events.Stones_Combined:
			if (dataContext.EnemyData.Enemy.Id == enemyId &&!isSkillSilence) 
			{
				var combineInfo = (List<CombinationInfo>)evt.GetData ();
				foreach(var info in combineInfo)
				{
					// Example with size 4: a group of 3 non-Recover stones gets the effect, a
					// group of 4 does not, and Recover groups never do.
					if (info.stoneGroup.Count < size && info.stoneGroup.Type != StoneType.Recover)
					{
						Puzzelato.CreateEffect (GameController.Instance.GetPosition3d (info.combinePosition.row, info.combinePosition.column));
					}
				}
			}
			break;
		case Events.SilencePassiveSkillActive:
			if (!immuneToSilent)
			{
				isSkillSilence = true;
				// Silence is recorded whichever enemy is current, but the rule is lifted only
				// while this state's enemy is current.
				if(dataContext.EnemyData.Enemy.Id == enemyId)
				{
					dataContext.PlayerData.MinCombToAttack = 0;
					gc.ShowConnectFX -= new GameController.ConnectFXFilter (ConnectFXFilter);
				}
			}
			break;
		case Events.SilencePassiveSkillInActive:
			if (!immuneToSilent)
			{
				isSkillSilence = false;
				if(dataContext.EnemyData.Enemy.Id == enemyId)
				{
					// Restores the same rule that GameStart applies.
					dataContext.PlayerData.MinCombToAttack = size;
					gc.ShowConnectFX += new GameController.ConnectFXFilter (ConnectFXFilter);
				}
			}
			break;
		}
		return false;
	}

	void ConnectFXFilter(CombinationInfo info,ref bool showConnectFX)
	{
		// Compares against the live MinCombToAttack rather than size, so it follows whatever value
		// PlayerData holds when the effect is shown.
		if( info.stoneGroup.Count < Singleton<DataInitializer>.Instance.GameContext.PlayerData.MinCombToAttack
		   && info.stoneGroup.Type != StoneType.Recover)
		{
			showConnectFX = false;
		}
	}

	/// <summary>
	/// Same event set as Execute, so a loaded state resumes with the same subscriptions.
	/// </summary>
	public void Deserialized ()
	{
		EventManager.instance.AddListener(this,Events.GameStart);
		EventManager.instance.AddListener(this,Events.Enemy_Death);
		EventManager.instance.AddListener(this,Events.Stones_Combined);
		EventManager.instance.AddListener(this,Events.SilencePassiveSkillActive);
		EventManager.instance.AddListener(this,Events.SilencePassiveSkillInActive);
	}
}
[SerializeAll]
public class Puzzelato :BaseEnemyPassvieSkill
{
	public const string STATE_KEY = "Puzzelato";
	public const string EFFECT_PREFAB = "Puzzelato_fx";

	int size;
	protected Puzzelato()
	{

	}

	public Puzzelato (int id, string name, string description, SkillContext context) : base (id, name, description)
	{

		// A missing size is logged, but construction continues.
		if(!context.TryGet("size", out size)) 
		{
			SkillContext.LogParameterMissing("size");
		}
		bool immuneToSilent;
		if(context.TryGet ("immuneToSilent", out immuneToSilent))
		{
			this.ImmuneToSilent = immuneToSilent;
		}
	}
	public override string SkillLogo {
		get {
			return STATE_KEY;
		}
	}

	

	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		PuzzelatoState state = new PuzzelatoState (this.Enemy.Id,size,ImmuneToSilent);
		EventManager.instance.AddListener(state,Events.GameStart);
		EventManager.instance.AddListener(state,Events.Enemy_Death);
		EventManager.instance.AddListener(state,Events.Stones_Combined);
		EventManager.instance.AddListener(state,Events.SilencePassiveSkillActive);
		EventManager.instance.AddListener(state,Events.SilencePassiveSkillInActive);
		// Concatenating the int gives the same key as the ToString calls elsewhere; for example,
		// enemy 3 gives Puzzelato3.
		gameContext.SetValue (STATE_KEY+this.Enemy.Id, state);
	}

	internal static void CreateEffect(Vector3 position)
	{
		var eftObj = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
		eftObj.transform.localPosition = position;
		
	}
}

public class Puzzelato2  {
}
