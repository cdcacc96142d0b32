/// <summary>
/// Names the stats tracked for battle and rewards, from Hp and Atk to phantom-key values.
/// </summary>
public enum GameStatus
{
	ComboFadeTime,
	Hp,
	Atk,
	Rec,
	Cri,
	CriRate,
	FeverBonus,
	SkillDuration,
	FeaturingPoint,
	Exp,
	Coins,
	Defend,
	PhantomCd,
	PhantomHp,
	PhantomAtk,
	PhantomKeySkillDuration
}
