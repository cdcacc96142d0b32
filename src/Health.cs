/// <summary>
/// Hit-point contract with current and maximum Hp, a percentage, and int-returning damage and cure
/// calls.
/// </summary>
public interface Health
{
	void FullHp();

	bool IsHpFull { get; }

	int Hp { get; }

	int MaxHp { get; }

	float HpPercent { get; }

	bool IsDeath { get; }

	int TakeDamage(int damage);

	int Cure(int cure);
}
