/*
 * Downloads one small image for each distinct baton details entry, packs the downloaded textures
 * into a single atlas and hands out one sprite per details. Load clears IsDone and starts the
 * _Load coroutine on the supplied behaviour. The coroutine fetches the images one after another,
 * then packs them and fills map before it sets IsDone. GetSprite reads from map, so callers poll
 * IsDone first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BatonSpriteProvider : SpriteProvider<Baton>
{
    private Texture2D atlas;

    private Dictionary<BatonDetails, Sprite> map;

    private bool isDone;

    /// <summary>
    /// Pixels per world unit passed to Sprite.Create; at 72, an image 144 pixels wide spans two
    /// units.
    /// </summary>
    public float pixelsToUnits = 72;

    /// <summary>
    /// Runs the loading coroutine through StartCoroutine.
    /// </summary>
    private BaseMonoBehaviour behaviour;

    public BatonSpriteProvider(BaseMonoBehaviour behaviour)
    {
        this.behaviour = behaviour;
    }

    public void Load(List<Baton> items)
    {
        this.isDone = false;
        behaviour.StartCoroutine(_Load(items));
    }

    public bool IsDone
    {
        get
        {
            return isDone;
        }
    }

    IEnumerator _Load(List<Baton> items)
    {
        // Batons are deduplicated by their details, so three batons where two share details
        // trigger only two downloads.
        HashSet<BatonDetails> batonsDetails = new HashSet<BatonDetails>();
        for (int i = 0; i < items.Count; i++)
        {
            batonsDetails.Add(items[i].Details);
        }

        List<Texture2D> allTextures = new List<Texture2D>(batonsDetails.Count);
        // Filled only when a download succeeds, in the same order as allTextures, so position i
        // lines up with rects[i] after packing.
        List<BatonDetails> loadedDetails = new List<BatonDetails>(batonsDetails.Count);

        foreach (BatonDetails details in batonsDetails)
        {
            string imagePath = Keys.GetBatonImageSmalllUrl(details);

            // Start a download of the given URL
            WWW www = new WWW(imagePath);

            // wait until the download is done
            yield return www;

            // check for errors
            if (www.error != null)
            {
                Debug.LogError(www.error);
            }
            else
            {
                Texture2D texture = www.texture;
                allTextures.Add(texture);
                loadedDetails.Add(details);
            }

            //Clean up
            www.Dispose();
        }

        // Create atlas
        atlas = new Texture2D(1024, 1024);

        //Add sprites to atlas
        Rect[] rects = atlas.PackTextures(allTextures.ToArray(), 1, 1024, true);

        map = new Dictionary<BatonDetails, Sprite>(batonsDetails.Count);

        int index = 0;
        Vector2 pivot = new Vector2(.5f, .5f);
        foreach (BatonDetails details in loadedDetails)
        {
            // PackTextures returns rects as fractions of the atlas, and atlas.width and height are
            // read after packing, so an x of 0.5 on a 1024-wide atlas becomes pixel 512.
            Rect rect = new Rect(rects[index].x * atlas.width, rects[index].y * atlas.height, rects[index].width * atlas.width, rects[index].height * atlas.height);

            map[details] = Sprite.Create(atlas, rect, pivot, pixelsToUnits);
            index++;
        }

        isDone = true;
    }

    /// <summary>
    /// Call only once IsDone is true, since map is built at the end of loading; details whose
    /// download failed are absent, and the indexer then throws KeyNotFoundException.
    /// </summary>
    public Sprite GetSprite(Baton obj)
    {
        return map[obj.Details];
    }
}
