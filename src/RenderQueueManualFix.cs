/*
 * Offers on-demand helpers for a hierarchy: setting the render queue on the materials of child
 * renderers, removing this component from the object and its children, and switching looping on
 * child particle systems. Each helper logs how many components it found.
 */
using UnityEngine;

public class RenderQueueManualFix : MonoBehaviour
{
	public int queue = 3042;

	private ParticleSystem effect;

	public void Execute ()
	{
		Renderer[] rs = GetComponentsInChildren<Renderer> ();
		Debug.Log ("found renderer: " + rs.Length);
		for (int i = 0; i < rs.Length; i++) {
			// sharedMaterial changes the material itself, so every renderer that shares it is
			// affected, and no per-renderer copies are made.
			rs [i].sharedMaterial.renderQueue = queue;
		}
	}

	public void DeleteScripts ()
	{
		// The results include this component itself, so the call also removes the component that
		// runs it.
		RenderQueueManualFix[] scrs = GetComponentsInChildren<RenderQueueManualFix> ();
		Debug.Log ("found scripts: " + scrs.Length);
		for (int i = 0; i < scrs.Length; i++) {
			DestroyImmediate (scrs [i]);
		}
	}

	public void EffectsLoop (bool _loop)
	{
		ParticleSystem[] es = GetComponentsInChildren<ParticleSystem> ();
		Debug.Log ("found effects: " + es.Length);
		for (int i = 0; i < es.Length; i++) {
			es [i].loop = _loop;
		}
	}

	public ParticleSystem Effect {
		get {
			if (effect == null) {
				effect = transform.GetComponent<ParticleSystem> ();
			}
			return effect;
		}
	}
}
