/// [WIKI] Passive Skill
public interface PassiveSkill
{
	/// <summary>
	/// Gets the game, player and enemy builders plus the context, and may adjust any of them.
	/// </summary>
	void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext);
}
