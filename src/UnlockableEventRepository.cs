using System.Collections.Generic;

public interface UnlockableEventRepository
{
	List<EventDetails> FindAllUnlocked(StageRepository stageRepository);
	void Close();
}
