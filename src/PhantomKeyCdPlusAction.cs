/*
 * Instant action that adds seconds to the enemy's ExtraCd and clamps the result to limit.
 */
using UnityEngine;

public class PhantomKeyCdPlusAction : CharacterAction
{
	float seconds, limit;

	internal PhantomKeyCdPlusAction(float seconds, float limit)
	{
		this.seconds = seconds;
		this.limit = limit;
	}

	public void Execute(Vector3 combinedPosition)
	{
		EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
		enemyData.ExtraCd += seconds;
		// Clamp example: an ExtraCd of 4 plus seconds 2 is 6, which a limit of 5 cuts back to 5.
		if(enemyData.ExtraCd > limit)
		{
			enemyData.ExtraCd = limit;
		}
	}
}
