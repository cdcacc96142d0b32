/*
 * Fades the guiTexture's alpha between zero and maxBackDropAlphaValue with coroutines, and
 * isFading stays true while a fade runs.
 */
using UnityEngine;
using System.Collections;

public class BackDropUI : BaseMonoBehaviour
{
    public float backDropFadeInTime;
    public float backDropFadeOutTime;
    public float maxBackDropAlphaValue;

    public bool isFading { get; private set; }

    public void FadeIn()
    {
        StartCoroutine(FadeInAnimation());
    }

    public void FadeOut()
    {
        StartCoroutine(FadeOutAnimation());
    }

    IEnumerator FadeInAnimation()
    {
        isFading = true;

        float t = 0;

        // t grows by frame time divided by fade time, so 0.1 s frames with a 0.5 s fade give steps
        // of 0.2. Mathf.Lerp clamps t, so the last pass sets alpha exactly to the target.
        while (t <= 1)
        {
            t += TimeManager.deltaTime / backDropFadeInTime;

            Color c = guiTexture.color;
            c.a = Mathf.Lerp(0f, maxBackDropAlphaValue, t);
            guiTexture.color = c;

            yield return null;
        }

        isFading = false;
    }

    IEnumerator FadeOutAnimation()
    {
        isFading = true;

        float t = 0;

        while (t <= 1)
        {
            t += TimeManager.deltaTime / backDropFadeOutTime;

            Color c = guiTexture.color;
            c.a = Mathf.Lerp(maxBackDropAlphaValue, 0f, t);
            guiTexture.color = c;

            yield return null;
        }

        isFading = false;
    }
}
