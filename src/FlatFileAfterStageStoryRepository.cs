/*
 * Reads every story conversation from a decrypted file into memory in the constructor, one JSON
 * object per non-empty line. Answers queries by stage id.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class FlatFileAfterStageStoryRepository : AfterStageStoryRepository
{
    private List<StoryConversation> data;

    public FlatFileAfterStageStoryRepository(string filename)
    {
        string path = Keys.GetPathFilePath(filename);
        string data = Player.DecryptFile(path);
        using (StringReader reader = new StringReader(data))
        {
            this.data = new List<StoryConversation>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    StoryConversation conversation = StoryConversation.FromJSON(line);
                    this.data.Add(conversation);
                }
            }
        }

    }

    /// <summary>
    /// A linear scan in file order; an unknown stage id gives an empty list, never null.
    /// </summary>
    public List<StoryConversation> FindByStageId(int stageId)
    {
        List<StoryConversation> ret = new List<StoryConversation>();
        for (int i = 0; i < data.Count; i++)
        {
            if (data[i].StageId == stageId)
            {
                ret.Add(data[i]);
            }
        }
        return ret;
    }
    
    public void Close()
    {
        // After Close the list is null, so no lookup and no second Close may follow it.
        data.Clear();
        data = null;
    }
}
