/*
 * Holds a loading UI panel kept alive across scene loads, and fades it out and destroys it on
 * request.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class LoadingUIRoot : DynamicSingleton<LoadingUIRoot> {
	
	private UIPanel panel;

	protected override void OnAwake() {
		panel = GetComponent<UIPanel>();
		SceneLoader.DontDestroyOnLoad(gameObject);
	}
	
	public static bool Show() {
		// InstanceExists is read before Instance is touched. The result is true only if no
		// instance existed before the call and Instance then returns one.
		return !InstanceExists && Instance != null;
	}
	
	public static IEnumerator FadeOut(float time) {
		Debug.Log("LoadingUIRoot fade out, time:" + time);
		if (InstanceExists)
			yield return Instance.StartCoroutine(Instance._FadeOut(time));
	}
	
	private IEnumerator _FadeOut(float time) {
		float t = 1.0f;
		// Alpha drops by deltaTime/time each frame. With time 0.5 at 60 fps that is about 30
		// frames, and then the object is destroyed.
		while (t > 0.0f) {
			t -= Time.deltaTime/time;
			panel.alpha = t;
			yield return null;
		}
		Destroy(gameObject);
	}
}
