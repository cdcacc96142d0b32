/*
 * Gathers a player's battle setup, which is the instrument-keyed characters, featuring friend,
 * baton and phantom key, plus stat bonuses, then produces PlayerData through Build. ExtraHp,
 * ExtraRec, ExtraAtk, ExtraStonesForSkill and FeaturingPoint are ints. ExtraCri and the percentage
 * fields are floats. Every member is read-write, so several sources can each adjust the same value
 * before Build.
 */
using System.Collections.Generic;

public interface PlayerDataBuilder
{
	Dictionary<MusicalInstrument, Character> Characters { get; set; }

	FriendData Featuring { get; set; }

	Baton Baton { get; set; }

	PhantomKey PhantomKey { get; set; }

	bool DisablePhantomKeyNegativeBuff { get; set; }

	//// Digits
	/// Character skills, phantom, baton, item
	/// INCREASE VALUES
	float ExtraCri { get; set; }
	int ExtraHp { get; set; }
	int ExtraRec { get; set; }
	int ExtraAtk { get; set; }
	int ExtraStonesForSkill { get; set; }

	float ExtraGenreDamagePercentDisplay { get; set; }

	// 100%
	/// extra percent buff
	float ExtraSkillDurationDisplay { get; set; }
	float DecreasePhantomKeySkillDurationDisplay { get; set; }
	float ExtraHpPercent { get; set; }
	float ExtraRecPercent { get; set; }
	float ExtraAtkPercent { get; set; }
	float ExtraCriticalRate { get; set; }
	float ExtraFeaturingPointPercent { get; set; }
	float ExtraExpPercent { get; set; }
	float ExtraCoinsPercent { get; set; }
	int FeaturingPoint { get; set; }

	//// Buff
	float DefendPercent { get; set; }

	PlayerData Build();
}
