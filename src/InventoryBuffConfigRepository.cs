/// <summary>
/// Finds inventory buff configs by id, with Close to release the repository.
/// </summary>
public interface InventoryBuffConfigRepository
{
	InventoryBuffConfig FindById(int id);
	
	void Close();
}
