using System.Collections.Generic;

/// <summary>
/// Generic over the stage type; T must derive from BaseStage, so each stage kind has its own
/// repository.
/// </summary>
public interface InStageStoryRepository<T> where T : BaseStage
{
	/// <summary>
	/// Finds the by stage and phantom key sequence and event.
	/// </summary>
	/// <returns>The by stage and phantom key sequence and event.</returns>
	/// <param name="stage">Stage.</param>
	/// <param name="phantomKeySequence">Phantom key sequence. >= 0</param>
	/// <param name="storyEvent">Story event.</param>
	List<StoryConversation> FindByStageAndPhantomKeySequenceAndEvent(T stage, int phantomKeySequence, StoryEvent storyEvent);
	/// <summary>
	/// Close ends use of the repository; lookups afterwards are not covered here.
	/// </summary>
	void Close();
}
