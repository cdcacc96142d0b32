/*
 * Builds one sprite atlas covering characters, phantom keys and batons and serves their sprites
 * through three GetSprite overloads. Load clears IsDone and starts _Load on the supplied
 * behaviour. The coroutine gathers distinct details objects from all three lists and downloads one
 * small image for each in turn. It packs the successful ones into a 512 atlas and fills map, keyed
 * by details object, before IsDone turns true.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class DecksSpriteProvider : SpriteProvider<Character>, SpriteProvider<PhantomKey>, SpriteProvider<Baton>
{
    private Texture2D atlas;

    /// <summary>
    /// Keyed by the details object itself, so lookups rely on its equality; all three kinds share
    /// this one dictionary.
    /// </summary>
    private Dictionary<object, Sprite> map;

    private bool isDone;

    public float pixelsToUnits = 72;

    private BaseMonoBehaviour behaviour;

    public DecksSpriteProvider(BaseMonoBehaviour behaviour)
    {
        this.behaviour = behaviour;
    }

    public void Load(List<Character> decks, List<PhantomKey> phantomKeys, List<Baton> batons)
    {
        this.isDone = false;
        behaviour.StartCoroutine(_Load(decks, phantomKeys, batons));
    }

    public bool IsDone
    {
        get
        {
            return isDone;
        }
    }

    private IEnumerator _Load(List<Character> decks, List<PhantomKey> phantomKeys, List<Baton> batons)
    {
        List<Texture2D> allTextures = new List<Texture2D>(decks.Count + phantomKeys.Count + batons.Count);

        List<object> items = new List<object>(decks.Count + phantomKeys.Count + batons.Count);

        // Holds only the entries whose image arrived, index for index with allTextures and so with
        // rects.
        List<object> loadedItems = new List<object>(items.Capacity);

        for (int i = 0; i < decks.Count; i++)
        {
            // List.Contains keeps only the first occurrence, so a details object shared by several
            // items is downloaded once and they all get the same sprite.
            if (!items.Contains(decks[i].Details))
            {
                items.Add(decks[i].Details);
            }
        }

        for (int i = 0; i < phantomKeys.Count; i++)
        {
            if (!items.Contains(phantomKeys[i].Details))
            {
                items.Add(phantomKeys[i].Details);
            }
        }

        for (int i = 0; i < batons.Count; i++)
        {
            if (!items.Contains(batons[i].Details))
            {
                items.Add(batons[i].Details);
            }
        }

        for (int i = 0; i < items.Count; i++)
        {
            string imagePath = null;
            // The details type picks the image URL; anything that is neither CharacterDetails nor
            // EnemyDetails is treated as BatonDetails.
            if (items[i] is CharacterDetails)
            {
                imagePath = Keys.GetCharacterImageSmallUrl(items[i] as CharacterDetails);
            }
            else if (items[i] is EnemyDetails)
            {
                imagePath = Keys.GetPhantomKeyImageSmallUrl(items[i] as EnemyDetails);
            }
            else
            {
                imagePath = Keys.GetBatonImageSmalllUrl(items[i] as BatonDetails);
            }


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
                loadedItems.Add(items[i]);
            }

            //Clean up
            www.Dispose();
        }

        // Create atlas
        atlas = new Texture2D(512, 512);

        //Add sprites to atlas
        Rect[] rects = atlas.PackTextures(allTextures.ToArray(), 1, 512, true);

        map = new Dictionary<object, Sprite>(rects.Length);

        Vector2 pivot = new Vector2(.5f, .5f);
        for (int i = 0; i < loadedItems.Count; i++)
        {
            // Rects are fractions of the atlas, scaled by its size after packing, so 0.25 on a
            // 512-wide atlas maps to pixel 128.
            Rect rect = new Rect(rects[i].x * atlas.width, rects[i].y * atlas.height, rects[i].width * atlas.width, rects[i].height * atlas.height);

            map[loadedItems[i]] = Sprite.Create(atlas, rect, pivot, pixelsToUnits);
        }

        isDone = true;
    }

    /// <summary>
    /// Each overload needs IsDone to be true, and it throws KeyNotFoundException when that item's
    /// image failed to download.
    /// </summary>
    public Sprite GetSprite(Character obj)
    {
        return map[obj.Details];
    }

    public Sprite GetSprite(PhantomKey obj)
    {
        return map[obj.Details];
    }

    public Sprite GetSprite(Baton obj)
    {
        return map[obj.Details];
    }
}
