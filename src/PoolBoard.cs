/*
 * Records one stone move from an old board position to a new one. StoneMoved is the value form;
 * the Serializable StoneMovedConfig holds config positions and converts to StoneMoved through
 * ToStoneMoved. ToString prints a move as old => new.
 */
using System;

public struct StoneMoved {
	
	public StonePosition oldPosition;
	public StonePosition newPosition;
	
	public StoneMoved (StonePosition oldPosition, StonePosition newPosition){
		this.oldPosition = oldPosition;
		this.newPosition = newPosition;
	}
	
	public override string ToString ()
	{
		return string.Format ("{0} => {1}", oldPosition, newPosition);
	}
	
	/// <summary>
	/// Only the destination is matched and the old position is ignored, so a stone moved onto (2,
	/// 3) matches IsDestination(2, 3).
	/// </summary>
	public bool IsDestination(int row, int column) {
		
		return newPosition.row == row && newPosition.column == column;
	}
}

[Serializable]
public class StoneMovedConfig {
	
	public StonePositionConfig oldPosition;
	public StonePositionConfig newPosition;
	
	public StoneMovedConfig (StonePositionConfig oldPosition, StonePositionConfig newPosition){
		this.oldPosition = oldPosition;
		this.newPosition = newPosition;
	}
	
	public override string ToString ()
	{
		return string.Format ("{0} => {1}", oldPosition, newPosition);
	}
	
	public bool IsDestination(int row, int column) {
		
		return newPosition.row == row && newPosition.column == column;
	}
	
	public StoneMoved ToStoneMoved() {
		
		return new StoneMoved(oldPosition.ToStonePosition(), newPosition.ToStonePosition());
	}
}
