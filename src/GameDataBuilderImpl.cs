/*
 * Collects settings for a game session through its properties and turns them into a new GameData
 * on each Build call. Build passes the fixed values 6, 6 and 3 and wraps the stone weights in a
 * FixedStoneTypeRandom. Properties may be set in any order; Build reads whatever values they hold
 * when it is called.
 */
using System;
using System.Collections.Generic;

public class GameDataBuilderImpl : GameDataBuilder
{
	private float comboTimeout = 3.5f;
	/// <summary>
	/// Each of the five stone types starts with an equal weight of 1. The Chances setter swaps in a
	/// whole new dictionary rather than editing this one.
	/// </summary>
	private Dictionary<StoneType, float> changes = new Dictionary<StoneType, float>
	{
		{
			StoneType.Keyboard,
			1f
		},
		{
			StoneType.Percussion,
			1f
		},
		{
			StoneType.Recover,
			1f
		},
		{
			StoneType.String,
			1f
		},
		{
			StoneType.Wind,
			1f
		}
	};

	private int feverBrokenStep = int.MaxValue;

	public float ExtraComboFadeTime { get; set; }

	public float ComboTimeout
	{
		get
		{
			return this.comboTimeout;
		}
		set
		{
			this.comboTimeout = value;
		}
	}

	public Dictionary<StoneType, float> Chances
	{
		get
		{
			return this.changes;
		}
		set
		{
			this.changes = value;
		}
	}

	public int ExtraFeverComboStep { get; set; }

	public float ExtraFeverComboBonus { get; set; }

	public int FeverBrokenStep
	{
		get
		{
			return this.feverBrokenStep;
		}
		set
		{
			this.feverBrokenStep = value;
		}
	}

	public GameData Build()
	{
		return new GameData(6, 6, new FixedStoneTypeRandom(this.changes), 3, this.ComboTimeout)
		{
			ExtraFeverComboBonus = this.ExtraFeverComboBonus,
			ExtraFeverComboStep = this.ExtraFeverComboStep,
			ExtraComboFadeTime = this.ExtraComboFadeTime,
			FeverBrokenStep = this.FeverBrokenStep
		};
	}
}
