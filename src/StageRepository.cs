using System.Collections.Generic;

public interface StageRepository
{
	Stage FindById(int id);
	bool IsPassed(Stage stage);
	List<Stage> FindStagesByRegionAndChapter(Region region, Chapter chapter);
	List<Chapter> FindChaptersByRegion(Region region);
	bool IsNew(Region region);
	bool HasRegion(Region region);
	/// <summary>
	/// Returns the stage after the last passed one, or null when every stage is passed.
	/// </summary>
	Stage FindCurrentStage();
}
