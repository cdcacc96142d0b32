/*
 * Declares fetching story conversations for a stage id, plus a Close call.
 */
using System.Collections.Generic;

public interface AfterStageStoryRepository {

	List<StoryConversation> FindByStageId(int stageId);
	void Close();
}
