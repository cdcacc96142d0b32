/*
 * Picks a stone type at random, weighted by the values given to the constructor. It builds running
 * weight totals, then returns the first type whose total a uniform draw falls at or under.
 */
using UnityEngine;
using System.Collections.Generic;

[SerializeAll]
public class FixedStoneTypeRandom: StoneTypeRandom
{
	private List<StoneType> posibleTypes;
	private float maxValues = 0;
	private float[] values;

	protected FixedStoneTypeRandom () {}

	public FixedStoneTypeRandom(Dictionary<StoneType,float> changes)
	{
		posibleTypes = new List<StoneType>(changes.Keys);
		values = new float[posibleTypes.Count];
		for (int i = 0; i < posibleTypes.Count; i++) {
			// The totals accumulate, so weights {A:1, B:3} give values {1, 4} and maxValues 4; a
			// draw of 2.5 then lands on B.
			maxValues += changes[posibleTypes[i]];
			values[i] = maxValues;
		}
	}

	public StoneType Random (int row, int column, HashSet<StoneType> excludeTypes = null)
	{
		float rand = UnityEngine.Random.Range (0, maxValues);
		for (int i = 0; i < values.Length; i++) {
			if (rand <= values [i])
			{
				// Rerolls only while fewer types are excluded than exist, so excluding every type
				// returns the drawn type instead of recursing.
				if(excludeTypes != null && excludeTypes.Count < posibleTypes.Count && excludeTypes.Contains(posibleTypes[i]))
				{
					//if an excluded type is picked, pick again recursively
					return Random(row, column, excludeTypes);

				}
					return posibleTypes [i];
			}
		}
		Debug.LogError ("unexpected random stone type");
		return StoneType.None;
	}
}
