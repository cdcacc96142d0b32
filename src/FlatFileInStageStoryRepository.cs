/*
 * Reads a decrypted file holding one JSON conversation per line into a list, then filters that
 * list by stage, phantom key sequence and story event. The type parameter only fixes which kind of
 * stage the query accepts; stage.Id is the only part of the stage that the query reads.
 */
using System.IO;
using System.Collections.Generic;

public class FlatFileInStageStoryRepository <T> : InStageStoryRepository <T>
	where T : BaseStage
{
	private List<StoryConversation> data;

	public FlatFileInStageStoryRepository (string filename)
	{
		string filepath = Keys.GetPathFilePath (filename);
		string jsonStr = Player.DecryptFile (filepath);
		using (StringReader reader = new StringReader (jsonStr))
		{
			this.data = new List<StoryConversation> ();
			string line;
			while ((line = reader.ReadLine ()) != null)
			{
				// Blank lines are skipped, and every other line must hold one complete JSON object
				// for FromJSON.
				if (!string.IsNullOrEmpty (line))
				{
					StoryConversation conversation = StoryConversation.FromJSON (line);
					this.data.Add (conversation);
				}
			}
		}
	}

	/// <summary>
	/// Linear scan that returns matches in file order in a new list, which is empty when nothing
	/// matches.
	/// </summary>
	public List<StoryConversation> FindByStageAndPhantomKeySequenceAndEvent (T stage, int phantomKeySequence, StoryEvent storyEvent)
	{
		List<StoryConversation> conversations = new List<StoryConversation> ();
		for (int i = 0; i < data.Count; i++)
		{
			StoryConversation conversation = data [i];
			if (conversation.StageId == stage.Id
				&& conversation.PhantomKeySequence == phantomKeySequence
				&& conversation.StoryEvent.Equals (storyEvent)) {
				conversations.Add (conversation);
			}
		}
		return conversations;
	}

	#region Closeable implementation
	public void Close ()
	{
		// A second Close does nothing because data is already null.
		if (this.data != null)
		{
			this.data.Clear ();	
			this.data = null;
		}
	}
	#endregion
}
