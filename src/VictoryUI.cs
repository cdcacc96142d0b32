/*
 * Victory sequence run as a coroutine Start. It fades a backdrop in, waits for the fade to finish,
 * starts the victory music and effect, waits delayAfterEffect, then fades the background and text
 * in.
 */
using System.Collections;
using UnityEngine;

public class VictoryUI : BaseMonoBehaviour {
    public float delayAfterEffect;
    public float graphicsFadeTime;
    public UITexture background;
    public UILabel victoryText;
    public GameObject screenBackdropPrefab;

    IEnumerator Start() {
        // The objects tagged Top_UIRoot and Victory_Fx must exist, because their results are used
        // without a null check.
        var root = GameObject.FindWithTag("Top_UIRoot");
        var effect = GameObject.FindWithTag("Victory_Fx").particleSystem;
        var go = NGUITools.AddChild(root, screenBackdropPrefab);
        ScreenBackdrop screenBackdrop = go.GetComponent<ScreenBackdrop>();
        screenBackdrop.FadeIn(.5f);

        while(screenBackdrop.IsFading) {
            yield return null;
        }

        BgmController.Instance.FadeInVictoryTrack();
        effect.Play();
        yield return new WaitForSeconds(delayAfterEffect);
        Color color = new Color(1, 1, 1, 0);
        background.gameObject.SetActive(true);
        victoryText.gameObject.SetActive(true);
        float t = 0;
        while(t < 1.0f) {
            // t grows by frame time divided by graphicsFadeTime. For example, with 2 s at 60 fps
            // it rises by about 0.0083 per frame and reaches 1 after roughly 120 frames.
            t += Time.deltaTime / graphicsFadeTime;
            color.a = t;
            background.color = color;
            victoryText.color = color;
            yield return null;
        }
    }
}
