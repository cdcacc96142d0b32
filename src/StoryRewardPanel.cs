/*
 * Pop-up that shows a story reward's image and name. Input is ignored until its scale-in tween
 * ends. The first tap or click then plays the tween backwards, and when that finishes the panel is
 * destroyed and unused assets are unloaded.
 */
using UnityEngine;

public class StoryRewardPanel : BaseMonoBehaviour {
    public const string PREFAB_RESOURCE = "Story/StoryRewardPanel";

    public UI2DSprite image;

    public UILabel itemName;

    private bool isClicked;

    private bool clickable;

    private TweenScale tweenScale;

    public static StoryRewardPanel Show(GameObject root, Sprite image, string itemName) {
        // Loads the prefab from Resources and adds it under root. The label and image are set
        // here, before the new panel's Start runs.
        GameObject newObj = NGUITools.AddChild(root, Resources.Load<GameObject>(PREFAB_RESOURCE));
        StoryRewardPanel newInstance = newObj.GetComponent<StoryRewardPanel>();
        newInstance.itemName.text = itemName;
        newInstance.itemName.MakePixelPerfect();
        newInstance.image.sprite2D = image;
        newInstance.image.MakePixelPerfect();
        return newInstance;
    }

    private void Start() {
        clickable = false;
        tweenScale = GetComponent<TweenScale>();
        tweenScale.SetOnFinished(delegate {
            clickable = true;
        });
    }

    private void Update() {
        if (clickable) {
            if (!isClicked) {
                // Any frame with exactly one touch counts, not only the frame where a touch
                // begins.
                if (Input.touchCount == 1 || Input.GetMouseButtonDown(0)) {
                    isClicked = true;
                }
            } else {
                // Runs on the frame after the click. Clearing clickable first makes the reverse
                // play and its finish handler get set only once.
                clickable = false;
                tweenScale.PlayReverse();
                tweenScale.SetOnFinished(delegate {
                    Destroy(gameObject);
                    Resources.UnloadUnusedAssets();
                });
            }
        }
    }
}
