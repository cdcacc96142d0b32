/*
 * Passive-skill state that works while its enemy is current. It masks every stone in the touched
 * stone's row and column, unmasks the line not being dragged, and unmasks everything when the
 * touch ends. Data_Initialized subscribes the touch, silence and death handlers, both after
 * Execute and after a load. Masked stones and their behaviours sit in parallel row and column
 * lists, matched by index, and the touched stone appears in both.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[SerializeAll]
internal class PhantomMask1State : IDeserialized, IEventListener {
	int enemyId;
	bool isSkillSilence;
	bool immuneToSilent;
	
	/// <summary>
	/// Stones masked along the touched row and column. Entries with a null stone or a null
	/// behaviour are skipped when unmasking, but they are still removed from the lists.
	/// </summary>
	internal List<Stone> maskedStonesRow = new List<Stone>();
	internal List<Stone> maskedStonesColumn = new List<Stone>();
	internal List<StoneBehaviour> maskedStonesBehaviorRow = new List<StoneBehaviour>();
	internal List<StoneBehaviour> maskedStonesBehaviorColumn = new List<StoneBehaviour>();
	
	protected PhantomMask1State() { }
	internal PhantomMask1State(int enemyId, bool immuneToSilent) {
		this.enemyId = enemyId;
		this.immuneToSilent = immuneToSilent;
	}
	
	/// <summary>
	/// Unmasks each recorded stone that has both a stone and a behaviour: it restores the unmasked
	/// sprite and clears IsMasked. Then it empties all four lists.
	/// </summary>
	internal void ClearAllMasked() {
		StoneBehaviourFactory factory = Singleton<StoneBehaviourFactory>.Instance;
		for(int i = 0; i < maskedStonesRow.Count; i++) {
			if(maskedStonesRow[i] != null && maskedStonesBehaviorRow[i] != null) {
				maskedStonesBehaviorRow[i].Sprite = factory.UnMaskedSprite(maskedStonesRow[i].Type, maskedStonesRow[i].Level);
				maskedStonesRow[i].IsMasked = false;
			}
		}
		for(int i = 0; i < maskedStonesColumn.Count; i++) {
			if(maskedStonesColumn[i] != null && maskedStonesBehaviorColumn[i] != null) {
				maskedStonesBehaviorColumn[i].Sprite = factory.UnMaskedSprite(maskedStonesColumn[i].Type, maskedStonesColumn[i].Level);
				maskedStonesColumn[i].IsMasked = false;
			}
		}
		maskedStonesRow.Clear();
		maskedStonesBehaviorRow.Clear();
		maskedStonesColumn.Clear();
		maskedStonesBehaviorColumn.Clear();
	}
	
	/// <summary>
	/// Skips the stone whose board column equals the column.
	/// </summary>
	internal void ClearAllMaskedInRow(int column) {
		StoneBehaviourFactory factory = Singleton<StoneBehaviourFactory>.Instance;
		for(int i = 0; i < maskedStonesRow.Count; i++) {
			if(maskedStonesRow[i] != null && maskedStonesBehaviorRow[i] != null) {
				if(maskedStonesRow[i].ColumnIndex == column) continue;
				maskedStonesBehaviorRow[i].Sprite = factory.UnMaskedSprite(maskedStonesRow[i].Type, maskedStonesRow[i].Level);
				maskedStonesRow[i].IsMasked = false;
			}
		}
		// Both lists are emptied even for skipped entries; the skipped stone is also held in the
		// column list.
		maskedStonesRow.Clear();
		maskedStonesBehaviorRow.Clear();
	}
	
	/// <summary>
	/// Counterpart used for a row drag. It unmasks the column list but keeps the stone in the
	/// dragged row, which stays masked through the row list.
	/// </summary>
	internal void ClearAllMaskedInColumn(int row) {
		StoneBehaviourFactory factory = Singleton<StoneBehaviourFactory>.Instance;
		for(int i = 0; i < maskedStonesColumn.Count; i++) {
			if(maskedStonesColumn[i] != null && maskedStonesBehaviorColumn[i] != null) {
				if(maskedStonesColumn[i].RowIndex == row) continue;
				maskedStonesBehaviorColumn[i].Sprite = factory.UnMaskedSprite(maskedStonesColumn[i].Type, maskedStonesColumn[i].Level);
				maskedStonesColumn[i].IsMasked = false;
			}
		}
		maskedStonesColumn.Clear();
		maskedStonesBehaviorColumn.Clear();
	}
	
	/// <summary>
	/// On load only Data_Initialized is registered, and the other handlers follow when it arrives.
	/// </summary>
	public void Deserialized() {
		EventManager.instance.AddListener(this, Events.Data_Initialized);
	}
	
	public bool HandleEvent (IEvent evt) {
		var evtEnum = EnumHelper.Parse<Events>(evt.GetName());
		var gameController = GameController.Instance;
		var gameContext = Singleton<DataInitializer>.Instance.GameContext;
		var gameData = gameContext.GameData;
		var stoneFactory = Singleton<StoneBehaviourFactory>.Instance;
		EnemyData enemyData;
		
		int row = 0;
		int column = 0;
		switch(evtEnum) {
		case Events.Data_Initialized:
			EventManager.instance.AddListener(this, Events.Touch_State);
			EventManager.instance.AddListener(this, Events.Touch_Moving_State_Row);
			EventManager.instance.AddListener(this, Events.Touch_Moving_State_Column);
			EventManager.instance.AddListener(this, Events.Touch_State_End);
			EventManager.instance.AddListener(this, Events.Enemy_Death);
	        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
	        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
			break;
		case Events.Touch_State:
			enemyData = gameContext.EnemyData;
			if(!isSkillSilence && enemyData.Enemy.Id == enemyId) {
				// The touched cell: the row list gets every maskable stone of this row and the
				// column list every one of this column. E.g. a touch at (2,3) records row 2 and
				// column 3, with (2,3) in both.
				row = gameController.InitialRIndex;
				column = gameController.InitialCIndex;
				for(int i = 0; i < gameData.Columns; i++) {
					Stone rowStone;
					// Only stones that TryMasked accepts are recorded. The behaviour is appended
					// even when TryGetStone fails, so indices stay aligned.
					if(gameData.TryMasked(row, i, out rowStone)) {
						maskedStonesRow.Add(rowStone);
						StoneBehaviour rowStoneBehaviour;
						if(gameController.TryGetStone(rowStone.RowIndex, rowStone.ColumnIndex, out rowStoneBehaviour)) {
							rowStoneBehaviour.Sprite = stoneFactory.SpriteMaskedStone(0);
						}
						maskedStonesBehaviorRow.Add(rowStoneBehaviour);
					}
				}
				for(int i = 0; i < gameData.Rows; i++) {
					Stone colStone;
					if(gameData.TryMasked(i, column, out colStone)) {
						maskedStonesColumn.Add(colStone);
						StoneBehaviour colStoneBehaviour;
						if(gameController.TryGetStone(colStone.RowIndex, colStone.ColumnIndex, out colStoneBehaviour)) {
							colStoneBehaviour.Sprite = stoneFactory.SpriteMaskedStone(0);
						}
						maskedStonesBehaviorColumn.Add(colStoneBehaviour);
					}
				}
			}
			break;
		case Events.Touch_Moving_State_Row:
			enemyData = gameContext.EnemyData;
			if(!isSkillSilence && enemyData.Enemy.Id == enemyId) {
				row = gameController.InitialRIndex;
				column = gameController.InitialCIndex;
				// Dragging along the row unmasks the column except the touched stone, leaving the
				// row masked.
				ClearAllMaskedInColumn(row);
			}
			break;
		case Events.Touch_Moving_State_Column:
			enemyData = gameContext.EnemyData;
			if(!isSkillSilence && enemyData.Enemy.Id == enemyId) {
				row = gameController.InitialRIndex;
				column = gameController.InitialCIndex;
				// Dragging along the column unmasks the row except the touched stone, leaving the
				// column masked.
				ClearAllMaskedInRow(column);
			}
			break;	
		case Events.Touch_State_End:
			enemyData = gameContext.EnemyData;
			if(enemyData.Enemy.Id == enemyId) {
				row = gameController.InitialRIndex;
				column = gameController.InitialCIndex;
				// Releasing the touch unmasks everything left from this touch, even while silenced.
				ClearAllMasked();
			}
			break;
		case Events.SilencePassiveSkillActive:
			if(!immuneToSilent) {
				// Silence only blocks new masking and unmasking during the drag; stones already
				// masked are restored when the touch ends.
				isSkillSilence = true;
			}
			break;
		case Events.SilencePassiveSkillInActive:
			if(!immuneToSilent) {
				isSkillSilence = false;
			}
			break;
		case Events.Enemy_Death:
		    // Unmasks whatever is left, drops every subscription including Data_Initialized, and
		    // removes the state from the game context.
		    if(gameContext.EnemyData.Enemy.Id == enemyId) {
				ClearAllMasked();
				EventManager.instance.DetachListener(this, Events.Touch_State);
				EventManager.instance.DetachListener(this, Events.Touch_Moving_State_Column);
				EventManager.instance.DetachListener(this, Events.Touch_Moving_State_Row);
				EventManager.instance.DetachListener(this, Events.Touch_State_End);
				EventManager.instance.DetachListener(this, Events.Enemy_Death);
				EventManager.instance.DetachListener(this, Events.Data_Initialized);
		        EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
		        EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
				Singleton<DataInitializer>.Instance.GameContext.Remove(PhantomMask1.STATE_KEY + enemyId);
			}
			break;
		}
		return false;
	}
}
