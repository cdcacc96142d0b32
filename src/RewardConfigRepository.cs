/// <summary>
/// Id lookups with Close for reward configs and rewards, plus reward tiers from Gold to Stone.
/// </summary>
public interface RewardConfigDetailsRepository
{
	RewardConfigDetails FindById(int id);
	
	void Close();
}

public interface RewardDetailsRepository
{
	RewardDetails FindById(int id);

	void Close();
}

public enum RewardLevel
{
	Gold,
	Silver,
	Copper,
	Stone
}
