/*
 * Image loader for the tutorial, exposed as a singleton component that returns itself from Get.
 * Medium character art is loaded synchronously from Resources by character name. Every other image
 * kind is downloaded with WWW from a URL built by Keys and then handed to the callback, with null
 * on error. Each public Load method only starts the matching coroutine, so callbacks for downloads
 * arrive on later frames.
 */
using UnityEngine;
using System.Collections;

public class TutorialImageLoader : BaseMonoBehaviour, Factory<ImageLoader>, ImageLoader {

    private static TutorialImageLoader instance;

    /// <summary>
    /// Resolves the instance lazily: it searches the scene first, creates a new GameObject only if
    /// none is found, and keeps the result cached until OnDestroy clears it.
    /// </summary>
    public static TutorialImageLoader Instance {
        get {
            if (instance == null) {
                instance = GameObject.FindObjectOfType<TutorialImageLoader>();
                if (instance == null) {
                    GameObject gameObject = new GameObject("TutorialImageLoader");
                    instance = gameObject.AddComponent<TutorialImageLoader>();
                }
            }
            return instance;
        }
    }

    void OnDestroy() {
        instance = null;
    }

    public ImageLoader Get() {
        return this;
    }

    /// <summary>
    /// Runs synchronously up to its yield, so the callback fires before LoadCharacterMedium
    /// returns; a missing resource logs an error and passes null.
    /// </summary>
    private IEnumerator _LoadCharacterMedium(Character character, System.Action<Texture2D> callback) {

        Texture2D texture = Resources.Load<Texture2D>("Tutorial/Prefabs/PatchTutorial/" + character.Name);
        if(texture == null) {
            Debug.LogError("Didn't find the texture");
            callback(null);
        } else {
            callback(texture);
        }

        yield return null;
    }

    private IEnumerator _LoadCharacterLarge(Character character, System.Action<Texture2D> callback) {
        string imagePath = Keys.GetCharacterImageLargeUrl(character.Details);

        WWW www = new WWW(imagePath);
        
        // Yielding the WWW suspends the coroutine until the download finishes or fails; error is
        // non-null on failure, and the callback then gets null instead of a texture.
        yield return www;

        if (www.error != null) {
            Debug.LogError(www.error);
            callback(null);
        } else {
            callback(www.texture);
        }

        // Dispose runs only after the callback has returned.
        www.Dispose();
    }

    /// <summary>
    /// Pixels per world unit for sprites built from medium phantom key images; at 72, a
    /// 144-pixel-wide image spans 2 units.
    /// </summary>
    public float pixelsToUnits = 72.0f;

    private IEnumerator _LoadPhantomKeyMedium(EnemyDetails enemy, System.Action<Sprite> callback) {
        string imagePath = Keys.GetPhantomKeyImageMediumUrl(enemy);

        WWW www = new WWW(imagePath);
        
        yield return www;

        if (www.error != null) {
            Debug.LogError(www.error);
            callback(null);
        } else {
            // The sprite covers the whole texture, has its pivot at the center (0.5, 0.5), and
            // uses pixelsToUnits for scale.
            callback(Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f), pixelsToUnits));
        }

        www.Dispose();
    }

    private IEnumerator _LoadPhantomKeySmall(EnemyDetails enemy, System.Action<Texture2D> callback) {
        string imagePath = Keys.GetPhantomKeyImageSmallUrl(enemy);

        WWW www = new WWW(imagePath);

        yield return www;

        if (www.error != null) {
            Debug.LogError(www.error);
            callback(null);
        } else {
            callback(www.texture);
        }

        www.Dispose();
    }

    private IEnumerator _LoadPhantomKeyLarge(PhantomKey phantomKey, System.Action<Texture2D> callback) {
        // The large phantom key image is addressed by the key's EnemyUid, while the small and
        // medium ones take enemy details.
        string imagePath = Keys.GetPhantomKeyImageLargeUrl(phantomKey.EnemyUid);

        WWW www = new WWW(imagePath);

        yield return www;

        if (www.error != null) {
            Debug.LogError(www.error);
            callback(null);
        } else {
            callback(www.texture);
        }

        www.Dispose();
    }

    private IEnumerator _LoadBatonLarge(Baton baton, System.Action<Texture2D> callback) {
        string imagePath = Keys.GetBatonImageLargelUrl(baton.Details);

        WWW www = new WWW(imagePath);

        yield return www;

        if (www.error != null) {
            Debug.LogError(www.error);
            callback(null);
        } else {
            callback(www.texture);
        }

        www.Dispose();
    }

    private IEnumerator _LoadItemImage(ItemDetails itemDetails, System.Action<Texture2D> callback) {
        string imagePath = Keys.GetItemImageUrl(itemDetails);

        WWW www = new WWW(imagePath);

        yield return www;

        if (www.error != null) {
            Debug.LogError(www.error);
            callback(null);
        } else {
            callback(www.texture);
        }

        www.Dispose();
    }

    /// <summary>
    /// Each public loader only starts its coroutine and returns at once; results arrive through the
    /// callback alone.
    /// </summary>
    public void LoadCharacterMedium(Character character, System.Action<Texture2D> callback) {
        StartCoroutine(_LoadCharacterMedium(character, callback));
    }

    public void LoadCharacterLarge(Character character, System.Action<Texture2D> callback) {
        StartCoroutine(_LoadCharacterLarge(character, callback));
    }

    public void LoadPhantomKeyMedium(EnemyDetails enemy, System.Action<Sprite> callback) {
        StartCoroutine(_LoadPhantomKeyMedium(enemy, callback));
    }

    public void LoadPhantomkeyTriggerImage(EnemyDetails enemy, System.Action<Sprite> callback) {
    }

    public void LoadPhantomKeyLarge(PhantomKey phantomKey, System.Action<Texture2D> callback) {
        StartCoroutine(_LoadPhantomKeyLarge(phantomKey, callback));
    }

    public void LoadItemImage(ItemDetails itemDetails, System.Action<Texture2D> callback) {
        StartCoroutine(_LoadItemImage(itemDetails, callback));
    }

    public void LoadBatonLarge(Baton baton, System.Action<Texture2D> callback) {
        StartCoroutine(_LoadBatonLarge(baton, callback));
    }


    public void LoadPhantomKeySmall(EnemyDetails enemy, System.Action<Texture2D> callback) {
        StartCoroutine(_LoadPhantomKeySmall(enemy, callback));
    }
}
