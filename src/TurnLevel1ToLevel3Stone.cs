/*
 * Character skill that upgrades up to amount level-1 stones to level 3 of the same type. GetAction
 * wraps the amount in an action whose Execute starts a coroutine. The coroutine takes a list of
 * level-1 stones from the game data. On each idle or stunned frame it picks one at random and
 * checks that the stone can still be changed and is still level 1. It then replaces the stone in
 * the data and the view, plays the effect and drops it from the list. Failed picks count as
 * retries, capped at five per stone wanted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TurnLevel1ToLevel3Stone : BaseCharacterSkill {
	public const string EFFECT_PREFAB = "Hospital_smell";
	private int amount;
	public TurnLevel1ToLevel3Stone(int id, string name, string description, SkillContext context) : base(id, name, description)
	{
		// A missing amount is only logged; the skill is still built.
		if (!context.TryGet("amount", out amount))
		{
			SkillContext.LogParameterMissing("amount");
		}
	}

	public override SkillCharacterAction GetAction()
	{
		return new TurnLevel1ToLevel3StoneAction(amount, this);
	}

	internal static void CreateEffect(Vector3 pos)
	{
		GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(EFFECT_PREFAB));
		// Offsets the effect 32.5 units along x from the given position, in local space.
		go.transform.localPosition = new Vector3(pos.x + 32.5f, pos.y, pos.z);
	}
}

public class TurnLevel1ToLevel3StoneAction : CharacterAction, SkillCharacterAction
{
	CharacterSkill skill;
	int amount;
	protected TurnLevel1ToLevel3StoneAction() { }
	public TurnLevel1ToLevel3StoneAction(int amount, CharacterSkill skill)
	{
		this.amount = amount;
		this.skill = skill;
	}

	public void Execute(Vector3 combinedPosition)
	{
		EventManager.instance.StartCoroutine(CreateSkillEffect());
	}


	IEnumerator CreateSkillEffect()
	{
		GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
		GameData gameData = gameContext.GameData;
		GameController gameController = GameController.Instance;
		// Caps failed attempts only, e.g. amount 3 allows 15 retries; successful upgrades don't
		// count toward it.
		int maxRetrys = amount * 5;
		int retrys = 0;
		int movingRow = gameController.MovingRow;
		int movingColumn = gameController.MovingColumn;
		List<Stone> level1Stones = new List<Stone>();
		// The candidate list is fetched once, with the controller's moving row and column; later
		// board changes show up only through the checks below.
		level1Stones = gameData.getAllLevel1Stones(movingRow, movingColumn);

		// Stops when the candidates run out, amount reaches 0 or retries hit the cap; with an
		// amount of 0 or less the loop never runs.
		while (level1Stones.Count > 0 && (amount > 0 && retrys < maxRetrys))
		{
			// Only acts while the board is idle or stunned; in any other state the
			// frame passes without counting a retry.
			if (gameController.currentState.Equals(GameController.State.Idle) || gameController.currentState.Equals(GameController.State.Stunning))
			{
                int randomIndex = UnityEngine.Random.Range(0, level1Stones.Count);
                int row = level1Stones[randomIndex].RowIndex;
                int column = level1Stones[randomIndex].ColumnIndex;

                StoneBehaviour stoneBeh;
                // A failed pick stays in the list, so the same stone may be picked again.
                if (!gameController.TryGetStone(row, column, out stoneBeh))
                {
                    retrys++;
                }
                else
                {
                    Stone stone;
                    if (!stoneBeh.IsFilling && gameData.TryChangeStone(row, column, out stone)) // 1級才能轉換成3級
                    {
                        if (stone.Level == StoneLevel.First)
                        {
                            // The new stone takes its type from the list entry, not from the stone
                            // just returned by TryChangeStone.
                            Stone newStone = new Stone(level1Stones[randomIndex].Type, StoneLevel.Third, null);
                            gameData.ReplaceStone(level1Stones[randomIndex].RowIndex, level1Stones[randomIndex].ColumnIndex, newStone);
                            GameController.Instance.ChangeLevel1ToLevel3Stone(level1Stones[randomIndex].RowIndex, level1Stones[randomIndex].ColumnIndex, level1Stones[randomIndex]);
                            TurnLevel1ToLevel3Stone.CreateEffect(gameController.GetPosition(level1Stones[randomIndex].RowIndex, level1Stones[randomIndex].ColumnIndex));
                            // Removing the upgraded entry keeps it from being picked twice, and
                            // amount counts down toward the loop's exit.
                            level1Stones.RemoveAt(randomIndex);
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

			yield return null;
		}

	}


	public CharacterSkill Skill { get { return skill; } }

}
