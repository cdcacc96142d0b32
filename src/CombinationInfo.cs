/*
 * Pairs a combine position with a stone group, with a protected parameterless constructor besides
 * the one setting both fields.
 */
using System;

[Serializable]
public class CombinationInfo {
	public StonePosition combinePosition;
	public StoneGroup stoneGroup;

	protected CombinationInfo () { }

	public CombinationInfo (StonePosition combinePosition, StoneGroup stoneGroup) {
		this.combinePosition = combinePosition;
		this.stoneGroup = stoneGroup;
	}
}
