/*
 * On a PatchManager touch, plays this object's audio and runs a timed sequence. All gem lights
 * turn white; one second later they turn black and the gems are hidden; 2.3 seconds after that,
 * the main map scene loads.
 */
using System.Collections;
using UnityEngine;

public class OpeningGems : BaseMonoBehaviour {
    public GemParticle[] gemParticles;

    private void Start() {
        PatchManager patchManager = FindObjectOfType(typeof (PatchManager)) as PatchManager;
        patchManager.onTouchListeners += OnTouch;
    }

    private void OnTouch() {
        audio.Play();
        StartCoroutine(Animation());
    }

    private IEnumerator Animation() {
        for (int i = 0; i < gemParticles.Length; i++) {
            gemParticles[i].light.startColor = Color.white;
        }

        yield return new WaitForSeconds(1f);

        for (int i = 0; i < gemParticles.Length; i++) {
            gemParticles[i].light.startColor = Color.black;
            gemParticles[i].gem.renderer.enabled = false;
        }

        yield return new WaitForSeconds(2.3f);

        // 메인 맵 씬으로 옮겨간다
        DynamicSingleton<SceneLoader>.Instance.LoadMainMapScene();
    }
}

/// <summary>
/// Pairs a gem's particle system with the light particle system whose start colour the sequence
/// changes.
/// </summary>
[System.Serializable]
public class GemParticle {
    public ParticleSystem gem;
    public ParticleSystem light;
}
