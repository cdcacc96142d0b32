/// <summary>
/// Returns a new flat-file evolution item repository on every call.
/// </summary>
public static class EvolutionItemRepositoryFactory {
	public static EvolutionItemRepository Get() {
		return new FlatFileEvolutionItemRepository();
	}
}
