/*
 * Implements an enemy passive that masks board stones while the player touches, but leaves the
 * touched stone's row and column visible until the drag picks a direction. PhantomMask2 only
 * builds a PhantomMask2State, registers it for Data_Initialized and stores it in the GameContext.
 * That handler then subscribes the state to the touch, silence and death events. On Touch_State it
 * records and masks the stones TryMasked returns outside the initial row and column; a row drag
 * adds the initial column, and a column drag adds the initial row. Touch_State_End and Enemy_Death
 * restore sprites through ClearAllMasked, and death also unsubscribes and removes the state from
 * the context.
 */
using UnityEngine;
using System.Collections.Generic;

[SerializeAll]
class PhantomMask2State : IDeserialized,IEventListener
{
	/// <summary>
	/// Id of the enemy that owns this skill. Handlers act only while dataContext.EnemyData.Enemy.Id
	/// matches it, so several states can listen at once but only the current enemy's state
	/// responds.
	/// </summary>
	int enemyId ;
	/// <summary>
	/// Set and cleared by the silence events unless immuneToSilent is true. It blocks masking on
	/// touch and drag, but not restoring.
	/// </summary>
	bool isSkillSilence;
	protected PhantomMask2State()
	{
	
	}
	/// <summary>
	/// When true, the silence events are ignored, so isSkillSilence stays false.
	/// </summary>
	bool immuneToSilent;
	internal PhantomMask2State(int enemyId,bool immuneToSilent)
	{
		this.enemyId = enemyId;
		this.immuneToSilent = immuneToSilent;
	}
	/// <summary>
	/// Parallel to maskedStonesBehavior by index; a stone whose behaviour lookup fails has a null
	/// entry there, so the lists stay in step.
	/// </summary>
	internal List<Stone> maskedStones = new List<Stone>();

	/// <summary>
	/// Holds the views whose Sprite was swapped to the masked sprite; ClearAllMasked reads both
	/// lists by the same index.
	/// </summary>
	internal List<StoneBehaviour> maskedStonesBehavior = new List<StoneBehaviour>();

	/// <summary>
	/// Restores every recorded stone. Where a view exists, it gets UnMaskedSprite for the stone's
	/// type and level; IsMasked is cleared even when there is no view. Null stones are skipped.
	/// Both lists are then emptied so the next touch starts fresh.
	/// </summary>
	internal void ClearAllMasked()
	{
		StoneBehaviourFactory behaviourFac = Singleton<StoneBehaviourFactory>.Instance;
		for (int i = 0; i < maskedStones.Count; i++) 
		{
			if (maskedStones [i] != null) 
			{
				if (maskedStonesBehavior[i]!=null)
				{
					maskedStonesBehavior [i].Sprite = behaviourFac.UnMaskedSprite (maskedStones [i].Type, maskedStones [i].Level);
				}
				maskedStones [i].IsMasked = false;
			}
		}
		maskedStones.Clear ();
		maskedStonesBehavior.Clear ();
	}

	/// <summary>
	/// Used on a column drag: masks the touched row, which Touch_State left visible, except the
	/// touched cell. For example, with 6 columns and a touch at (2,1), cells (2,0) and (2,2) to
	/// (2,5) are tried, five in all.
	/// </summary>
	internal void CreateExtraMaskedRow(int row, int column)
	{
		var gc = GameController.Instance;
		var dataContext = Singleton<DataInitializer>.Instance.GameContext;
		var behaviourFac = Singleton<StoneBehaviourFactory>.Instance;

		for (var j = 0; j < dataContext.GameData.Columns; j++)
		{
			Stone maskedStone;
			if (j != column && dataContext.GameData.TryMasked(row, j, out maskedStone))
			{
				maskedStones.Add(maskedStone);
				StoneBehaviour sb;
				if (gc.TryGetStone(maskedStone.RowIndex, maskedStone.ColumnIndex, out sb))
				{
					// The view is swapped to the masked sprite only when it exists, but sb is
					// appended either way so the two lists keep their shared indexing.
					sb.Sprite = behaviourFac.SpriteMaskedStone (0);
				}
				maskedStonesBehavior.Add(sb);
			}
		}
	}

	/// <summary>
	/// Counterpart used on a row drag: masks the touched column across all rows except the touched
	/// row.
	/// </summary>
	internal void CreateExtraMaskedColumn(int row, int column)
	{
		var gc = GameController.Instance;
		var dataContext = Singleton<DataInitializer>.Instance.GameContext;
		var behaviourFac = Singleton<StoneBehaviourFactory>.Instance;

		for (var i = 0; i < dataContext.GameData.Rows; i++)
		{
			Stone maskedStone;
			if (i != row && dataContext.GameData.TryMasked(i, column, out maskedStone))
			{
				maskedStones.Add(maskedStone);
				StoneBehaviour sb;
				if (gc.TryGetStone(maskedStone.RowIndex, maskedStone.ColumnIndex, out sb))
				{
					sb.Sprite = behaviourFac.SpriteMaskedStone (0);
				}
				maskedStonesBehavior.Add(sb);
			}
		}
	}


	/// <summary>
	/// Only Data_Initialized is registered again after load. The other subscriptions are made in
	/// that handler, so the state reacts to touches only after the event has been raised.
	/// </summary>
	public void Deserialized ()
	{
		EventManager.instance.AddListener (this,Events.Data_Initialized);
	}



	public bool HandleEvent (IEvent evt)
	{
		// Parses the event name back into Events and dispatches on it; every branch returns false.
		Events eventEnum = evt.GetName().Parse<Events>();
		var gc = GameController.Instance;
		var dataContext = Singleton<DataInitializer>.Instance.GameContext;
		var behaviourFac = Singleton<StoneBehaviourFactory>.Instance;
		switch (eventEnum) 
		{
		case Events.Data_Initialized:
			dataContext = evt.GetData () as GameContext;
			// Subscribes to the touch, silence and death events. Enemy_Death later detaches this
			// same set plus Data_Initialized.
			EventManager.instance.AddListener (this,Events.Touch_State);
			EventManager.instance.AddListener (this,Events.Touch_Moving_State_Row);
			EventManager.instance.AddListener (this,Events.Touch_Moving_State_Column);
			EventManager.instance.AddListener (this,Events.Touch_State_End);
			EventManager.instance.AddListener (this,Events.Enemy_Death);
			EventManager.instance.AddListener (this,Events.SilencePassiveSkillActive);
			EventManager.instance.AddListener(this,Events.SilencePassiveSkillInActive);
			break;
		case Events.Touch_State:
			var enemyData1 = dataContext.EnemyData;
			if (!isSkillSilence && enemyData1.Enemy.Id==enemyId) 
			{
				var row = gc.InitialRIndex;
				var column =gc.InitialCIndex;              
				// On a 5 by 5 board with a touch at (2,3), the loops skip row 2 and column 3 and
				// try the remaining 16 cells.
				for (var i = 0; i < dataContext.GameData.Rows; i++)
				{
					for (var j = 0; j < dataContext.GameData.Columns; j++)
					{
						Stone maskedStone;
						if (i != row && j != column &&dataContext.GameData.TryMasked(i, j, out maskedStone))
						{
							maskedStones.Add(maskedStone);
							StoneBehaviour sb;
							if (gc.TryGetStone(maskedStone.RowIndex, maskedStone.ColumnIndex, out sb))
							{
								sb.Sprite = behaviourFac.SpriteMaskedStone (0);
							}
							maskedStonesBehavior.Add(sb);
						}
					}
				}
			}
			break;
		case Events.Touch_Moving_State_Row:
			var enemyData2 = dataContext.EnemyData;
			// A row drag keeps the touched row visible and masks the touched column instead.
			if (!isSkillSilence && enemyData2.Enemy.Id==enemyId) 
			{
				var row = gc.InitialRIndex;
				var column = gc.InitialCIndex; 
				CreateExtraMaskedColumn(row, column);
			}
			break;
		case Events.Touch_Moving_State_Column:
			var enemyData3 = dataContext.EnemyData;
			// A column drag keeps the touched column visible and masks the touched row.
			if (!isSkillSilence && enemyData3.Enemy.Id==enemyId) 
			{
				var row = gc.InitialRIndex;
				var column = gc.InitialCIndex;
				CreateExtraMaskedRow(row, column);
			}

			break;
		// Restores all masked stones when the touch ends, even while silenced.
		case Events.Touch_State_End:
			var enemyData4 = dataContext.EnemyData;
			// The enemy id is still checked here, so another enemy's touch end leaves this state's
			// lists alone.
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
			// Stones are restored first, while the lists are still filled. Then every subscription
			// is dropped and the state is removed under STATE_KEY plus the id; for example, enemy
			// 7 gives PhantomKey27.
			if (dataContext.EnemyData.Enemy.Id == enemyId)
			{
				ClearAllMasked();
				EventManager.instance.DetachListener (this,Events.Touch_State);
				EventManager.instance.DetachListener (this,Events.Touch_Moving_State_Column);
				EventManager.instance.DetachListener (this,Events.Touch_Moving_State_Row);
				EventManager.instance.DetachListener (this,Events.Touch_State_End);
				EventManager.instance.DetachListener (this,Events.Enemy_Death);
				EventManager.instance.DetachListener (this,Events.Data_Initialized);
				EventManager.instance.DetachListener (this,Events.SilencePassiveSkillActive);
				EventManager.instance.DetachListener(this,Events.SilencePassiveSkillInActive);

				Singleton<DataInitializer>.Instance.GameContext.Remove (PhantomMask2.STATE_KEY+enemyId.ToString());
			}
			break;
		}
		return false;
	}
}
public class PhantomMask2 :BaseEnemyPassvieSkill
{

	/// <summary>
	/// Prefix of the GameContext key. The enemy id is appended so that states of different enemies
	/// get different keys.
	/// </summary>
	public const string STATE_KEY = "PhantomKey2";

	protected PhantomMask2()
	{
		
	}

	/// <summary>
	/// immuneToSilent is optional; when it is absent, ImmuneToSilent keeps the value set by the
	/// base class.
	/// </summary>
	public PhantomMask2 (int id, string name, string description, SkillContext context) : base (id, name, description)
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

	/// <summary>
	/// Registers only Data_Initialized, as Deserialized does. It must run before that event is
	/// raised, or the state never subscribes to the touch events.
	/// </summary>
	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		PhantomMask2State state = new PhantomMask2State (this.Enemy.Id,this.ImmuneToSilent);
		EventManager.instance.AddListener(state,Events.Data_Initialized);
		gameContext.SetValue (STATE_KEY+this.Enemy.Id.ToString(), state);
	}
}
