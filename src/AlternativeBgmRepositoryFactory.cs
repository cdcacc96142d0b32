/*
 * Returns whatever DynamicSingleton<AlternativeBgmRepositoryHolder>.Instance gives, rather than
 * building a new repository.
 */
using UnityEngine;

public static class AlternativeBgmRepositoryFactory {
	
	public static AlternativeBgmRepository Get() {
		return DynamicSingleton<AlternativeBgmRepositoryHolder>.Instance;
	}
	
}
