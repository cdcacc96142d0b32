/// <summary>
/// Phases of play: world map, battle, and loading of stages or results.
/// </summary>
public enum GameState
{
	WorldMap,
	InBattle,
	LoadingResult,
	LoadingBattleStage
}
