/*
 * Runs the defeat screen as a coroutine. It plays the lose effect if one is tagged, adds a
 * backdrop under the top UI root and fades in the defeat track. It then waits for the backdrop
 * fade to end and fades the background and text in together.
 */
using System.Collections;
using UnityEngine;
public class DefeatedUI : BaseMonoBehaviour
{
    public float graphicsFadeTime;
    public UITexture background;
    public UILabel defeatedText;
    public GameObject screenBackdropPrefab;

    IEnumerator Start()
    {
        GameObject go = GameObject.FindWithTag("Lose_Fx");
        if (go != null)
        {
            go.particleSystem.Play();
        }

        //You must use the TOP_UIRoot
        GameObject root = GameObject.FindWithTag("Top_UIRoot");
        go = root.AddChild(screenBackdropPrefab);
        Singleton<BgmController>.Instance.FadeInDefeatedTrack();
        ScreenBackdrop screenBackdrop = go.GetComponent<ScreenBackdrop>();
        screenBackdrop.FadeIn(0.5f);

        while (screenBackdrop.IsFading)
        {
            yield return null;
        }

        Color c = new Color(1, 1, 1, 0);

        background.gameObject.SetActive(true);
        defeatedText.gameObject.SetActive(true);

        float t = 0;
        while (t < 1)
        {
            // t grows by deltaTime divided by graphicsFadeTime, so with graphicsFadeTime 2 at 60
            // frames per second, full alpha takes about 120 frames.
            t += Time.deltaTime / graphicsFadeTime;
            c.a = t;
            background.color = c;
            defeatedText.color = c;

            yield return null;
        }
    }
}
