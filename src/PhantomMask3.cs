/*
 * Implements an enemy passive that masks stones across the whole board for the length of a touch,
 * with no row or column left visible. PhantomMask3 creates a PhantomMask3State, registers it for
 * Data_Initialized and stores it in the GameContext under STATE_KEY plus the enemy id. That event
 * subscribes the state to touch start and end, silence and death. Touch start records and masks
 * stones, touch end restores them, and death restores them, unsubscribes the state and removes it.
 */
using UnityEngine;
using System.Collections.Generic;

[SerializeAll]
class PhantomMask3State : IDeserialized,IEventListener
{
	int enemyId ;
	bool isSkillSilence;
	protected PhantomMask3State()
	{

	}
	bool immuneToSilent;
	internal PhantomMask3State(int enemyId,bool immuneToSilent)
	{
		this.enemyId = enemyId;
		this.immuneToSilent = immuneToSilent;
	}
	/// <summary>
	/// Kept index-aligned with maskedStonesBehavior; Touch_State appends an explicit null view when
	/// a stone has none.
	/// </summary>
	internal List<Stone> maskedStones = new List<Stone>();

	internal List<StoneBehaviour> maskedStonesBehavior = new List<StoneBehaviour>();

	/// <summary>
	/// Only entries that have both a stone and a view are restored, so a stone without a view keeps
	/// IsMasked. Both lists are cleared regardless.
	/// </summary>
	internal void ClearAllMasked()
	{
		StoneBehaviourFactory behaviourFac = Singleton<StoneBehaviourFactory>.Instance;
		for (int i = 0; i < maskedStones.Count; i++) 
		{
			if (maskedStones [i] != null && maskedStonesBehavior[i]!=null) 
			{
				maskedStonesBehavior [i].Sprite = behaviourFac.UnMaskedSprite (maskedStones [i].Type, maskedStones [i].Level);
				maskedStones [i].IsMasked = false;
			}
		}
		maskedStones.Clear ();
		maskedStonesBehavior.Clear ();
	}




	public void Deserialized ()
	{
		// Only Data_Initialized is registered here; the other events are added by its handler.
		EventManager.instance.AddListener (this,Events.Data_Initialized);
	}



	public bool HandleEvent (IEvent evt)
	{
		Events eventEnum = evt.GetName().Parse<Events>();
		var gc = GameController.Instance;
		var dataContext = Singleton<DataInitializer>.Instance.GameContext;
		var behaviourFac = Singleton<StoneBehaviourFactory>.Instance;
		switch (eventEnum) 
		{
		case Events.Data_Initialized:
			EventManager.instance.AddListener (this,Events.Touch_State);
			EventManager.instance.AddListener (this,Events.Touch_State_End);
			EventManager.instance.AddListener (this,Events.Enemy_Death);
			EventManager.instance.AddListener (this,Events.SilencePassiveSkillActive);
			EventManager.instance.AddListener(this,Events.SilencePassiveSkillInActive);
			break;
		case Events.Touch_State:
			var enemyData1 = dataContext.EnemyData;
			if (!isSkillSilence && enemyData1.Enemy.Id==enemyId) 
			{              
				// Every cell is tried, including the touched one: a 6 by 7 board means 42
				// TryMasked calls per touch.
				for (var i = 0; i < dataContext.GameData.Rows; i++)
				{
					for (var j = 0; j < dataContext.GameData.Columns; j++)
					{
						Stone maskedStone;
						if (dataContext.GameData.TryMasked(i, j, out maskedStone))
						{
							maskedStones.Add(maskedStone);
							StoneBehaviour sb;
							if (gc.TryGetStone(maskedStone.RowIndex, maskedStone.ColumnIndex, out sb))
							{
								sb.Sprite = behaviourFac.SpriteMaskedStone (0);
								maskedStonesBehavior.Add(sb);
							}
							else
							{
								// This placeholder keeps maskedStonesBehavior the same length as
								// maskedStones.
								maskedStonesBehavior.Add(null);
							}
						}
					}
				}
			}
			break;
		case Events.Touch_State_End:
			var enemyData4 = dataContext.EnemyData;
			// Not gated by isSkillSilence, so stones masked before silence began are still
			// restored.
			if (enemyData4.Enemy.Id==enemyId) 
			{
				ClearAllMasked ();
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
		case Events.Enemy_Death:
			if (dataContext.EnemyData.Enemy.Id == enemyId)
			{
				// Restores before detaching, then removes the stored state under STATE_KEY plus
				// the id from the same GameContext read at the top.
				ClearAllMasked();
				EventManager.instance.DetachListener (this,Events.Touch_State);
				EventManager.instance.DetachListener (this,Events.Touch_State_End);
				EventManager.instance.DetachListener (this,Events.Enemy_Death);
				EventManager.instance.DetachListener (this,Events.Data_Initialized);
				EventManager.instance.DetachListener (this,Events.SilencePassiveSkillActive);
				EventManager.instance.DetachListener(this,Events.SilencePassiveSkillInActive);
				dataContext.Remove (PhantomMask3.STATE_KEY+enemyId.ToString());
			}
			break;
		}
		return false;
	}
}
public class PhantomMask3 :BaseEnemyPassvieSkill
{

	public const string STATE_KEY = "PhantomKey3";

	protected PhantomMask3()
	{

	}

	/// <summary>
	/// immuneToSilent is optional; when it is missing, the base value stands.
	/// </summary>
	public PhantomMask3 (int id, string name, string description, SkillContext context) : base (id, name, description)
	{
		bool immuneToSilent;
		if(context.TryGet ("immuneToSilent", out immuneToSilent))
		{
			this.ImmuneToSilent = immuneToSilent;
		}
	}
	public override string SkillLogo {
		get {
			return "Phantom_Mask";
		}
	}

	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		// Only Data_Initialized is registered now, so this must run before that event is raised.
		PhantomMask3State state = new PhantomMask3State (this.Enemy.Id,this.ImmuneToSilent);
		EventManager.instance.AddListener(state,Events.Data_Initialized);
		gameContext.SetValue (STATE_KEY+this.Enemy.Id.ToString(), state);
	}
}
