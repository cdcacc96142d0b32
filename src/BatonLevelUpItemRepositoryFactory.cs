/*
 * Each call builds a new flat-file repository; the class is marked obsolete.
 */
using UnityEngine;

[System.Obsolete]
public static class BatonLevelUpItemRepositoryFactory {
	
	public static BatonLevelUpItemRepository Get() {
		return new FlatFileBatonLevelUpItemRepository();
	}
		
}
