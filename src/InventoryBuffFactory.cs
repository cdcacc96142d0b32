/// <summary>
/// Contract for turning an inventory buff config into a Buff.
/// </summary>
public interface InventoryBuffFactory
{
	Buff Get(InventoryBuffConfig config);
	
	void Close();
}

public enum InventoryBuffTemplate
{
	CustomGameStatusPercent,
	CustomGameTime,
	CustomFeverComboStep,
	ExtraDrop,
	GenreBonusDamage
}
