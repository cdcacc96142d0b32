/// <summary>
/// Lazily creates one shared factory whose Get returns DataManager's Inventory when available,
/// otherwise one built by FactoryFactory.
/// </summary>
public class InventoryFactory : Factory<Inventory>
{
	private static InventoryFactory instance;

	public InventoryFactory()
	{
	}

	public static InventoryFactory Instance
	{
		get 
		{
			if ( instance == null )
			{
				instance = new InventoryFactory();
			}
			return instance;
		}
	}
	
	public Inventory Get()
	{
		// DataManager.Instance is read only after this check.
		if ( DataManager.InstanceExists )
		{
			return DataManager.Instance.Inventory;
		}
		else
		{
			return FactoryFactory.Get<Inventory>();
		}
	}
}
