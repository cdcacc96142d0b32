/*
 * Reuses any loaded object implementing GameService; otherwise instantiates the GameService prefab
 * from Resources and returns its component.
 */
using UnityEngine;

public static class GameServiceFactory {
	public static GameService Get() {
		var service = BaseMonoBehaviour.FindObjectOfInterface<GameService>();
		if (service == null) {
			var prefab = Resources.Load<GameObject>("GameService");
			var obj = Object.Instantiate(prefab) as GameObject;
			return obj.GetInterfaceComponent<GameService>();
		}
		else {
			return service;
		}
	}
}
