/*
 * Creates flat-file after-stage story repositories: Get reads the main story file and GetSideStory
 * the side-story file, each call building a new repository.
 */
using UnityEngine;

public static class AfterStageStoryRepositoryFactory {
	
    public const string afterStageStoryFilename = "1XT7DK60e3cvGu";
	public const string sideStoryAfterStageStoryFilename = "QTcMTq7cyf";
	
	public static AfterStageStoryRepository Get() {
		return new FlatFileAfterStageStoryRepository(afterStageStoryFilename);
	}
	
	public static AfterStageStoryRepository GetSideStory() {
		return new FlatFileAfterStageStoryRepository(sideStoryAfterStageStoryFilename);
	}
		
}
