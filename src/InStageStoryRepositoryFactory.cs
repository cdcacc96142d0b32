/// <summary>
/// Builds a fresh flat-file in-stage story repository on each call, using one data file for main
/// stages and another for side-story stages.
/// </summary>
public static class InStageStoryRepositoryFactory {
	public const string inStageStoryFilename = "FgQkVZ2PIREPR0";
	public const string sideStoryInStageStoryFilename = "3Z9GoSaKw5";

	public static InStageStoryRepository<Stage> Get() {
		return new FlatFileInStageStoryRepository<Stage>(inStageStoryFilename);
	}

	public static InStageStoryRepository<SideStoryStage> GetSideStory() {
		return new FlatFileInStageStoryRepository<SideStoryStage>(sideStoryInStageStoryFilename);
	}
}
