/*
 * Converts up to amount level-one stones into level-one Recover stones over several frames.
 * Execute starts a coroutine on the event manager, which collects level-one stones from the game
 * data, passing the controller's moving row and column. It then converts random ones, updating
 * data and view and playing an effect for each. Each failed attempt costs a retry.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class TurnLevel1ToHeartStoneAction : CharacterAction, SkillCharacterAction
{
	
	#region Field
	
	private CharacterSkill skill;
	
	private int amount;
	#endregion
	
	#region Constructor
	
	protected TurnLevel1ToHeartStoneAction()
	{
	}
	
	public TurnLevel1ToHeartStoneAction(int amount, CharacterSkill skill)
	{
		this.amount = amount;
		this.skill = skill;
	}
	
	#endregion
	
	#region Property
	
	public CharacterSkill Skill
	{
		get
		{
			return skill;
		}
	}
	
	#endregion
	
	#region Method

	public void Execute (Vector3 combinedPosition)
	{
		EventManager.instance.StartCoroutine(CreateSkillEffect());
		
	}

	private IEnumerator CreateSkillEffect()
	{
		GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
		GameData gameData = gameContext.GameData;
		GameController gameController = GameController.Instance;

		// The retry budget is five per stone, so amount 3 allows 15 failed attempts.
		int maxRetrys = amount * 5;
		int retrys = 0;

		var moveRow = gameController.MovingRow;
		var moveColumn = gameController.MovingColumn;
		List<Stone> level1Stones = new List<Stone> ();

		level1Stones = gameData.getAllLevel1Stones (moveRow, moveColumn);

		// The loop ends when the candidates run out, amount reaches 0 or the budget is spent.
		// Because amount is the field itself, re-running the same instance converts only what is
		// left.
		while (level1Stones.Count >0 && amount > 0 && retrys < maxRetrys) {
			var state = gameController.currentState;
			// Conversions happen only while the board is idle or stunned; otherwise the loop waits a
			// frame without using a retry.
			if(  state.Equals(GameController.State.Stunning) || state.Equals(GameController.State.Idle) )
			{
				int index = UnityEngine.Random.Range(0,level1Stones.Count);
				int row = level1Stones[index].RowIndex;
				int column = level1Stones[index].ColumnIndex;
				
				StoneBehaviour stoneBeh;
				// A failed lookup costs a retry but keeps the candidate, so it may be picked
				// again.
				if(!gameController.TryGetStone(row, column, out stoneBeh))
				{
					retrys ++;
				}
				else
				{
					Stone oldstone;
					// A stone still filling, or a refused change, costs a retry.
					if (!stoneBeh.IsFilling && gameData.TryChangeStone(row, column, out oldstone))
					{
						
						// Only a stone still at level one when changed is converted; the candidate
						// is then removed and amount decremented.
						if (oldstone.Level == StoneLevel.First)
						{
							TurnLevel1ToHeartStone.CreateEffect ((Vector2)gameController.GetPosition (row, column));
							Stone newStone = new Stone(StoneType.Recover, StoneLevel.First);
							gameData.ReplaceStone (row, column, newStone);
							gameController.ChangeLevel1StoneToHeartStone(row, column);
							
							level1Stones.RemoveAt(index);
							amount--;
						}
						else
						{
							retrys++;
						}
					}
					else
					{
						retrys++;
					}
				}
			}
			// Yields after every pass, so at most one stone is tried per frame.
			yield return null;
		}
	}
	#endregion

}
