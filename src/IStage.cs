/// <summary>
/// A playable stage: identity, rounds, stamina or fixed cost, config resource, and a check against
/// user progress.
/// </summary>
public interface IStage
{
	int Id { get; }

	string Name { get; }

	int Rounds { get; }

	int Stamina { get; }

	string ChapterName { get; }

	string ConfigResource { get; }

	StageType StageType { get; }

	ExcludeType ExcludeType { get; }

	bool IsCurrentStage(UserProgress userProgress);

	int FixedCost { get; }

	bool IsFixedCost { get; }
}
