/*
 * Builds a solid black sprite the size of the widget and shows it fully transparent. Each
 * PatchManager touch then fades its alpha from 0 to 1 over fadeDuration seconds.
 */
using UnityEngine;

public class OpeningBackdrop : BaseMonoBehaviour {
    private UI2DSprite uiSprite2D;

    public float fadeDuration;
    private float time;
    private bool isFading;

    private void Start() {
        uiSprite2D = GetComponent<UI2DSprite>();

        var width = uiSprite2D.width;
        var height = uiSprite2D.height;
        // The texture is filled pixel by pixel, and Apply uploads it before the sprite is created
        // with a centred pivot.
        Texture2D tex = new Texture2D(width, height);
        for (int j = 0; j < width; j++) {
            for (int k = 0; k < height; k++) {
                tex.SetPixel(j, k, Color.black);
            }
        }
        tex.Apply();
        uiSprite2D.sprite2D = Sprite.Create(tex, new Rect(0, 0, width, height), Vector2.one / 2f);
        
        // The black tint starts at zero alpha, so the backdrop is invisible until the first touch.
        uiSprite2D.color = new Color(0, 0, 0, 0);

        PatchManager patchManager = FindObjectOfType(typeof (PatchManager)) as PatchManager;
        // Every touch restarts the fade from zero progress.
        patchManager.onTouchListeners += () => {
            isFading = true;
            time = 0f;
        };
    }

    private void Update() {
        if (isFading) {
            Color curColor = uiSprite2D.color;
            if (curColor.a < 1f) {
                // time is the fade progress from 0 to 1. With fadeDuration 2 at 60 frames per
                // second, each frame adds about 0.0083, so alpha reaches 1 after about two seconds
                // and the fade stops on the next frame.
                time += Time.deltaTime / fadeDuration;
                curColor.a = Mathf.Lerp(0f, 1f, time);
                uiSprite2D.color = curColor;
            } else {
                isFading = false;
            }
            
        }
    }
}
