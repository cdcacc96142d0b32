using System;
using SimpleJSON;

public interface TesterService
{
    void Register(string testerId, Action<string> callback);
    void PlayTestStage(string testerId, Action<string, JSONNode> callback);
}
