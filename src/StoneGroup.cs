/*
 * Describes a set of board positions that share one stone type and level. The positions list is
 * kept by reference, so Count follows any later change to that list. The protected constructor
 * serves serialization.
 */
using System;
using System.Collections.Generic;

[Serializable]
[SerializeAll]
public class StoneGroup {
	
	private List<StonePosition> positions;
	private StoneType type;
	private StoneLevel level;
	
	protected StoneGroup() {
		
	}
	
	public StoneGroup(StoneType type, StoneLevel level, List<StonePosition> positions){
		
		this.type = type;
		this.level = level;
		this.positions = positions;
	}
	
	public List<StonePosition> Positions {
		get {
			return positions;
		}
	}
	
	public StoneType Type {
		get {
			return type;
		}
	}
	
	public StoneLevel Level {
		get {
			return level;
		}
	}
	
	public int Count {
		get {
			return positions.Count;
		}
	}
}
