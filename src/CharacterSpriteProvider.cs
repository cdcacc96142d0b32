/*
 * Builds a sprite atlas from the small images of the distinct character details and serves one
 * sprite per character. Load clears IsDone and hands _Load to the supplied behaviour as a
 * coroutine. The coroutine downloads the images in turn, packs the successful ones and fills map,
 * and only then sets IsDone, which GetSprite depends on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSpriteProvider : SpriteProvider<Character>
{
    private Texture2D atlas;

    private Dictionary<CharacterDetails, Sprite> map;

    private bool isDone;

    /// <summary>
    /// 72 pixels make one world unit, so a 36-pixel-wide image is half a unit wide.
    /// </summary>
    public float pixelsToUnits = 72;

    private BaseMonoBehaviour behaviour;

    public CharacterSpriteProvider(BaseMonoBehaviour behaviour)
    {
        this.behaviour = behaviour;
    }

    public void Load(List<Character> characters)
    {
        this.isDone = false;
        behaviour.StartCoroutine(_Load(characters));
    }

    public bool IsDone
    {
        get
        {
            return isDone;
        }
    }

    IEnumerator _Load(List<Character> characters)
    {
        // Characters that share details collapse to one entry, so each distinct details is fetched
        // once and all those characters share one sprite.
        HashSet<CharacterDetails> charactersDetails = new HashSet<CharacterDetails>();
        for (int i = 0; i < characters.Count; i++)
        {
            charactersDetails.Add(characters[i].Details);
        }

        List<Texture2D> allTextures = new List<Texture2D>(charactersDetails.Count);
        // Only successful downloads are added, in step with allTextures, which keeps the loop
        // below aligned with the packed rects.
        List<CharacterDetails> loadedDetails = new List<CharacterDetails>(charactersDetails.Count);

        foreach (CharacterDetails details in charactersDetails)
        {
            string imagePath = Keys.GetCharacterImageSmallUrl(details);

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

        map = new Dictionary<CharacterDetails, Sprite>(charactersDetails.Count);

        int index = 0;
        Vector2 pivot = new Vector2(.5f, .5f);
        foreach (CharacterDetails details in loadedDetails)
        {
            // Packed rects are fractions of the atlas; scaling by the size read after packing
            // gives pixel bounds, e.g. a width of 0.25 of 1024 is 256 pixels.
            Rect rect = new Rect(rects[index].x * atlas.width, rects[index].y * atlas.height, rects[index].width * atlas.width, rects[index].height * atlas.height);

            map[details] = Sprite.Create(atlas, rect, pivot, pixelsToUnits);
            index++;
        }

        isDone = true;
    }

    /// <summary>
    /// Needs loading to have finished; details whose image failed to download are not in map, so
    /// the indexer throws KeyNotFoundException.
    /// </summary>
    public Sprite GetSprite(Character obj)
    {
        return map[obj.Details];
    }
}
