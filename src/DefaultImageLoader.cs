/*
 * Fetches character, phantom key, baton and item images on coroutines and passes each result to a
 * callback. Every loader follows one pattern: build a URL through Keys, wait for the WWW request,
 * on error log it and call back with null, otherwise call back with the texture, then dispose the
 * request. The two phantom key loaders that deliver Sprites wrap the texture in a centre-pivoted
 * sprite scaled by pixelsToUnits. Instance keeps one cached loader, found in the scene or created
 * on demand, and OnDestroy clears that cache.
 */
using UnityEngine;
using System.Collections;

public class DefaultImageLoader : BaseMonoBehaviour, Factory<ImageLoader>, ImageLoader
{
    /// <summary>
    /// Pixels per world unit for the sprites made here; because this is a public field on a
    /// MonoBehaviour, a value set in the Inspector replaces the default of 72.
    /// </summary>
    public float pixelsToUnits = 72;
    private static DefaultImageLoader instance;
    public static DefaultImageLoader Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<DefaultImageLoader>();
                if (instance == null)
                {
                    GameObject go = new GameObject("DefaultImageLoader");
                    instance = go.AddComponent<DefaultImageLoader>();
                }
            }
            return instance;
        }
    }

    void OnDestroy()
    {
        instance = null;
    }

    #region Factory implementation
    /// <summary>
    /// Returns this same component, so the factory and the loader are one object.
    /// </summary>
    public ImageLoader Get()
    {
        return this;
    }
    #endregion

    private IEnumerator _LoadCharacterMedium(Character character, System.Action<Texture2D> callback)
    {
        string imagePath = Keys.GetCharacterImageMediumUrl(character.Details);
        var www = new WWW(imagePath);
        // Suspends until the download finishes; yielding the WWW object directly means no manual
        // polling is needed.
        yield return www;

        if (www.error != null)
        {
            Debug.LogError(www.error);
            callback(null);
        }
        else
        {
            // The callback runs synchronously, before the request is disposed at the end of the
            // coroutine.
            callback(www.texture);
        }

        www.Dispose();
    }

    private IEnumerator _LoadCharacterLarge(Character character, System.Action<Texture2D> callback)
    {
        string imagePath = Keys.GetCharacterImageLargeUrl(character.Details);
        var www = new WWW(imagePath);
        yield return www;

        if (www.error != null)
        {
            Debug.LogError(www.error);
            callback(null);
        }
        else
        {
            callback(www.texture);
        }

        www.Dispose();
    }

    private IEnumerator _LoadPhantomKeyMedium(EnemyDetails enemy, System.Action<Sprite> callback)
    {
        string imagePath = Keys.GetPhantomKeyImageMediumUrl(enemy);
        var www = new WWW(imagePath);
        yield return www;
        
        if (www.error != null)
        {
            // A missing phantom key image is logged only as a warning, while the texture loaders
            // log errors.
            Debug.LogWarning(www.error);
            callback(null);
        }
        else
        {
            // The rectangle covers the whole texture and the pivot (0.5, 0.5) centres it; at the
            // default 72 pixels per unit, a 144-pixel-wide image spans 2 world units.
            callback(Sprite.Create(www.texture, new Rect(0f, 0f, (float) www.texture.width, (float) www.texture.height), new Vector2(0.5f, 0.5f), pixelsToUnits));
        }
        
        www.Dispose();
    }

    private IEnumerator _LoadPhantomkeyTriggerImage(EnemyDetails enemy, System.Action<Sprite> callback)
    {
        string imagePath = Keys.GetPhantomKeyImageTriggerUrl(enemy);
        var www = new WWW(imagePath);
        yield return www;

        if (www.error != null)
        {
            Debug.LogWarning(www.error);
            callback(null);
        }
        else
        {
            callback(Sprite.Create(www.texture, new Rect(0f, 0f, (float) www.texture.width, (float) www.texture.height), new Vector2(0.5f, 0.5f), pixelsToUnits));
        }

        www.Dispose();
    }

    private IEnumerator _LoadPhantomKeySmall(EnemyDetails enemy, System.Action<Texture2D> callback)
    {
        string imagePath = Keys.GetPhantomKeyImageSmallUrl(enemy);
        var www = new WWW(imagePath);
        yield return www;

        if (www.error != null)
        {
            Debug.LogError(www.error);
            callback(null);
        }
        else
        {
            callback(www.texture);
        }

        www.Dispose();
    }

    private IEnumerator _LoadPhantomKeyLarge(PhantomKey phantomKey, System.Action<Texture2D> callback)
    {
        // Unlike the other phantom key loaders, this one builds the URL from the key's EnemyUid
        // rather than from EnemyDetails.
        string imagePath = Keys.GetPhantomKeyImageLargeUrl(phantomKey.EnemyUid);
        var www = new WWW(imagePath);
        yield return www;

        if (www.error != null)
        {
            Debug.LogError(www.error);
            callback(null);
        }
        else
        {
            callback(www.texture);
        }

        www.Dispose();
    }

    private IEnumerator _LoadBatonLarge(Baton baton, System.Action<Texture2D> callback)
    {
        string imagePath = Keys.GetBatonImageLargelUrl(baton.Details);
        var www = new WWW(imagePath);
        yield return www;

        if (www.error != null)
        {
            Debug.LogError(www.error);
            callback(null);
        }
        else
        {
            callback(www.texture);
        }

        www.Dispose();
    }

    private IEnumerator _LoadItemImage(ItemDetails itemDetails, System.Action<Texture2D> callback)
    {
        string imagePath = Keys.GetItemImageUrl(itemDetails);
        var www = new WWW(imagePath);
        yield return www;
        
        if (www.error != null)
        {
            Debug.LogError(www.error);
            callback(null);
        }
        else
        {
            callback(www.texture);
        }
        
        www.Dispose();
    }

    /// <summary>
    /// Each public Load method only starts the matching coroutine and returns at once; the result
    /// arrives later through the callback, and every call issues its own request.
    /// </summary>
    public void LoadCharacterMedium(Character character, System.Action<Texture2D> callback)
    {
        StartCoroutine(_LoadCharacterMedium(character, callback));
    }

    public void LoadCharacterLarge(Character character, System.Action<Texture2D> callback)
    {
        StartCoroutine(_LoadCharacterLarge(character, callback));
    }

    public void LoadPhantomKeyMedium(EnemyDetails enemy, System.Action<Sprite> callback)
    {
        StartCoroutine(_LoadPhantomKeyMedium(enemy, callback));
    }

    public void LoadPhantomkeyTriggerImage(EnemyDetails enemy, System.Action<Sprite> callback)
    {
        StartCoroutine(_LoadPhantomkeyTriggerImage(enemy, callback));
    }

    public void LoadPhantomKeyLarge(PhantomKey phantomKey, System.Action<Texture2D> callback)
    {
        StartCoroutine(_LoadPhantomKeyLarge(phantomKey, callback));
    }

    public void LoadItemImage(ItemDetails itemDetails, System.Action<Texture2D> callback)
    {
        StartCoroutine(_LoadItemImage(itemDetails, callback));
    }

    public void LoadBatonLarge(Baton baton, System.Action<Texture2D> callback)
    {
        StartCoroutine(_LoadBatonLarge(baton, callback));
    }

    public void LoadPhantomKeySmall(EnemyDetails enemy, System.Action<Texture2D> callback)
    {
        StartCoroutine(_LoadPhantomKeySmall(enemy, callback));
    }
}
