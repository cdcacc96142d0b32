/*
 * Walks side stories downward through their chapters to each chapter's stages, with lookups by
 * stage id and for the current stage.
 */
using System.Collections.Generic;

public interface SideStoryStageRepository
{
	SideStoryStage FindSideStoryStageById(int id);
	List<SideStory> FindAllSideStories();
	List<Chapter> FindChaptersBySideStory(SideStory sideStory);
	List<SideStoryStage> FindSideStoryStagesByChapter(Chapter chapter);
	SideStoryStage FindCurrentStage(SideStory sideStory);

}
