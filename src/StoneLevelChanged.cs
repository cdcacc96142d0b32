/*
 * Holds a stone type with its level; both are set only in the constructor.
 */
using System;

public class StoneLevelChanged
{
	public StoneLevelChanged(StoneType type, StoneLevel level)
	{
		this.Type = type;
		this.Level = level;
	}

	public StoneType Type { get; private set; }

	public StoneLevel Level { get; private set; }
}
