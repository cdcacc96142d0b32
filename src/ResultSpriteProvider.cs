/*
 * Builds sprites for a result screen's dropped items, batons and phantom keys. Load flattens them
 * into one list and starts a coroutine that downloads each known type's image, packs the
 * successful ones into a 256x256 atlas and maps each drop object to its sprite. IsDone reports
 * completion. GetSprite takes the same drop objects, since they themselves are the keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ResultSpriteProvider: SpriteProvider<object> {
	private Texture2D atlas;

	private Dictionary<object, Sprite> map;
	private bool isDone;

	private BaseMonoBehaviour behaviour;

	public float pixelsToUnits = 72f;

	public ResultSpriteProvider(BaseMonoBehaviour behaviour)
	{
		this.behaviour = behaviour;
	}
	
	public void Load(ItemDrops itemDrops)
	{
		isDone = false;
		List<object> items = new List<object>(itemDrops.Count);
		// Upcasts each typed list so that all three kinds fit one list of objects.
		items.AddRange(itemDrops.items.ConvertAll<object>(x => x));
		items.AddRange(itemDrops.batons.ConvertAll<object>(x => x));
		items.AddRange(itemDrops.phantomKeys.ConvertAll<object>(x => x));

		behaviour.StartCoroutine(_Load(items));
	}

	public bool IsDone{
		get{
			return isDone;
		}
	}

	IEnumerator _Load(List<object> items)
	{
		List<Texture2D> allTextures = new List<Texture2D>(items.Count);
		// Grows in step with allTextures, so index i in both, and in the packed rects, refers to
		// the same drop.
		List<object> loadedItems = new List<object>(items.Count);
		foreach(object item in items)
		{
			string imagePath = null;
				if(item is Baton)
				{
					imagePath = Keys.GetBatonImageSmalllUrl((item as Baton).Details);
				}
				else if(item is ItemDetails)
				{
					imagePath = Keys.GetItemImageUrl(item as ItemDetails);
				}
				else if(item is PhantomKey)
				{
					imagePath = Keys.GetPhantomKeyImageSmallUrl((item as PhantomKey).Details);
				}

			// Objects of any other type get no path and so no sprite.
			if(imagePath != null)
			{
				WWW www = new WWW(imagePath);
				yield return www;
				
				if(www.error != null)
				{
					Debug.LogError(www.error);
				}
				else
				{
					Texture2D texture = www.texture;
					allTextures.Add(texture);
					loadedItems.Add(item);
				}
				
				www.Dispose();
			}
		}
		
		atlas = new Texture2D(256 , 256);
		Rect[] rects = atlas.PackTextures(allTextures.ToArray(), 1, 256, true);
		
		map = new Dictionary<object, Sprite>(items.Count);
		int index = 0;
		Vector2 pivot = new Vector2(0.5f, 0.5f);
		// Only successful downloads are walked, which keeps the index aligned with rects.
		foreach(var item in loadedItems)
		{
			map[item] = Sprite.Create(atlas, 
			                             new Rect(rects[index].x * atlas.width, 
			         rects[index].y * atlas.height,
			         rects[index].width * atlas.width, 
			         rects[index].height * atlas.height), 
			                             pivot,
			                             pixelsToUnits);
			index++;
		}
		
		isDone = true;
	}

	public Sprite GetSprite(object obj)
	{
		if(map.ContainsKey(obj))
		{
			return map[obj];
		}
		return null;
	}
}
