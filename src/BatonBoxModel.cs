/// <summary>
/// Four box models, from COPPER_BOX through SILVER_BOX and GOLD_BOX to EPIC_BOX.
/// </summary>
public enum BatonBoxModel {
	COPPER_BOX, SILVER_BOX, GOLD_BOX, EPIC_BOX
}
