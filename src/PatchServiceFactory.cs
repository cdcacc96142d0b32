/*
 * Reuses any loaded object implementing PatchService; otherwise instantiates the PatchService
 * prefab from Resources and returns its component.
 */
using UnityEngine;

public static class PatchServiceFactory {
	public static PatchService Get() {
		var service = BaseMonoBehaviour.FindObjectOfInterface<PatchService>();
		if (service == null) {
			var prefab = Resources.Load<GameObject>("PatchService");
			var obj = Object.Instantiate(prefab) as GameObject;
			return obj.GetInterfaceComponent<PatchService>();
		}
		else {
			return service;
		}
	}
}
