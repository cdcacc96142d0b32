/*
 * On each PatchManager touch, waits one second and then hides the renderers of this object's
 * particle system and of miniLight.
 */
using System.Collections;
using UnityEngine;

public class OpeningGemGlowing : BaseMonoBehaviour {
    public ParticleSystem miniLight;

    private void Start() {
        PatchManager patchManager = FindObjectOfType(typeof (PatchManager)) as PatchManager;
        patchManager.onTouchListeners += OnTouch;
    }

    private void OnTouch() {
        StartCoroutine(Animation());
    }

    private IEnumerator Animation() {
        yield return new WaitForSeconds(1f);

        particleSystem.renderer.enabled = false;
        miniLight.renderer.enabled = false;
    }
}
